/*
 * String extension that looks the string up as a localization key. It passes the result through
 * FarsiCorrector when the current language is arabic and correctArabic is true, and logs the key
 * if the lookup failed.
 */
using System;

namespace UnityEngine
{
    public static class LocalizerStringExtentions
    {
        public static string Localize( this string str, bool correctArabic = true )
        {
            string result = LocalizationManager.Instance.GetLocalizedText( str );
			if (LocalizationManager.Instance.CurrentLanguageName.Equals("arabic") && correctArabic)
            {
                result = FarsiCorrector.GetCorrectedFarsiString( result );
            }

            // Compares against the fixed error text, so a failed lookup is reported with the
            // original, untrimmed key.
            if (result.Equals(LocalizationManager.LocalizationErrorText))
            {
                Debug.LogError("Failed to localize key '" + str + "'");
            }
            return result;
        }
    }
}
