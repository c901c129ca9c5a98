/*
 * Holds one spawnable collection's identity and access flags, filled from a parsed collection
 * entry or set to fixed values for the built-in internal collection. Init works out the hidden,
 * free and organization flags once, from the parsed fields, the current account's group and its
 * purchases. Unlocked is decided on first read and cached for the life of the object. Purchase
 * checks in both places match by prefix: a purchased product ID counts when it starts with one of
 * the listed IDs.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Startup;
using VXRLParsedInfo = SELSABEXParsedInfo;
using VXRLParsedCollectionInfo = SELSABEXParsedCollectionInfo;

public class VXRLSpawnableCollectionInfo
{
    public string CollectionID { get; private set; }
    public string CollectionName { get; private set; }
    /// <summary>
    /// Both init methods set this to an empty set, and neither adds to it.
    /// </summary>
    public HashSet<string> SubcategoryIDs;

    public bool Unlocked
    {
        get
        {
            // The result is decided once. Later changes to purchases, settings or join state are
            // not seen by this object.
            if (_unlockStatus == UnlockStatus.NotChecked)
            {
                string[] purchasedIDs = new string[] {};
                // A free collection is unlocked without looking at purchases or settings.
                if (IsFree)
                {
                    _unlockStatus = UnlockStatus.UnlockedViaFree;
                }
                else
                {
                    if (VXRAccount.Instance && VXRAccount.Instance.purchases.Count > 0)
                    {
                        purchasedIDs = VXRAccount.Instance.purchases
                            .Where(t => t.productID != null)
                            .Select(t => t.productID)
                            .ToArray();

                        StringEnum<VXRLParsedInfo.ProductID>[] requiredProducts = ProductIDs;
                        // Prefix match, e.g. a purchase "pack_science_full" unlocks a collection
                        // listing "pack_science". With no product IDs listed the collection stays
                        // unresolved here.
                        if (purchasedIDs.Length > 0 && ProductIDs.Length > 0 && requiredProducts.Any(mID => purchasedIDs.Any(pID => pID.StartsWith(mID.Value))))
                        { 
                            _unlockStatus = UnlockStatus.UnlockedViaPurchase; 
                        }
                    }
                    // Fallback order: the unlock-all setting first, then the two dev-room join
                    // states, otherwise Locked.
                    if (_unlockStatus == UnlockStatus.NotChecked) 
                    { 
                        if(VXRSettingsManager.Instance.UnlockAll) 
                            _unlockStatus = UnlockStatus.UnlockedViaDevCheats;
                        else if (VXRLJoinState.CurrentState == "PreInDevRoom" || VXRLJoinState.CurrentState == "InDevRoom")
                            _unlockStatus = UnlockStatus.UnlockedViaDevRoom;
                        else
                            _unlockStatus = UnlockStatus.Locked; 
                    }
                }
            }

            // True for any of the four unlocked reasons.
            return _unlockStatus != UnlockStatus.NotChecked && _unlockStatus != UnlockStatus.Locked;
        }
    }

    public bool IsFree { get; private set; }
    public bool IsHidden { get; private set; }
    public StringEnum<VXRLParsedInfo.ProductID>[] ProductIDs { get; private set; }
    public HashSet<StringEnum<VXRLParsedInfo.SpawnableInclusionTag>> InclusionTags { get; private set; }
    public bool IsDevCollection { get; private set; }
    public bool IsPrivateDev { get; private set; }
    public bool UnlockViaOrg { get; private set; }
    public bool UnhideViaOrg { get; private set; }

    /// <summary>
    /// Compares the key against the Value of each entry in AdditionalDataSet.
    /// </summary>
    public bool AdditionalData(string key)
    {
        return AdditionalDataSet.Any(a => a.Value == key);
    }

    public HashSet<StringEnum<VXRLParsedInfo.CollectionAdditionalData>> AdditionalDataSet { get; private set; }
    
    private enum UnlockStatus { NotChecked, Locked, UnlockedViaFree, UnlockedViaPurchase, UnlockedViaDevCheats, UnlockedViaDevRoom }
    private UnlockStatus _unlockStatus;
    private string _translationKey;
    
    /// <summary>
    /// Built once from CollectionID, so dev collections get keys like
    /// "spawnablecollection_DEV_abc".
    /// </summary>
    public string TranslationKey
    {
        get
        {
            if (string.IsNullOrEmpty(_translationKey))
            {
                _translationKey = "spawnablecollection_" + CollectionID;
            }
            return _translationKey;
        }
    }
    
    /// <summary>
    /// The internal collection is hidden but free, has no product IDs and carries the single
    /// inclusion tag "internal".
    /// </summary>
    public void InitInternalCollection()
    {
        CollectionID = "internal";
        CollectionName = "INTERNAL";
        SubcategoryIDs = new HashSet<string>();
        IsHidden = true;
        AdditionalDataSet = new HashSet<StringEnum<VXRLParsedInfo.CollectionAdditionalData>>();
        UnlockViaOrg = false;
        IsPrivateDev = false;
        IsFree = true;
        ProductIDs = new StringEnum<VXRLParsedInfo.ProductID>[]{};
        InclusionTags = new HashSet<StringEnum<VXRLParsedInfo.SpawnableInclusionTag>>{(StringEnum<VXRLParsedInfo.SpawnableInclusionTag>)"internal"};
    }

    public bool Init(VXRLParsedCollectionInfo parsedCollection)
    {
        // Dev collections get a "DEV_" prefix; VXRLSpawnableInfo removes the first four characters
        // of this ID when building bundle paths and image keys.
        CollectionID = (parsedCollection.devCollection ? "DEV_" : "") + parsedCollection.collectionID;
        CollectionName = parsedCollection.collectionName;
        SubcategoryIDs = new HashSet<string>();

        // On failure only the ID, name and empty subcategory set have been assigned; the other
        // flags keep their defaults.
        if (string.IsNullOrEmpty(CollectionID) || string.IsNullOrEmpty(CollectionName))
            return false;

        AdditionalDataSet = parsedCollection.fields.additionalData.flag ? parsedCollection.fields.additionalData.value.ToHashSet() : new HashSet<StringEnum<VXRLParsedInfo.CollectionAdditionalData>>();

        // When the field is absent, the default value stands for no organization list.
        CommaSeparatedArray<string> unlockOrgIDs = parsedCollection.fields.unlockOrganization.flag ? parsedCollection.fields.unlockOrganization.value : default;
        // Unlocks by organization only when the user is logged in and the current group's ID is
        // listed.
        UnlockViaOrg = VXRAccount.Instance.IsLoggedIn && unlockOrgIDs.Contains(VXRAccount.Instance.accountInfo.current_group.id);

        CommaSeparatedArray<string> unhideOrganization = parsedCollection.fields.unhideOrganization.flag ? parsedCollection.fields.unhideOrganization.value : default;
        // Every listed organization ID is recorded in the local dev settings, whether or not it
        // matches the user.
        foreach (string orgId in unhideOrganization) 
            LocalDevCheatSettings.AddToOrgList(orgId);
        bool checkUserOrg = VXRAccount.Instance.IsLoggedIn && unhideOrganization.Contains(VXRAccount.Instance.accountInfo.current_group.id);
        // Private-dev applies only when the user's own group did not match but the configured dev
        // private organization is listed. Either case unhides the collection.
        IsPrivateDev = !checkUserOrg && unhideOrganization.Contains(VXRSettingsManager.Instance.DevPrivateOrg);
        UnhideViaOrg = checkUserOrg || IsPrivateDev;

        CommaSeparatedArray<StringEnum<VXRLParsedInfo.ProductID>> unhideProduct = parsedCollection.fields.unhideProduct.flag ? parsedCollection.fields.unhideProduct.value : default;
        bool productPurchased = false;
        string[] purchasedIDs = new string[] {};
        if (VXRAccount.Instance && VXRAccount.Instance.purchases.Count > 0)
        {
            purchasedIDs = VXRAccount.Instance.purchases
                .Where(t => t.productID != null)
                .Select(t => t.productID)
                .ToArray();
        }
        if (purchasedIDs.Length > 0 && unhideProduct.Length > 0)
        { 
            // Same prefix rule as Unlocked, applied to the unhide product list.
            productPurchased = unhideProduct.Any(mID => purchasedIDs.Any(pID => pID.StartsWith(mID.Value)));
        }

        // Hidden only when the hide field is present and true, and neither the organization nor a
        // purchase unhides it.
        IsHidden = parsedCollection.fields.hide.flag && parsedCollection.fields.hide.value && !UnhideViaOrg && !productPurchased;
        ProductIDs = parsedCollection.fields.productIDs.flag ? parsedCollection.fields.productIDs.value.ToArray() : new StringEnum<VXRLParsedInfo.ProductID>[] {};
        // Example: with no product IDs, no unlock organization list and no forceNotFree, the
        // collection is free. If an unlock list exists but does not contain the user's group, it
        // is not free. Any product ID makes it not free.
        IsFree = !(parsedCollection.fields.forceNotFree.flag && parsedCollection.fields.forceNotFree.value) && ProductIDs.Length == 0 && (unlockOrgIDs.Length == 0 || UnlockViaOrg);

        InclusionTags = parsedCollection.fields.inclusionTags.flag ? parsedCollection.fields.inclusionTags.value.ToHashSet() : new HashSet<StringEnum<VXRLParsedInfo.SpawnableInclusionTag>>();

        IsDevCollection = parsedCollection.devCollection;

        return true;
    }
}
