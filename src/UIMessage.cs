/*
 * Modal message loaded from a Resources prefab named after its message type, and closed by its
 * button with a click sound.
 */
using UnityEngine;

public class UIMessage : MonoBehaviour
{
    [SerializeField] private UIMessageType m_type;

    public UIMessageType Type
    {
        get { return m_type; }
    }

    public static UIMessage Show(UIMessageType modalMessageType)
    {
        // For example, PurchaseFailedMessage loads Prefabs/UI/PurchaseFailedMessage.
        UIMessage modalMessage = Instantiate(Resources.Load<UIMessage>("Prefabs/UI/" + modalMessageType));
        return modalMessage;
    }

    public void OnCloseButtonClick()
    {
        Close();
    }

    protected virtual void Close()
    {
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        Destroy(gameObject);
    }
}
