/*
 * Spinner overlay: Show instantiates it from a Resources prefab, and Close destroys it.
 */
using UnityEngine;

public class UILoadingSpinBar : MonoBehaviour
{
    public static UILoadingSpinBar Show()
    {
        UILoadingSpinBar modalMessage = Instantiate(Resources.Load<UILoadingSpinBar>("Prefabs/UI/LoadingSpinBar"));
        return modalMessage;
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
