/*
 * UI component that fills its own GameObject's Text with the localized string for m_code. It does
 * this once in Awake and again each time the language changes.
 */
namespace UnityEngine.UI
{
    [RequireComponent( typeof( Text ) )]
    public class TextLocalizer : LocalizerBase
    {
        protected Text m_localizingText;
        [SerializeField] protected string m_code;

        protected override void Awake()
        {
            // The Text must be cached before base.Awake, because LocalizerBase.Awake calls
            // Localize immediately.
            m_localizingText = GetComponent< Text >();
            base.Awake();
        }

        protected override void Localize()
        {
            m_localizingText.text = m_code.Localize();
            // A failed key is logged here a second time, with this component as the log context.
            if (m_localizingText.text.Equals(LocalizationManager.LocalizationErrorText))
            {
                Debug.LogError("Failed to localize key '" + m_code + "'", this);
            }
        }
    }
}
