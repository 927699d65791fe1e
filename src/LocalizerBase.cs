using UnityEngine;

public abstract class LocalizerBase : MonoBehaviour
{
    protected abstract void Localize();

    /// <summary>
    /// Applies text immediately and again on every language change.
    /// </summary>
    protected virtual void Awake()
    {
		Localize();
		LocalizationManager.Instance.EventLanguageChanged += Localize;
    }

    protected virtual void OnDestroy()
    {
		// NOTE: checking LocalizationManager.Instance for null may in fact lead to creation of a new instance
        if (LocalizationManager.TryInstance != null)
        {
            LocalizationManager.Instance.EventLanguageChanged -= Localize;
        }
	}
}
