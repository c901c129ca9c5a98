/*
 * Runs the catalog filter panel. ToggleFilter swaps between the filter window and either the
 * advanced or main window, and on closing sets a header naming the active category and asks the
 * subject manager to refresh. Each enabled advanced criterion is one bit of an int mask, and
 * MatchesAdvancedFilters requires every enabled check to pass, so the criteria combine with AND.
 * The category methods only write the choice to the settings manager, and CloseFilter saves
 * settings and switches the toggle off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utility;
using BrabeMex.Startup;
using System.Collections.Generic;
using System.Linq;
using System;
using VXRLParsedInfo = SELSABEXParsedInfo;

public class VXRLModuleFilter : MonoBehaviour
{
    /// <summary>
    /// The 15 members line up by position with the 15 entries of criteriaChecks, so a member cast
    /// to int gives that check's list index and bit.
    /// </summary>
    public enum AdvancedFilterType
    {
        Single,
        Multi,
        Free,
        Sub,
        AddOn,
        MR,
        Sim,
        CSpace,
        Video,
        Quiz,
        ConvAI,
        DigitalTwin,
        Rebrand,
        Private,
        Dev,
    }

    public Toggle filterToggle;
    [SerializeField] private GameObject normalFilterWindow;
    [SerializeField] private GameObject advancedFilterWindow;
    [SerializeField] private GameObject mainWindow;

    [SerializeField] private TextMeshProUGUI headerText;

    public bool IsAdvanced = false;
    /// <summary>
    /// Bit i enables criteriaChecks[i], and 0 means no advanced filter, so every module matches.
    /// Example: Single (0) and MR (5) enabled gives 1 | 32 = 33.
    /// </summary>
    private int currentAdvancedFilters = 0;
    /// <summary>
    /// Order must match AdvancedFilterType. Video accepts either 2D or 360 video. C# masks int
    /// shift counts to five bits, so index 32 would reuse bit 0.
    /// </summary>
    private readonly List<Func<VXRLModuleInfo, bool>> criteriaChecks = new List<Func<VXRLModuleInfo, bool>>()
    {
        moduleInfo => moduleInfo.IsSinglePlayerOnly,
        moduleInfo => !moduleInfo.IsSinglePlayerOnly,
        moduleInfo => moduleInfo.IsFree,
        moduleInfo => moduleInfo.ProductIDs.Contains(VXRLParsedInfo.ProductID.VXRSub),
        moduleInfo => !moduleInfo.IsFree && !moduleInfo.ProductIDs.Contains(VXRLParsedInfo.ProductID.VXRSub) && moduleInfo.ProductIDs.Length > 0,
        moduleInfo => moduleInfo.AdditionalData("mixedReality"),
        moduleInfo => moduleInfo.IsSimulationExternally,
        moduleInfo => moduleInfo.IsCreatorSpaceExternally,
        moduleInfo => (moduleInfo.AdditionalData("2dVideo") || moduleInfo.AdditionalData("360Video")),
        moduleInfo => moduleInfo.AdditionalData("assessment"),
        moduleInfo => moduleInfo.AdditionalData("ai"),
        moduleInfo => moduleInfo.AdditionalData("digitalTwin"),
        moduleInfo => moduleInfo.AdditionalData("rebrand"),
        moduleInfo => (moduleInfo.UnhideViaOrg || moduleInfo.UnlockViaOrg) && !moduleInfo.IsPrivateDev,
        moduleInfo => moduleInfo.IsDevBundle
    };


    public void CloseFilter()
    {
        // Settings are saved before the toggle changes, and the toggle is written only when it is
        // on.
        VXRSettingsManager.Instance.SaveSettings();
        if (filterToggle.isOn)
        {
            filterToggle.isOn = false;
        }
    }

    void Start()
    {
        // Starts with the panel closed, which also sets the header text and refreshes subject
        // visibility.
        ToggleFilter(false);
    }

    public void ToggleFilter(bool open)
    {
        // Only closing rebuilds the header. Advanced mode overrides the saved category. Example:
        // not advanced with DetailedSubjects gives the "_subjects_2" header key.
        if (!open)
        {
            string headerString;
            if (IsAdvanced) { headerString = "vxrlmenu_catalog_filter_header_advanced"; }
            else
            {
                switch (VXRSettingsManager.Instance.CatalogSelectedCategory)
                {
                    case VXRSettingsManager.CatalogCategory.CategoricalSubjects: headerString = "vxrlmenu_catalog_filter_header_subjects"; break;
                    case VXRSettingsManager.CatalogCategory.DetailedSubjects: headerString = "vxrlmenu_catalog_filter_header_subjects_2"; break;
                    case VXRSettingsManager.CatalogCategory.ModuleType: headerString = "vxrlmenu_catalog_filter_header_type"; break;
                    case VXRSettingsManager.CatalogCategory.Availability: headerString = "vxrlmenu_catalog_filter_header_tier"; break;
                    // An unlisted category falls back to the error text.
                    default: headerString = "common_error"; break;
                }
            }
            VXRLTranslationHandler.TranslateImmediate(headerText, "vxrlmenu_catalog_filter_header", new VXRLTranslation(headerString));
            VXRLMenu.Modules.SubjectManager.UpdateSubjectVisibility();
        }
        
        // Exactly one window is active: the filter window when open, and the advanced or main
        // window when closed, depending on IsAdvanced.
        normalFilterWindow.SetActive(open);
        advancedFilterWindow.SetActive(!open && IsAdvanced);
        mainWindow.SetActive(!open && !IsAdvanced);
    }

    /// <summary>
    /// Sets or clears bit index, for example index 3 enabled ORs in 8, then asks the subject
    /// manager to reapply the advanced selection.
    /// </summary>
    public void SetAdvanced(int index, bool enabled)
    {
        if (enabled)
        {
            currentAdvancedFilters |= 1 << index;
        }
        else
        {
            currentAdvancedFilters &= ~(1 << index);
        }
        VXRLMenu.Modules.SubjectManager.SelectAdvancedSubject();
    }

    /// <summary>
    /// Returns false at the first enabled check the module fails; with no bits set, the loop finds
    /// none and it returns true.
    /// </summary>
    public bool MatchesAdvancedFilters(VXRLModuleInfo moduleInfo)
    {
        for (int i = 0; i < criteriaChecks.Count; i++)
        {
            int bitToCheck = 1 << i;
            if ((currentAdvancedFilters & bitToCheck) != 0 && !criteriaChecks[i](moduleInfo))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only the setting changes; the header reflects it on the next ToggleFilter(false).
    /// </summary>
    public void SelectSubjects()
    {
        VXRSettingsManager.Instance.CatalogSelectedCategory = VXRSettingsManager.CatalogCategory.CategoricalSubjects;
    }

    public void SelectSubjectsDetailed()
    {
        VXRSettingsManager.Instance.CatalogSelectedCategory = VXRSettingsManager.CatalogCategory.DetailedSubjects;
    }

    public void SelectAvailability()
    {
        VXRSettingsManager.Instance.CatalogSelectedCategory = VXRSettingsManager.CatalogCategory.Availability;
    }

    public void SelectType()
    {
        VXRSettingsManager.Instance.CatalogSelectedCategory = VXRSettingsManager.CatalogCategory.ModuleType;
    }

    /// <summary>
    /// Turning advanced mode off leaves the bit mask unchanged and does not notify the subject
    /// manager.
    /// </summary>
    public void SelectAdvanced(bool val)
    {
        IsAdvanced = val;
        if (IsAdvanced)
        {
            VXRLMenu.Modules.SubjectManager.SelectAdvancedSubject();
        }
    }
}
