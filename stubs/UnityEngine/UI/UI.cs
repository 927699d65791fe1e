// Stand-in for Unity's UI components: plain holders of what the game sets and the host shows.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_color = Color.white;

        public Color color { get { return m_color; } set { m_color = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_text = string.Empty;

        public string text { get { return m_text; } set { m_text = value; } }
    }

    public class Image : Graphic
    {
        /// <summary>
        /// Stored as given, unlike Unity, which clamps fillAmount to between 0 and 1.
        /// </summary>
        public float fillAmount { get; set; } = 1;
    }

    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }

    /// <summary>
    /// Has no onClick event, unlike Unity's Button.
    /// </summary>
    public class Button : MonoBehaviour
    {
    }

    public class InputField : MonoBehaviour
    {
        [SerializeField] private string m_text = string.Empty;

        public string text { get { return m_text; } set { m_text = value; } }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
    }

    /// <summary> Its content is a child object named Content, made when first asked for. </summary>
    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] private RectTransform m_content;

        public float verticalNormalizedPosition { get; set; } = 1;

        public RectTransform content
        {
            get
            {
                if (m_content == null)
                {
                    var go = new GameObject("Content", typeof(RectTransform));
                    go.transform.SetParent(transform, false);
                    m_content = (RectTransform)go.transform;
                }
                return m_content;
            }
        }
    }
}
