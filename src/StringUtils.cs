/*
 * Formats numbers and durations for display: prices are shortened with K, M or B, and durations
 * are shown as minutes:seconds or as their largest unit plus the next unit when that one is
 * nonzero.
 */
using UnityEngine;
using System;

public static class StringUtils
{
    public static string GetConvertedPriceString(int priceValue)
    {
        string result = priceValue.ToString();
        // Thresholds are checked from largest to smallest: 1234567 becomes 1.2M, while 999 stays
        // as is. The decimal separator follows the current culture.
        if (priceValue >= 1000000000)
        {
            result = Math.Round(priceValue / 1000000000.0f, 1) + "B";
        }
		else if (priceValue >= 1000000)
		{
			result = Math.Round(priceValue / 1000000.0f, 1) + "M";
		}
		else if (priceValue >= 1000)
		{
			result = Math.Round(priceValue / 1000.0f, 1) + "K";
		}

        return result;
    }

    public static string GetTimeIntervalRepresentation(float seconds)
    {
        // Formats through GetSecondsRepresentation, so 75 seconds yields 1:15 and not the
        // unit-letter form.
        TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
        return GetSecondsRepresentation(timeSpan);
    }

    public static string GetTimeIntervalRepresentation(TimeSpan timeSpan)
    {
        string pattern = string.Empty;

        // Examples: 2h 30m, 45s, and 0s for zero; a zero second unit leaves a trailing space, as
        // in "1d ".
        if (timeSpan.Days > 0)
        {
            pattern = "{0}d ";
            if (timeSpan.Hours > 0)
            {
                pattern += "{1}h";
            }
        }
        else if (timeSpan.Hours > 0)
        {
            pattern = "{1}h ";
            if (timeSpan.Minutes > 0)
            {
                pattern += "{2}m";
            }
        }
        else if (timeSpan.Minutes > 0)
        {
            pattern = "{2}m ";
            if (timeSpan.Seconds > 0)
            {
                pattern += "{3}s";
            }
        }
        else
        {
            pattern += "{3}s";
        }

        return string.Format(pattern, timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }
    
    public static string GetSecondsRepresentation(TimeSpan timeSpan)
    {
        // Hours fold into minutes: 3725 seconds gives 62:05.
        return string.Format("{0}:{1:00}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
    }
}
