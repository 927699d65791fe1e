// Stand-in for Unity's EventSystem: there is no hit testing, so no pointer is ever over UI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem s_current;

        public static EventSystem current
        {
            get
            {
                if (s_current == null)
                {
                    s_current = new EventSystem();
                }
                return s_current;
            }
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }
}
