/*
 * Tracks which skins the player owns and stores them as a comma-separated id list under the
 * "OwnedSkins" key. Init loads the list. On a first run with no saved key, the default skin is
 * granted and saved at once. Buying a random skin adds and saves it immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopManager : SingletonGameObject<ShopManager>
{
    public List<int> OwnedSkinsIds = new List<int>();

    protected override void Init()
    {
        base.Init();

        LoadData();
    }

    public int BuyRandomItem()
    {
        var ids = new List<int>();
        // The candidates are the configured skins that are not yet owned.
        foreach (var skin in SingletonGameObject<SettingsManager>.Instance.SkinSettingsList.FindAll(skin => !OwnedSkinsIds.Contains(skin.Id)).ToArray())
        {
            ids.Add(skin.Id);
        }
        if (ids.Count > 0)
        {
            // Range with int bounds excludes the maximum, so the index runs from 0 to Count-1.
            // When every skin is owned, the method returns -1 and changes nothing.
            var newId = ids[UnityEngine.Random.Range(0, ids.Count)];
            OwnedSkinsIds.Add(newId);
            SaveData();
            return newId;
        }
        else
        {
            return -1;
        }
    }

    private void LoadData()
    {
        var skins = string.Empty;
        if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("OwnedSkins", out skins))
        {
            var ids = skins.Split(',');
            foreach (var itemId in ids)
            {
                // Empty entries and ids not found among the configured skins are logged and
                // skipped. A saved "3,99" with no skin 99 loads only 3.
                if (!itemId.Equals(string.Empty) && SingletonGameObject<SettingsManager>.Instance.SkinSettingsList.Exists(skin => skin.Id == int.Parse(itemId)))
                {
                    OwnedSkinsIds.Add(int.Parse(itemId));
                }
                else
                {
                    Debug.LogError("Item with id = " + itemId + " has not been found among buyable items. Item ignored.");
                }
            }
        }
        else
        {
            OwnedSkinsIds.Add(SingletonGameObject<SettingsManager>.Instance.DefaultSkinId);
            SaveData();
        }
    }

    private void SaveData()
    {
        // Ids 1, 4 and 7 are saved as "1,4,7", the same format LoadData splits.
        var skins = String.Join(",", OwnedSkinsIds.Select(id => id.ToString()).ToArray());
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("OwnedSkins", skins);
    }

    public bool IsSkinOwned(int id)
    {
        return OwnedSkinsIds.Exists(i => i == id);
    }
}
