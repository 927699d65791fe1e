/*
 * Reads localization XML through WWW, blocking until the data arrives, and builds either a
 * key-to-text dictionary or a list of languages. Both readers load the whole document with
 * comments ignored and walk every element named language. Read takes each child's key attribute
 * and inner text, while ReadLanguagesFromXML takes the name and localizedName attributes of the
 * language elements themselves.
 */
using UnityEngine;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Xml;
using System.IO;
public static class LocalizationXMLReader
{
    public static Dictionary<string, string> Read(string path)
    {
        XmlDocument doc = new XmlDocument();

        WWW www = new WWW(path);

        // The empty loop spins until the request finishes, so the method returns only after the
        // whole file is in memory.
        while (!www.isDone) { }

        using (MemoryStream stream = new MemoryStream(www.bytes))
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            XmlReader reader = XmlReader.Create(stream, settings);
            doc.Load(reader);
        }

        Dictionary<string, string> textDictionary = new Dictionary<string, string>();
        XmlNodeList languageNodes = doc.GetElementsByTagName("language");
        // Every language element is scanned, so entries from several of them merge into one
        // dictionary.
        foreach (XmlNode node in languageNodes)
        {
            foreach (XmlNode childnode in node.ChildNodes)
            {
                string textKey = null;
                try
                {
                    // A child with no attributes, such as a text node, or with no key attribute
                    // throws here; it is logged with its inner text and skipped.
                    textKey = childnode.Attributes["key"].Value.Trim();
                }
                catch
                {
                    Debug.LogError(childnode.InnerText);
                    continue;
                }
                

                // The first entry for a key wins, and later duplicates are only logged. Values
                // keep their inner text untrimmed.
                if (textDictionary.ContainsKey(textKey))
                {
                    Debug.LogError("LocalizationXMLReader: dublicate key {" + textKey + "}");
                }
                else
                {
                    textDictionary.Add(textKey, childnode.InnerText);
                }
            }
        }
        return textDictionary;
    }

    public static List<LocalizationLanguage> ReadLanguagesFromXML(string path)
    {
        List<LocalizationLanguage> listLocalizationLanguages = new List<LocalizationLanguage>();

        XmlDocument doc = new XmlDocument();

        WWW www = new WWW(path);

        while (!www.isDone) { }

        using (MemoryStream stream = new MemoryStream(www.bytes))
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            XmlReader reader = XmlReader.Create(stream, settings);
            doc.Load(reader);
        }

        XmlNodeList languageNodes = doc.GetElementsByTagName("language");
        foreach (XmlNode node in languageNodes)
        {
            // A language element missing name or localizedName throws here, and nothing in this
            // method catches it.
            listLocalizationLanguages.Add(new LocalizationLanguage(
                                                node.Attributes["name"].Value.Trim(),
                                                node.Attributes["localizedName"].Value.Trim()));
        }

        return listLocalizationLanguages;
    }
}
