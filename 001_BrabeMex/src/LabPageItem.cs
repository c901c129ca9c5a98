/*
 * Presents one module as a menu card with several alternative layouts. FillItem must run first: it
 * stores the module info, styles and translates every layout, hides them all along with the card,
 * and rebuilds the capability icons into the list that SetView later needs. SetView shows one
 * layout and moves the shared icons and main image into it. Update polls for the module's picture
 * every frame, and hovering the card asks the image loader to fetch that picture sooner.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrabeMex.Startup;
using VXRLParsedInfo = SELSABEXParsedInfo;

public class LabPageItem : MonoBehaviour, IPointerEnterHandler
{
    [System.Serializable]
    public class ModuleIcon
    {
        public string id;
        public Sprite icon;

        /// <summary>
        /// Builds a 40x40 icon that starts disabled and ignores raycasts, so it stays hidden until
        /// SetView picks a layout and never blocks pointer events meant for the card.
        /// </summary>
        public Image CreateIcon(Transform parent)
        {
            GameObject iconGO = new GameObject() { name = id + "icon"};
            iconGO.transform.SetParent(parent, false);

            Image img = iconGO.AddComponent<Image>();
            img.sprite = icon;
            img.preserveAspect = true;
            img.rectTransform.sizeDelta = new Vector2(40, 40);
            img.raycastTarget = false;
            img.enabled = false;

            return img;
        }
    }

    /// <summary>
    /// One alternative layout of the card, selected by viewID in SetView; displayName and
    /// description may be left unassigned and are then skipped.
    /// </summary>
    [System.Serializable]
    public class LabPageItemView
    {
        public string viewID;
        public GameObject viewParent;
        public TextMeshProUGUI displayName;
        public TextMeshProUGUI description;
        public Image lockedShadow;
        public Image overlayShadow;

        public Transform imageParent;
        public Transform iconParent;

        public Color iconColor;
    }

    [SerializeField] private Button button; public Button GetButton { get { return button; }}
    public LabPageItemView[] views;
    [SerializeField] private RawImage mainImage;
    [SerializeField] private Material grayscaleMaterial;
    [SerializeField] private Color lockedColor;
    [SerializeField] private Color devColor;
    [SerializeField] private Color privateDevColor;


    [SerializeField] private ModuleIcon[] moduleIcons;

    private VXRLModuleInfo moduleInfo; public VXRLModuleInfo GetModuleInfo { get { return moduleInfo; }}

    /// <summary>
    /// Icons for the current module, created once and shared by every layout, which SetView moves
    /// under the active layout's iconParent.
    /// </summary>
    List<Image> moduleIconObjects;

    public void FillItem(VXRLModuleInfo incomingModuleInfo)
    {
        moduleInfo = incomingModuleInfo;

        foreach (var view in views)
        { 
            // A module that is both a dev bundle and private dev gets the dev colour, and a module
            // that is neither has its overlay hidden.
            if (moduleInfo.IsDevBundle)
            {
                view.overlayShadow.color = devColor;
                view.overlayShadow.gameObject.SetActive(true);
            }
            else if (moduleInfo.IsPrivateDev)
            {
                view.overlayShadow.color = privateDevColor;
                view.overlayShadow.gameObject.SetActive(true);
            }
            else
            {
                view.overlayShadow.gameObject.SetActive(false);
            }

            if (view.displayName)
                VXRLTranslationHandler.TranslateImmediate(view.displayName, new VXRLTranslation(moduleInfo.TranslationKey).WithFallbackText(moduleInfo.ModuleName), new VXRLTranslation[0]{});
            if (view.description)
                VXRLTranslationHandler.TranslateImmediate(view.description, new VXRLTranslation(moduleInfo.DescTranslationKey).WithFallbackText(moduleInfo.Description));

            // Every layout ends hidden and the card deactivated, so callers must choose a layout
            // with SetView and show the card with EnableItem.
            view.viewParent.SetActive(false);
        }

        gameObject.SetActive(false);

        // Icons from an earlier FillItem are destroyed and the list is reused; the first call
        // creates the list here. The null check skips icons already destroyed elsewhere.
        if (moduleIconObjects != null && moduleIconObjects.Count > 0)
        {
            foreach (Image go in moduleIconObjects)
            {
                if (go != null)
                    Destroy(go.gameObject);
            }
            
            moduleIconObjects.Clear();
        }
        else
            moduleIconObjects = new List<Image>();



        // Icons are added in moduleIcons order, and an id the switch does not list never produces
        // an icon.
        foreach (ModuleIcon element in moduleIcons)
        {
            bool shouldAddIcon = false;

            switch (element.id)
            {
                // singleplayer and multiplayer are complementary, so exactly one of them appears
                // whenever both are configured.
                case "singleplayer":
                    shouldAddIcon = moduleInfo.IsSinglePlayerOnly;
                    break;
                case "multiplayer":
                    shouldAddIcon = !moduleInfo.IsSinglePlayerOnly;
                    break;
                case "vxrsub":
                    shouldAddIcon = moduleInfo.ProductIDs.Contains(VXRLParsedInfo.ProductID.VXRSub);
                    break;
                case "addon":
                    // Shown only for a paid module that is outside the subscription and has at
                    // least one product ID.
                    shouldAddIcon = !moduleInfo.IsFree && !moduleInfo.ProductIDs.Contains(VXRLParsedInfo.ProductID.VXRSub) && moduleInfo.ProductIDs.Length > 0;
                    break;

                case "mr":
                    shouldAddIcon = moduleInfo.AdditionalData("mixedReality");
                    break;
                // With no flags set, exactly one of simulation or creator appears, chosen by
                // IsCreatorSpaceInternally. A positive flag forces the icon on and a negated flag
                // forces it off, so a creator-space module with the simulation flag shows both
                // icons.
                case "simulation":
                    shouldAddIcon = !moduleInfo.AdditionalData("!simulation") && (moduleInfo.AdditionalData("simulation") || !moduleInfo.IsCreatorSpaceInternally);
                    break;
                case "creator":
                    shouldAddIcon = !moduleInfo.AdditionalData("!creatorspace") && (moduleInfo.AdditionalData("creatorspace") || moduleInfo.IsCreatorSpaceInternally);
                    break;
                case "convAI":
                    shouldAddIcon = moduleInfo.AdditionalData("ai");
                    break;
                case "vid2d":
                    shouldAddIcon = moduleInfo.AdditionalData("2dVideo");
                    break;
                case "vid360":
                    shouldAddIcon = moduleInfo.AdditionalData("360Video");
                    break;
                case "assessment":
                    shouldAddIcon = moduleInfo.AdditionalData("assessment");
                    break;
                case "museum":
                    shouldAddIcon = moduleInfo.AdditionalData("museum");
                    break;
                case "digitalTwin":
                    shouldAddIcon = moduleInfo.AdditionalData("digitalTwin");
                    break;
                case "rebrand":
                    shouldAddIcon = moduleInfo.AdditionalData("rebrand");
                    break;
                case "graphic":
                    shouldAddIcon = moduleInfo.AdditionalData("graphic");
                    break;
                case "privateModule":
                    shouldAddIcon = (moduleInfo.UnhideViaOrg || moduleInfo.UnlockViaOrg) && !moduleInfo.IsPrivateDev;
                    break;
                case "devBundled":
                    shouldAddIcon = moduleInfo.IsDevBundle;
                    break;

                default:
                    shouldAddIcon = false;
                    break;
            }

            if (shouldAddIcon)
                moduleIconObjects.Add(element.CreateIcon(transform));
        }



    }

    /// <summary>
    /// Activates each layout whose viewID matches, hides the rest, and returns the last match or
    /// null. FillItem must have run before any layout matches, because the icon loop needs its
    /// list.
    /// </summary>
    public LabPageItemView SetView(string viewID)
    {
        LabPageItemView usedView = null;

        foreach (LabPageItemView iter in views)
        {
            if (iter.viewID == viewID)
            {
                iter.viewParent.SetActive(true);

                foreach (Image icon in moduleIconObjects)
                {
                    icon.color = iter.iconColor;
                    icon.transform.SetParent(iter.iconParent, false);
                    icon.enabled = true;
                }

                mainImage.transform.SetParent(iter.imageParent, false);

                usedView = iter;
            }
            else
                iter.viewParent.SetActive(false);
        }

        return usedView;
    }







    /// <summary>
    /// Dev bundles are left untouched. Other modules stay clickable but get the grayscale material
    /// and every layout's locked shadow.
    /// </summary>
    public void LockMenuItem()
    {
        if (moduleInfo.IsDevBundle)
            return;

        button.interactable = true;
        mainImage.material = grayscaleMaterial;

        foreach (var view in views)
        {
            view.lockedShadow.gameObject.SetActive(true);
        }
    }

    public void UnlockMenuItem()
    {
        button.interactable = true;
        mainImage.material = null;

        foreach (var view in views)
        {
            view.lockedShadow.gameObject.SetActive(false);
        }
    }





    public void Download() => moduleInfo.Download();
    public void EnableItem()
    {
        transform.gameObject.SetActive(true);
    }
    public void DisableItem()
    {
        transform.gameObject.SetActive(false);
    }

    public void DestroyItem() => Destroy(gameObject);


    public void OnPointerEnter(PointerEventData eventData)
    {
        TryDownloadImage();
    }

    /// <summary>
    /// Runs on hover. It moves this module's image up the loader's queue when the loader says a
    /// download is worth trying, and zeroes the cooldown so the next Update assigns the module
    /// image at once.
    /// </summary>
    private void TryDownloadImage()
    {
        if (BrabeMex.Startup.VXRLMenuModuleImages.Instance.ShouldAttemptDownload(GetModuleInfo.ModuleID))
            BrabeMex.Startup.VXRLMenuModuleImages.Instance.PrioritizeThisImage(moduleInfo.ModuleID);

        imageCooldown = 0f;
    }

    float imageCooldown = 0f;

    /// <summary>
    /// Polls for the picture instead of waiting for a callback, and stops once a real texture is
    /// set. While the cooldown runs, only a non-placeholder image is accepted. When the cooldown
    /// expires, the module image is assigned whatever it holds and the two-second wait restarts; at
    /// 60 fps that is about 120 frames between such assignments.
    /// </summary>
    private void Update()
    {
        if (moduleInfo == null)
            return;

        // A module marked as having no picture shows the placeholder, and the cooldown is rearmed
        // only when the texture actually changes.
        if (!moduleInfo.ShouldHavePicture)
        {
            if (mainImage.texture != PlaceholderImages.Generic16x19)
            {
                mainImage.texture = PlaceholderImages.Generic16x19;
                imageCooldown = 2f;
            }

            return;
        }

        if (mainImage.texture != null && mainImage.texture != PlaceholderImages.Generic16x19)
            return;

        if (imageCooldown > 0f)
        {
            imageCooldown -= Time.deltaTime;

            Texture2D toLoad = moduleInfo.ModuleImage;

            if (toLoad == PlaceholderImages.Generic16x19)
                return;
            
            mainImage.texture = toLoad;
            imageCooldown = 2f;

            return;
        }

        mainImage.texture = moduleInfo.ModuleImage;
        imageCooldown = 2f;
    }

    /// <summary>
    /// Does nothing before FillItem. Turning pictures off swaps in the placeholder immediately
    /// instead of waiting for Update.
    /// </summary>
    public void SetShouldShowPicture(bool value)
    {
        if (moduleInfo == null)
            return;

        moduleInfo.ShouldHavePicture = value;
        if (!value) mainImage.texture = PlaceholderImages.Generic16x19;
    }
}
