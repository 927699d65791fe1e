/*
 * Holds serializable per-game store links and the info screen, which offers restoring purchases
 * and opening other games' store pages. The restore button is shown on every platform but Android.
 * Restoring keeps a loading spinner up until IAPManager reports success or failure.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OurGameLinkAgregator
{
    public string IOSLink = string.Empty;
    public string AndroidLink = string.Empty;
    public string DefaultLink = string.Empty;
}

public class InfoPanel : MonoBehaviour
{
    [SerializeField]
    private List<OurGameLinkAgregator> m_ourGamesLinks;
    [SerializeField]
    private GameObject m_restorePurchasesButton;

    public void OnEnable()
    {
        m_restorePurchasesButton.SetActive(Application.platform != RuntimePlatform.Android);
    }

    public void OnRestorePurchasesButtonClick()
    {
        var spin = UILoadingSpinBar.Show();
        // The spinner's Close is the success callback; the failure callback also shows the failure
        // message before closing the spinner.
        SingletonGameObject<IAPManager>.Instance.RestorePurchases(spin.Close,
        () =>
            {
                UIMessage.Show(UIMessageType.RestoringPurchasesFailedMessage);
                spin.Close();
            });
    }

    public void OnOurGameButtonClick(int gameIndex)
    {
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        // A Play Store market URI on Android, the App Store link on iOS, the default link
        // elsewhere; gameIndex must be a valid index into m_ourGamesLinks.
        string link = m_ourGamesLinks[gameIndex].DefaultLink;
        if (Application.platform == RuntimePlatform.Android)
        {
            link = "market://details?id=" + m_ourGamesLinks[gameIndex].AndroidLink;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            link = m_ourGamesLinks[gameIndex].IOSLink;
        }
        Application.OpenURL(link);
    }

    public void OnBackButtonClick()
    {
        // Setting MainMenu makes UIManager switch to the main menu panel.
        SingletonGameObject<MainManager>.Instance.GameState = GameState.MainMenu;
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
    }
}
