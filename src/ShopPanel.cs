/*
 * Skin shop screen. On enable it rebuilds one list element per configured skin, turns the main
 * camera half a turn, marks the current skin and scrolls to it; on disable it turns the camera
 * back. Clicking an owned skin makes it current and saves. The buy button spends the skin cost on
 * a random skin and selects it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopPanel : MonoBehaviour
{
    [SerializeField] private ShopItemsListElement m_listElementPrefab;
    [SerializeField] private ScrollRect m_shopItemsScrollRect;
    [SerializeField] private Button m_buyItemButton;

    [SerializeField] private Text m_unlockedSkinsCount;
    [SerializeField] private Text m_totalsSkinsCount;

    private List<ShopItemsListElement> m_currentShopElements = new List<ShopItemsListElement>();

    private void OnEnable()
    {
        RedrawItems();
        // The 180-degree turns about the camera's own y axis in OnEnable and OnDisable cancel each
        // other out. OnDisable skips its turn when there is no main camera.
        Camera.main.transform.Rotate(0, 180, 0, Space.Self);
        SetElementSelection();
    }
    
    private void OnDisable()
    {
        if (Camera.main != null)
        {
            Camera.main.transform.Rotate(0, 180, 0, Space.Self);
        }
    }

    private void RedrawItems()
    {
        ClearItems();
        foreach (SkinSettings skinSetting in SingletonGameObject<SettingsManager>.Instance.SkinSettingsList)
        {
            ShopItemsListElement il = Instantiate(m_listElementPrefab);
            il.transform.SetParent(m_shopItemsScrollRect.content.transform, false);
            il.SetInfo(skinSetting);
            il.SetSelected(SingletonGameObject<GameplayManager>.Instance.CurrentSkinId == skinSetting.Id);
            // Unsubscribed in ClearItems before each element is destroyed.
            il.EventListElementClicked += OnElementClicked;
            m_currentShopElements.Add(il);
        }

        m_unlockedSkinsCount.text = SingletonGameObject<ShopManager>.Instance.OwnedSkinsIds.Count.ToString();
        m_totalsSkinsCount.text = SingletonGameObject<SettingsManager>.Instance.SkinSettingsList.Count.ToString();
        // The buy button is enabled only while some skin is still not owned.
        m_buyItemButton.enabled = SingletonGameObject<SettingsManager>.Instance.SkinSettingsList.Count > SingletonGameObject<ShopManager>.Instance.OwnedSkinsIds.Count;
    }

    private void SetElementSelection()
    {
        foreach (ShopItemsListElement e in m_currentShopElements)
        {
            e.SetSelected(SingletonGameObject<GameplayManager>.Instance.CurrentSkinId == e.CurrentSkinSettings.Id);
        }

        // Destroy in ClearItems takes effect only at the end of the frame, so childCount would
        // still include the old elements. The short delay computes the scroll position after they
        // are gone.
        SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(() =>
        {
            float normalizedPosition = NormalizeDestination(m_currentShopElements.FindIndex(e => e.CurrentSkinSettings.Id.Equals(SingletonGameObject<GameplayManager>.Instance.CurrentSkinId)));
            // verticalNormalizedPosition is 1 at the top, hence the inversion.
            m_shopItemsScrollRect.verticalNormalizedPosition = 1 - normalizedPosition;
        }, 0.01f);
        
    }

    private void ClearItems()
    {
        foreach (ShopItemsListElement il in m_currentShopElements)
        {
            il.EventListElementClicked -= OnElementClicked;
            Destroy(il.gameObject);
        }

        m_currentShopElements.Clear();
    }

    public void OnBackButtonClick()
    {
        SingletonGameObject<MainManager>.Instance.GameState = GameState.MainMenu;
        SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
    }

    public void OnBuyRandomSkinButtonClick()
    {
        // Without enough money, the click does nothing, not even a sound.
        if (SingletonGameObject<GameplayManager>.Instance.CurrentMoney >= SingletonGameObject<SettingsManager>.Instance.SkinCost)
        {
            SingletonGameObject<GameplayManager>.Instance.CurrentMoney -= SingletonGameObject<SettingsManager>.Instance.SkinCost;
            int randomizedSkinId = SingletonGameObject<ShopManager>.Instance.BuyRandomItem();
            if (randomizedSkinId >= 0)
            {
                RedrawItems();
                // Selects the new skin through the same path as a click, which also saves it.
                OnElementClicked(m_currentShopElements.Find(e => e.CurrentSkinSettings.Id.Equals(randomizedSkinId)));
            }
            SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        }
    }

    public void OnElementClicked(ShopItemsListElement element)
    {
        // Clicks on locked skins are ignored.
        if (SingletonGameObject<ShopManager>.Instance.IsSkinOwned(element.CurrentSkinSettings.Id))
        {
            SingletonGameObject<GameplayManager>.Instance.CurrentSkinId = element.CurrentSkinSettings.Id;
            SingletonGameObject<GameplayManager>.Instance.SaveGameState();
            SetElementSelection();
            SingletonGameObject<AudioManager>.Instance.PlaySound("ButtonClick");
        }
    }

    private float NormalizeDestination(int index)
    {
        float destination = 0;

        // Worked example with 10 children: index 0 or 1 gives 0, the top. Indices 2 to 7 are
        // rounded down to even, so 5 becomes 4 and gives 4/9 ≈ 0.44. Index 8 or 9 gives 1, the
        // bottom. An index of −1, when the current skin is not found, also gives 0.
        if (index > 1 && index < m_shopItemsScrollRect.content.transform.childCount - 2)
        {
            if (index % 2 != 0)
            {
                index--;
            }

            destination = (float)index / (m_shopItemsScrollRect.content.transform.childCount - 1);
        }
        else if (index >= m_shopItemsScrollRect.content.transform.childCount - 2)
        {
            destination = 1;
        }

        return destination;
    }
}
