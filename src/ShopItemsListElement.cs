/*
 * One skin entry in the shop list. It shows a lock overlay for a skin that is not owned and a
 * highlight when selected, and reports its clicks to its subscriber.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemsListElement : MonoBehaviour
{
    public Action<ShopItemsListElement> EventListElementClicked;

    [SerializeField] private Image m_previewImage;
    [SerializeField] private GameObject m_lockedDummy;
    [SerializeField] private GameObject m_selectedDummy;

    public void SetInfo(SkinSettings skinSettings)
    {
        // Ownership is read only here, so the overlay reflects the moment SetInfo is called.
        m_lockedDummy.SetActive(!SingletonGameObject<ShopManager>.Instance.IsSkinOwned(skinSettings.Id));
        CurrentSkinSettings = skinSettings;
    }

    public SkinSettings CurrentSkinSettings
    {
        get;
        private set;
    }

    public void OnElementListClick()
    {
        // With no subscriber, a click does nothing.
        EventListElementClicked.SafeInvoke(this);
    }

    public void SetSelected(bool selected)
    {
        m_selectedDummy.SetActive(selected);
    }
}
