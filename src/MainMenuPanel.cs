/*
 * Main menu panel. Each time it is enabled, it refreshes the level and best-score labels, the pair
 * of sound buttons and the pair of ad-removal dummies from the gameplay, audio and ads managers.
 * Its buttons play a click and switch the main manager's game state, toggle sound, or buy the
 * ad-removal purchase.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class MainMenuPanel : MonoBehaviour
{
    public Action         EventStartButtonClick;
    [SerializeField] private Text       m_endlessModeLevelLabel;
    [SerializeField] private Text       m_endlessModeHighScoreLabel;
    [SerializeField] private GameObject m_turnOnSoundButton;
    [SerializeField] private GameObject m_turnOffSoundButton;
    [SerializeField] private GameObject m_disableAdsDummy;
    [SerializeField] private GameObject m_adsDisabledDummy;

    private void OnEnable()
    {
        m_endlessModeLevelLabel.text     = string.Format("Label_Level".Localize(true), SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel);
        m_endlessModeHighScoreLabel.text = string.Format("Label_BestScore".Localize(true), SingletonGameObject<GameplayManager>.Instance.EndlessModeHighScore);

        // Exactly one of the two sound buttons is active: the one that switches to the opposite
        // state.
        m_turnOnSoundButton.SetActive(!SingletonGameObject<AudioManager>.Instance.IsSoundEnabled);
        m_turnOffSoundButton.SetActive(SingletonGameObject<AudioManager>.Instance.IsSoundEnabled);
        RefreshNoAdsButtonState();
    }

    private void RefreshNoAdsButtonState()
    {
        // The same pairing for ads: the purchase button while ads are on, the disabled marker once
        // they are off.
        m_disableAdsDummy.SetActive(!SingletonGameObject<AdsManager>.Instance.IsAdsDisabled());
        m_adsDisabledDummy.SetActive(SingletonGameObject<AdsManager>.Instance.IsAdsDisabled());
    }

    public void OnStartButtonClick()
    {
        SingletonGameObject<AudioManager>.Instance.PlaySound("StartButtonClick");
        SingletonGameObject<MainManager>.Instance.GameState = GameState.StartEndlessGame;
    }

    public void OnHardModeButtonClick()
    {
        SingletonGameObject<AudioManager>.Instance.PlaySound("StartButtonClick");
        SingletonGameObject<MainManager>.Instance.GameState = GameState.StartHardGame;
    }

    public void OnLevelSelectionButtonClick()
    {
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        SingletonGameObject<MainManager>.Instance.GameState = GameState.LevelSelectionScreen;
    }

    public void OnShopButtonClick()
    {
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        SingletonGameObject<MainManager>.Instance.GameState = GameState.ShopScreen;
    }

    public void OnInfoButtonClick()
    {
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        SingletonGameObject<MainManager>.Instance.GameState = GameState.InfoScreen;
    }

    public void OnTurnOnSoundButtonClick()
    {
        SingletonGameObject<AudioManager>.Instance.SetAudioEnabled(true);
        m_turnOnSoundButton.SetActive(false);
        m_turnOffSoundButton.SetActive(true);
        // The click is played after sound is enabled, so it can be heard; turning sound off plays
        // no click.
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
    }

    public void OnTurnOffSoundButtonClick()
    {
        SingletonGameObject<AudioManager>.Instance.SetAudioEnabled(false);
        m_turnOnSoundButton.SetActive(true);
        m_turnOffSoundButton.SetActive(false);
    }

    public void OnNoAdsButtonClick()
    {
        // Ads already removed, so there is nothing to buy.
        if (SingletonGameObject<AdsManager>.Instance.IsAdsDisabled())
        {
            return;
        }
        // The spinner is closed in both the success and the failure callbacks, and both refresh
        // the ad dummies.
        var loadingSpinBar = UILoadingSpinBar.Show();
        SingletonGameObject<IAPManager>.Instance.BuyIAP(IAPManager.IAPType.RemoveAds, 
        delegate(PurchaseEventArgs eventArgs)
        {
            loadingSpinBar.Close();
            // Success turns ads off before the dummies are refreshed, so the marker shows at once.
            // The purchase arguments are not read.
            SingletonGameObject<AdsManager>.Instance.DisableAds();
            RefreshNoAdsButtonState();
            SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        }, 
        delegate(PurchaseFailureReason reason) 
        {
            loadingSpinBar.Close();
            RefreshNoAdsButtonState();
            // Failure leaves ads as they were and shows the purchase-failed message.
            UIMessage.Show(UIMessageType.PurchaseFailedMessage);
        });
    }

}
