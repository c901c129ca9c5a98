/*
 * Sets up one featured button from a small line-based format: unindented lines name a target
 * (platform, organization, user, account kinds or any other name), and the two-space-indented
 * key:value lines after it fill a dictionary for that target. When the next unindented line or the
 * appended END sentinel arrives, the finished block is checked against the current platform or
 * account; if it matches, TrySetFeaturedButton adds click listeners and sets the label. The first
 * block that succeeds wins and the rest are ignored. Images load asynchronously afterwards and
 * replace the placeholder only when a sprite arrives.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.Startup;

public class VXRLMenuFeaturedButton : MonoBehaviour
{
    //Components
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private TextMeshProUGUI featuredText;
    [SerializeField] private Button featuredButton;
    [SerializeField] private Image featuredImage;

    /// <summary>
    /// Resets listeners, label and image first, so input with no matching block leaves a plain
    /// placeholder rather than the previous setup. For example, the lines user:X, '  type:sidebar'
    /// and '  button:store' are applied only when the logged-in email equals X.
    /// </summary>
    public void ParseFeaturedData(string[] incomingFeaturedData)
    {
        featuredButton.onClick.RemoveAllListeners();
        VXRLTranslationHandler.TranslateImmediate(featuredText, "vxrlmenu_featured", "");
        featuredImage.sprite = PlaceholderImages.Featured;

        // The sentinel makes the last block get evaluated, because a block is only processed when
        // the next unindented line is seen.
        string[] padded = incomingFeaturedData
            .Concat(new[] { "END" })
            .ToArray();

        string featuredType = "";
        string targetInfo = "";
        Dictionary<string,string> dict = new();
        
        foreach (var line in padded)
        {
            //Skip comment lines
            if (line.StartsWith("//"))
                continue;
            
            // Indented lines belong to the most recent target; lines that come before any target
            // are logged and dropped.
            if (line.StartsWith("  "))
            {
                if (featuredType == "")
                {
                    Debug.LogError($"Received info before featured receiver:\n{line}");
                    continue;
                }
                
                int thisColon = line.IndexOf(':');
                if (thisColon == -1)
                {
                    Debug.LogError($"Error reading FeaturedData line:\n{line}");
                    continue;
                }

                // The key is the text before the first colon with its double-space runs removed,
                // and the value is everything after that colon, untouched: '  text:Try: now' gives
                // key 'text' and value 'Try: now'.
                string key = line[..thisColon].Replace("  ", "");
                string value = line[(thisColon + 1)..];

                // For a duplicate key the first value is kept.
                if (dict.ContainsKey(key))
                {
                    Debug.LogError($"{key} already exists in {featuredType}:{targetInfo}'s dictionary:\n{line}");
                    continue;
                }
                
                dict.Add(key, value);
            }
            else
            {
                // Any unindented line closes the block gathered so far.
                if (featuredType != "")
                {
                    bool wasSuccess;

                    switch (featuredType)
                    {
                        case "platform":
                            (string platformId, string _) = VXRLInternalMetricsTracker.GetPlatformAndBuild();
                            if (platformId == targetInfo)
                                wasSuccess = TrySetFeaturedButton(dict);
                            else
                                wasSuccess = false;
                            break;
                        case "organization":
                            if (VXRAccount.Instance.IsLoggedIn)
                            {
                                if ((VXRAccount.Instance.accountInfo.current_group.id == targetInfo))
                                    wasSuccess = TrySetFeaturedButton(dict);
                                else
                                    wasSuccess = false;
                            }
                            else
                            {
                                wasSuccess = false;
                            }
                            break;
                        case "user":
                            if (VXRAccount.Instance.IsLoggedIn)
                            {
                                if ((VXRAccount.Instance.accountInfo.email == targetInfo))
                                    wasSuccess = TrySetFeaturedButton(dict);
                                else
                                    wasSuccess = false;
                            }
                            else
                            {
                                wasSuccess = false;
                            }
                            break;
                        case "free-account":
                            if (VXRAccount.Instance.IsLoggedInFreeAccount)
                                wasSuccess = TrySetFeaturedButton(dict);
                            else
                                wasSuccess = false;
                            break;
                        case "demo-account":
                            if (VXRAccount.Instance.IsLoggedInDemoAccount)
                                wasSuccess = TrySetFeaturedButton(dict);
                            else
                                wasSuccess = false;
                            break;
                        case "demo-product":
                            if (VXRAccount.Instance.IsLoggedInDemoProduct)
                                wasSuccess = TrySetFeaturedButton(dict);
                            else
                                wasSuccess = false;
                            break;
                        // A target name not listed above applies without any check.
                        default:
                            wasSuccess = TrySetFeaturedButton(dict);
                            break;
                    }

                    // A success stops parsing, so later blocks are never considered; a failure
                    // throws the block away and parsing continues.
                    if (wasSuccess)
                    {
                        break;
                    }
                    else
                    {
                        //Clear the well
                        featuredType = "";
                        targetInfo = "";
                        dict = new Dictionary<string,string>();
                    }
                }

                // END is checked after the evaluation so the last block still runs; a real input
                // line reading END also stops parsing here.
                if (line == "END")
                {
                    break;
                }

                // 'organization:42' gives the type 'organization' and the target '42'; a line with
                // no colon gives an empty target.
                int thisColon = line.IndexOf(":");
                bool hasTargetInfo = thisColon != -1;
                
                featuredType = hasTargetInfo ? line[..thisColon] : line;
                targetInfo = hasTargetInfo ? line[(thisColon + 1)..] : "";
            }
        }
    }

    /// <summary>
    /// Applies a dictionary directly, with no target matching and no reset, so its listeners are
    /// added to any already on the button.
    /// </summary>
    public void ForceFeaturedData(Dictionary<string,string> dict)
    {
        TrySetFeaturedButton(dict);
    }

    /// <summary>
    /// Needs a 'type' key. Each failure path returns before any listener is added, so a rejected
    /// block leaves the button unwired for the next block to try.
    /// </summary>
    private bool TrySetFeaturedButton(Dictionary<string,string> dict)
    {
        if (!dict.TryGetValue("type", out string type))
        {
            return false;
        }

        string nameText;
        string imageName;
        string moduleID;
        string productID;
        string sidebarString;

        var sidebarButtons = VXRLMenu.SidebarButtons;
        
        switch (type)
        {
            // A text block adds no click action; only the optional image and label change.
            case "text":
                if (dict.TryGetValue("image", out imageName))
                    _ = SetFeaturedImage(imageName);
                break;
            case "module":
                {
                    if (!dict.TryGetValue("moduleid", out moduleID))
                        return false;
                    
                    // The module must be known, visible in the menu and have a page in the subject
                    // manager.
                    if(!OfficialModuleListHolder.Modules.TryGetValue(moduleID, out var moduleInfo) || !moduleInfo.IsVisibleInMenu)
                        return false;
                    
                    var module = VXRLMenu.Modules.SubjectManager.GetLabPageItem(moduleID);

                    if (module == null)
                        return false;
                
                    // The Catalog sidebar action is added before the module page's own click, so
                    // on click the catalog opens first and the page click runs after it.
                    featuredButton.onClick.AddListener(sidebarButtons.Catalog.Invoke);
                    featuredButton.onClick.AddListener(module.GetButton.onClick.Invoke);

                    _ = SetModuleImage(moduleID);
                    break;
                }
            case "product":
                {
                    if (!dict.TryGetValue("productid", out productID))
                        return false;

                    if (!VXRLMenu.Shop.ShopifyPage.ShopEntries.TryGetValue(productID, out var entry))
                        return false;
                
                    // Likewise, the store opens before the product entry's own click runs.
                    featuredButton.onClick.AddListener(sidebarButtons.Store.Invoke);
                    featuredButton.onClick.AddListener(entry.Button.onClick.Invoke);

                    // Uses the third image URL when the product has one; otherwise the placeholder stays.
                    if (entry.Product.ImageURLs.Count() > 2)
                        _ = SetProductImage(entry.Product.ImageURLs[2]);
                    break;
                }
            case "sidebar":
                {
                    if (!dict.TryGetValue("button", out sidebarString))
                        return false;

                    // An unknown button name maps to null, which rejects the block.
                    UnityEvent button = sidebarString switch
                    {
                        "dashboard" => sidebarButtons.Dashboard,
                        "catalog"   => sidebarButtons.Catalog,
                        "store"     => sidebarButtons.Store,
                        "profile"   => sidebarButtons.Profile,
                        "settings"  => sidebarButtons.Settings,
                        "reload"    => sidebarButtons.Reload,
                        "quit"      => sidebarButtons.Quit,
                        _           => null
                    };

                    if (button!=null) featuredButton.onClick.AddListener(button.Invoke);
                    else return false;
                    break;
                }
            default:
                return false;
        }

        // The optional text value is passed to the translation call along with the shared featured
        // key.
        if (dict.TryGetValue("text", out nameText))
        {
            VXRLTranslationHandler.TranslateImmediate(featuredText, "vxrlmenu_featured", nameText);
        }
        
        // Rebuilds right away so the layout fits the new label in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        return true;
    }

    /// <summary>
    /// Loads from the blob's ModuleImages folder by module ID; a failed load keeps the current
    /// sprite.
    /// </summary>
    private async Task SetModuleImage(string moduleID)
    {
        string imageURL = $"{NorveVikLinks.BrabeMexBlob}/ModuleImages/{moduleID}.png";
        Sprite iconSprite = await VXRLMenuAssetRetriever.LoadSprite(imageURL, "module");

        if (iconSprite != null)
        {
            featuredImage.sprite = iconSprite;
        }
    }

    private async Task SetProductImage(string imageUrl)
    {
        Sprite iconSprite = await VXRLMenuAssetRetriever.LoadSprite(imageUrl, "other");

        if (iconSprite != null)
        {
            featuredImage.sprite = iconSprite;
        }
    }
    
    private async Task SetFeaturedImage(string imageName)
    {
        string imageURL = $"{NorveVikLinks.BrabeMexBlob}/FeaturedImages/{imageName}.png";
        // Loads from the FeaturedImages folder by name; a failed load keeps the placeholder.
        Sprite iconSprite = await VXRLMenuAssetRetriever.LoadSprite(imageURL, "other");

        if (iconSprite != null)
        {
            featuredImage.sprite = iconSprite;
        }
    }
}
