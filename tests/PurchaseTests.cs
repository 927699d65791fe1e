/*
 * Checks the remove-ads purchase flow against the test purchasing store. A purchase comes back
 * unpaid: it shows the failure message and keeps ads on. Restoring a product marked bought
 * disables ads, hides the banner and switches the main menu's mark. A restore after a failed
 * purchase also disables ads, and the buy button then opens nothing. Restoring with nothing bought
 * only closes the spinner.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests : GameTest
{
    [Fact]
    public void TheRemoveAdsPurchaseAnswersUnpaidAndShowsTheFailureMessage()
    {
        StartReturningPlayer();
        // The short run lets startup finish before the purchase, and the banner checks below run
        // after it.
        Engine.RunSeconds(0.2f);
        Find<MainMenuPanel>().OnNoAdsButtonClick();
        Engine.RunFrame();

        // The spinner is gone and a failure message is up, while ads stay enabled, the banner
        // stays up and the menu still offers disabling ads.
        Assert.Null(Find<UILoadingSpinBar>());
        Assert.Equal(UIMessageType.PurchaseFailedMessage, Find<UIMessage>().Type);
        Assert.False(AdsManager.Instance.IsAdsDisabled());
        Assert.True(AppLovin.IsBannerShown);
        Assert.True(Shown("UIManager/m_mainMenuPanel/m_disableAdsDummy"));
    }

    [Fact]
    public void RestoringABoughtRemoveAdsDisablesAds()
    {
        StartReturningPlayer();
        Engine.RunSeconds(0.2f);
        Find<MainMenuPanel>().OnInfoButtonClick();
        Assert.True(AppLovin.IsBannerShown);
        // The product id is the application identifier followed by ".removeads".
        UnityPurchasing.MarkBoughtForTest(Application.identifier + ".removeads");
        Find<InfoPanel>().OnRestorePurchasesButtonClick();
        Engine.RunFrame();

        Assert.Null(Find<UILoadingSpinBar>());
        Assert.True(AdsManager.Instance.IsAdsDisabled());
        Assert.False(AppLovin.IsBannerShown);
        Find<InfoPanel>().OnBackButtonClick();
        // After going back, the main menu shows the ads-disabled mark and the banner stays hidden.
        Assert.True(Shown("UIManager/m_mainMenuPanel/m_adsDisabledDummy"));
        Assert.False(AppLovin.IsBannerShown);
    }

    [Fact]
    public void ARemoveAdsRestoredAfterAFailedTryDisablesAdsAndTheButtonThenDoesNothing()
    {
        StartReturningPlayer();
        Find<MainMenuPanel>().OnNoAdsButtonClick();
        Find<UIMessage>().OnCloseButtonClick();
        Engine.RunFrame();

        UnityPurchasing.MarkBoughtForTest(Application.identifier + ".removeads");
        Find<MainMenuPanel>().OnInfoButtonClick();
        Find<InfoPanel>().OnRestorePurchasesButtonClick();
        // The restore takes effect without a frame being run.
        Assert.True(AdsManager.Instance.IsAdsDisabled());

        Find<InfoPanel>().OnBackButtonClick();
        Find<MainMenuPanel>().OnNoAdsButtonClick();
        Engine.RunFrame();
        // Once ads are disabled, the buy button opens neither a spinner nor a message.
        Assert.Null(Find<UILoadingSpinBar>());
        Assert.Null(Find<UIMessage>());
    }

    [Fact]
    public void RestoringWithNothingBoughtOnlyClosesTheSpinner()
    {
        StartReturningPlayer();
        Engine.RunSeconds(0.2f);
        Find<MainMenuPanel>().OnInfoButtonClick();
        Find<InfoPanel>().OnRestorePurchasesButtonClick();
        Engine.RunFrame();

        Assert.Null(Find<UILoadingSpinBar>());
        Assert.Null(Find<UIMessage>());
        Assert.False(AdsManager.Instance.IsAdsDisabled());
        Assert.True(AppLovin.IsBannerShown);
    }
}
