/*
 * Checks the skin shop. The list shows three skins with owned and selected marks and counters. A
 * random purchase costs 100, picks an unowned skin, selects it, and survives a restart. Too little
 * money changes nothing. Clicking a locked skin does not select it, while clicking an owned one
 * selects and saves it, and hard and challenge games then use that skin. Buying the last unowned
 * skin disables the buy button. The helpers read ownership and selection from the mark objects on
 * each list element.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
    private const string Shop = "UIManager/m_shopPanel/";

    [Fact]
    public void TheShopListsTheSkinsAndBuysARandomOneForTheSkinCost()
    {
        StartReturningPlayer();
        // 250 covers one purchase at 100 and leaves 150.
        Gameplay.CurrentMoney = 250;
        OpenShop();
        Assert.Equal(new[] { 1, 2, 3 }, Items().Select(Id).OrderBy(id => id));
        Assert.Equal(new[] { 1 }, Owned());
        Assert.Equal(new[] { 1 }, Selected());
        Assert.Equal("1", Text(Shop + "m_unlockedSkinsCount"));
        Assert.Equal("3", Text(Shop + "m_totalsSkinsCount"));

        Find<ShopPanel>().OnBuyRandomSkinButtonClick();
        Engine.RunFrame();
        int bought = Gameplay.CurrentSkinId;
        // The random pick excludes skin 1, which is already owned.
        Assert.NotEqual(1, bought);
        Assert.Equal(new[] { 1, bought }.OrderBy(id => id), Owned());
        Assert.Equal(new[] { bought }, Selected());
        Assert.Equal("2", Text(Shop + "m_unlockedSkinsCount"));
        Assert.Equal(150, Gameplay.CurrentMoney);
        Assert.Equal("150", Text("HeaderPanel/m_moneyLabel"));
        // The header shows the signed change from 250 to 150.
        Assert.Equal("-100", Text("HeaderPanel/m_moneyChangeText"));

        Restart();
        Assert.Equal(150, Gameplay.CurrentMoney);
        Assert.Equal(bought, Gameplay.CurrentSkinId);
        // The saved owned ids come back with the new skin after skin 1, in purchase order.
        Assert.Equal(new[] { 1, bought }, ShopManager.Instance.OwnedSkinsIds);
    }

    [Fact]
    public void WithoutEnoughMoneyBuyingDoesNothing()
    {
        StartReturningPlayer();
        // 99 is one below the skin cost.
        Gameplay.CurrentMoney = 99;
        OpenShop();
        Find<ShopPanel>().OnBuyRandomSkinButtonClick();
        Engine.RunFrame();

        Assert.Equal(99, Gameplay.CurrentMoney);
        Assert.Equal("99", Text("HeaderPanel/m_moneyLabel"));
        Assert.Equal(new[] { 1 }, Owned());
        Assert.Equal(1, Gameplay.CurrentSkinId);
    }

    [Fact]
    public void OnlyAnOwnedSkinCanBeSelectedAndChallengeAndHardGamesUseIt()
    {
        // Endless level 1 draws skin 3 by itself, so skin 2 tells the selection apart.
        PersistentDataManager.Instance.SetValue("OwnedSkins", "1,2");
        StartReturningPlayer();
        OpenShop();
        // Clicking skin 3, which is not owned, leaves skin 1 selected.
        Item(3).OnElementListClick();
        Assert.Equal(1, Gameplay.CurrentSkinId);
        Assert.Equal(new[] { 1 }, Selected());

        Item(2).OnElementListClick();
        Engine.RunFrame();
        Assert.Equal(new[] { 2 }, Selected());
        // The new selection is written to saved data under CurrentSkinId.
        Assert.Equal(2, PersistentDataManager.Instance.GetValue<int>("CurrentSkinId"));

        Find<ShopPanel>().OnBackButtonClick();
        Engine.RunFrame();
        Find<MainMenuPanel>().OnHardModeButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.HardGameplay, State);
        Assert.Equal(2, Gameplay.CurrentSkin.Id);

        Engine.RunSeconds(2);
        Find<GameplayPanel>().OnPauseButtonClick();
        Engine.RunFrame();
        Find<PausePanel>().OnExitButtonClick();
        Engine.RunFrame();
        Find<MainMenuPanel>().OnLevelSelectionButtonClick();
        Engine.RunFrame();
        // The first listed level opens its goals preview, which already uses skin 2.
        Find<LevelListElement>().OnElementListClick();
        Engine.RunFrame();
        Assert.Equal(GameState.LevelGoalsPreview, State);
        Assert.Equal(2, Gameplay.CurrentSkin.Id);
    }

    [Fact]
    public void BuyingTheLastSkinDisablesTheBuyButton()
    {
        PersistentDataManager.Instance.SetValue("OwnedSkins", "1,2");
        StartReturningPlayer();
        // With skins 1 and 2 owned and exactly 100 money, the random pick can only be skin 3,
        // leaving 0.
        Gameplay.CurrentMoney = 100;
        OpenShop();
        Button buy = Ui(Shop + "m_buyItemButton").GetComponent<Button>();
        Assert.True(buy.enabled);

        Find<ShopPanel>().OnBuyRandomSkinButtonClick();
        Engine.RunFrame();
        Assert.Equal(3, Gameplay.CurrentSkinId);
        Assert.Equal(0, Gameplay.CurrentMoney);
        // The button's enabled flag turns off once no unowned skin is left.
        Assert.False(buy.enabled);
    }

    private void OpenShop()
    {
        Find<MainMenuPanel>().OnShopButtonClick();
        Engine.RunFrame();
    }

    private List<ShopItemsListElement> Items()
    {
        return FindAll<ShopItemsListElement>();
    }

    private ShopItemsListElement Item(int id)
    {
        return Items().Single(e => Id(e) == id);
    }

    private static int Id(ShopItemsListElement element)
    {
        return element.CurrentSkinSettings.Id;
    }

    /// <summary> The ids of the items whose mark is shown (or, for the locked mark, hidden). </summary>
    private IEnumerable<int> Marked(string mark, bool shown)
    {
        // Elements are filtered on their mark child's activeSelf, and ids are sorted ascending so
        // they compare equal to the sorted arrays in the tests.
        return Items().Where(e => Child(e, mark).activeSelf == shown).Select(Id).OrderBy(id => id);
    }

    private IEnumerable<int> Owned()
    {
        // An owned skin is one whose locked mark is hidden.
        return Marked("m_lockedDummy", false);
    }

    private IEnumerable<int> Selected()
    {
        return Marked("m_selectedDummy", true);
    }
}
