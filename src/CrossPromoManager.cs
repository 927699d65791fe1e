/*
 * Picks one cross-promotion message by weighted random draw and instantiates it, using
 * PersistentDataManager keys per message type to skip types that were clicked or shown too
 * recently. TryShowCrossPromoMessage filters picks, ShowMessage records the last-shown time and a
 * same-day show count, and the click handler wired in ShowMessage sets the flag that excludes that
 * type from later draws.
 */
using System;
using System.Collections.Generic;

using Random = UnityEngine.Random;

using UnityEngine;

public class CrossPromoManager : SingletonGameObject<CrossPromoManager>
{
    [Serializable]
    private class CrossPromoMessageSettings
    {
        [SerializeField]
        public CrossPromoMessage Message;

        [SerializeField]
        public int ShowingWeight = 1;
    }

    [SerializeField]
    private List<CrossPromoMessageSettings> m_crossPromoMessagesSettings;

    public const double InterstitialShowingDelayInMinutes = 2;

    [SerializeField]
    private int m_triesPerShow = 5;

    /// <summary>
    /// Picks a message by weight up to m_triesPerShow times, skipping one that was clicked or shown
    /// less than InterstitialShowingDelayInMinutes ago, and shows the first that passes.
    /// </summary>
    public bool TryShowCrossPromoMessage()
    {
        // The same settings object listed twice collapses to one dictionary key.
        var weightedSettings = new Dictionary<CrossPromoMessageSettings, int>();
        foreach (CrossPromoMessageSettings settings in m_crossPromoMessagesSettings)
        {
            weightedSettings[settings] = settings.ShowingWeight;
        }

        // Rejected picks stay in the dictionary, so a later try may draw the same message again;
        // with zero tries or an empty list the method returns false without drawing.
        for (int i = 0; i < m_triesPerShow && weightedSettings.Count > 0; i++)
        {
            CrossPromoMessage message = RandomUtils.GetRandomElementWeighted(weightedSettings).Message;
            DateTime lastShownTime;
            // Example: shown at 10:00 and checked at 10:01, one minute is under two, so this try
            // is skipped; at 10:02 it passes.
            if (SingletonGameObject<PersistentDataManager>.Instance.GetValueWithDefault("CrossPromo_" + message.Type + "_Clicked", false) ||
                (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(string.Format("CrossPromo_{0}_LastShownDate", message.Type), out lastShownTime) &&
                 (DateTime.Now - lastShownTime).TotalMinutes < InterstitialShowingDelayInMinutes))
            {
                continue;
            }
            ShowMessage(message);
            return true;
        }
        return false;
    }

    private void ShowMessage(CrossPromoMessage message)
    {
        CrossPromoMessage instance = Instantiate(message);

        instance.EventPlayNowButtonClicked += OnPlayNowButtonClickedOnCrossPromoMessage;
        
        DateTime lastShownTime;
        if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(string.Format("CrossPromo_{0}_LastShownDate", message.Type), out lastShownTime) == false)
        {
            lastShownTime = DateTime.MinValue;
        }

        int shownToday;
        // No stored date becomes DateTime.MinValue, whose date is never today, so the count
        // restarts at 1 after a first show or a show on an earlier day.
        if (lastShownTime.Date.Equals(DateTime.Now.Date))
        {
            if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(string.Format("CrossPromo_{0}_ShownCount", message.Type), out shownToday) == false)
            {
                shownToday = 0;
            }
        }
        else
        {
            shownToday = 0;
        }

        SingletonGameObject<PersistentDataManager>.Instance.SetValue(string.Format("CrossPromo_{0}_LastShownDate", message.Type), DateTime.Now);
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(string.Format("CrossPromo_{0}_ShownCount", message.Type), ++shownToday);
    }

    private void OnPlayNowButtonClickedOnCrossPromoMessage(CrossPromoMessage message)
    {
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("CrossPromo_" + message.Type + "_Clicked", true);
    }
}
