/*
 * Lock overlay, instantiated from a Resources prefab by Show and destroyed by Close.
 */
using UnityEngine;

public class UILockScreen : MonoBehaviour
{
    public static UILockScreen Show()
    {
        UILockScreen modalMessage = Instantiate(Resources.Load<UILockScreen>("Prefabs/UI/LockScreen"));
        return modalMessage;
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
