/*
 * Drives the look of one spawnable entry button: which of six name labels shows, the background
 * shape and tint, status icons and the thumbnail. SetSpawnableInfo binds the entry and sets the
 * high-fidelity and lock icons, SetUI repaints the whole button, and LayoutLocationUI shows where
 * a layout is stored. Update polls the bound entry's image and switches between a dark button with
 * the real thumbnail and a light button with the placeholder. Hovering asks the image store to
 * prioritize that entry's download. Update, hover and SetShouldShowPicture do nothing until
 * SetSpawnableInfo has been called.
 */
using TMPro;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrabeMex.Startup;

public class SpawnableButton : MonoBehaviour, IPointerEnterHandler
{
    public enum TextLocation
    {
        TOP,
        CENTERED,
        BOTTOM
    }

    public enum TextColor
    {
        BLACK,
        WHITE
    }

    public enum ButtonColor
    {
        LIGHT,
        DARK,
        GREEN,
        RED,
        YELLOW,
    }

    public enum ButtonShape
    {
        BOX,
        FOLDER
    }

    public Button Button;
    [SerializeField] RawImage Thumbnail;

    public Image Background;
    public Image BackgroundOutline;
    public Image HighFidelityWarning;
    public Image LockImage;

    /// <summary>
    /// One label for each text colour and location; SetUI hides all six and shows only the one that
    /// matches its arguments.
    /// </summary>
    public TextMeshProUGUI NameBlackTop;
    public TextMeshProUGUI NameWhiteTop;
    public TextMeshProUGUI NameBlackCentered;
    public TextMeshProUGUI NameWhiteCentered;
    public TextMeshProUGUI NameBlackBottom;
    public TextMeshProUGUI NameWhiteBottom;

    public GameObject OnDeviceOrNexus;
    public GameObject NotOnDevice;
    public GameObject NotOnNexus;
    public GameObject CanonicalOnNexus;
    public GameObject CanonicalOnDevice;

    public Color LightColor;
    public Color DarkColor;
    public Color GreenColor;
    public Color RedColor;
    public Color YellowColor;

    public Sprite BoxSprite;
    public Sprite BoxOutlineSpite;
    public Sprite FolderSprite;
    public Sprite FolderOutlineSprite;

    /// <summary>
    /// Entry bound by SetSpawnableInfo; null until then.
    /// </summary>
    VXRLSpawnableInfo spawnableInfo;


    public void SetSpawnableInfo(VXRLSpawnableInfo spawnableInfo)
    {
        this.spawnableInfo = spawnableInfo;
        HighFidelityWarning.gameObject.SetActive(spawnableInfo.AdditionalData("highFidelity"));
        // The lock shows only when the entry's collection is locked and the entry has no
        // freeOverride flag.
        LockImage.gameObject.SetActive(!spawnableInfo.Collection.Unlocked && !spawnableInfo.AdditionalData("freeOverride"));
    }

    public void SetUI(string translationKey, string fallbackText, TextColor textColor, TextLocation textLocation, ButtonColor buttonColor, ButtonShape buttonShape, Texture2D thumbnail = null)
    {
        // Every label is hidden first, so changing the location or colour never leaves an old
        // label visible.
        NameBlackTop.gameObject.SetActive(false);
        NameWhiteTop.gameObject.SetActive(false);
        NameBlackCentered.gameObject.SetActive(false);
        NameWhiteCentered.gameObject.SetActive(false);
        NameBlackBottom.gameObject.SetActive(false);
        NameWhiteBottom.gameObject.SetActive(false);

        // Picks the label for the location and colour pair; the null arm leaves every label hidden
        // and skips the text step below.
        var text = textLocation switch
        {
            TextLocation.TOP    when textColor == TextColor.BLACK => NameBlackTop,
            TextLocation.TOP    when textColor == TextColor.WHITE => NameWhiteTop,
            TextLocation.CENTERED when textColor == TextColor.BLACK => NameBlackCentered,
            TextLocation.CENTERED when textColor == TextColor.WHITE => NameWhiteCentered,
            TextLocation.BOTTOM when textColor == TextColor.BLACK => NameBlackBottom,
            TextLocation.BOTTOM when textColor == TextColor.WHITE => NameWhiteBottom,
            _ => null
        };

        // Both icons take the text colour, black or white.
        HighFidelityWarning.color = textColor == TextColor.BLACK ? Color.black : Color.white;
        LockImage.color = textColor == TextColor.BLACK ? Color.black : Color.white;
        
        if (text != null)
        {
            text.gameObject.SetActive(true);
            // Without a translation key the fallback is shown as plain text; with a key it is only
            // the fallback for that key.
            if (string.IsNullOrEmpty(translationKey))
            {
                VXRLTranslationHandler.TranslateImmediate(text, VXRLTranslation.AsPlainText(fallbackText));
            }
            else
            {
                VXRLTranslationHandler.TranslateImmediate(text, new VXRLTranslation(translationKey).WithFallbackText(fallbackText));
            }
        }
        
        // Values outside the enums keep the current sprite or colour instead of clearing it.
        Background.sprite = buttonShape switch
        {
            ButtonShape.BOX => BoxSprite,
            ButtonShape.FOLDER => FolderSprite,
            _ => Background.sprite
        };
        
        BackgroundOutline.sprite = buttonShape switch
        {
            ButtonShape.BOX => BoxOutlineSpite,
            ButtonShape.FOLDER => FolderOutlineSprite,
            _ => BackgroundOutline.sprite
        };

        Background.color = buttonColor switch
        {
            ButtonColor.LIGHT => LightColor,
            ButtonColor.DARK => DarkColor,
            ButtonColor.GREEN => GreenColor,
            ButtonColor.RED => RedColor,
            ButtonColor.YELLOW => YellowColor,
            _ => Background.color
        };
        
        // A null thumbnail falls back to the placeholder, which Update treats as meaning no real
        // picture has been shown yet.
        Thumbnail.texture = thumbnail != null ? thumbnail : PlaceholderImages.Spawnable;
    }

    /// <summary>
    /// Null layout info leaves every indicator unchanged.
    /// </summary>
    public void LayoutLocationUI(VXRLLayoutInfo layoutInfo)
    {
        if (layoutInfo == null)
        {
           return; 
        }
        OnDeviceOrNexus.SetActive(true);
        NotOnDevice.SetActive(!layoutInfo.LocatedOnDevice);
        NotOnNexus.SetActive(!layoutInfo.LocatedOnNexus);

        bool nexusResult;
        bool deviceResult;

        // Chooses which copy is marked canonical. In sync on both sides marks both; on both sides
        // but out of sync marks the side DataFromDevice names; present on only one side marks that
        // side. For example, on both, not in sync, with DataFromDevice true, the device mark shows
        // and the nexus mark is hidden.
        if (layoutInfo.IsInSync && layoutInfo.LocatedOnNexus && layoutInfo.LocatedOnDevice)
        {
            nexusResult = true;
            deviceResult = true;
        }
        else if (layoutInfo.LocatedOnNexus && layoutInfo.LocatedOnDevice)
        {
            nexusResult = !layoutInfo.DataFromDevice;
            deviceResult = layoutInfo.DataFromDevice;
        }
        else
        {
            nexusResult = layoutInfo.LocatedOnNexus;
            deviceResult = layoutInfo.LocatedOnDevice;
        }
        
        // These two indicators are optional; Unity's null check skips an unassigned one.
        if (CanonicalOnNexus)
        {
            CanonicalOnNexus.SetActive(nexusResult);
        }

        if (CanonicalOnDevice)
        {
            CanonicalOnDevice.SetActive(deviceResult);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        TryDownloadImage();
    }

    void TryDownloadImage()
    {
        if (spawnableInfo == null)
        {
            return;
        }

        if (BrabeMex.Startup.VXRLSpawnableImages.Instance.ShouldAttemptDownload(spawnableInfo.CombinedID))
        {
            BrabeMex.Startup.VXRLSpawnableImages.Instance.PrioritizeThisImage(spawnableInfo.CombinedID);
        }
        // A zero cooldown makes the next Update repaint at once instead of waiting.
        imageCooldown = 0;
    }

    /// <summary>
    /// Seconds until the next repaint; it only counts down while the thumbnail is missing or is the
    /// placeholder.
    /// </summary>
    float imageCooldown = 0;
    private void Update()
    {
        if (spawnableInfo == null)
        {
            return;
        }

        // When an entry should not have a picture, the button is forced back to the placeholder
        // look once and then left alone.
        if (!spawnableInfo.ShouldHavePicture)
        {
            if (Thumbnail.texture != PlaceholderImages.Spawnable)
            {
                SetUI(spawnableInfo.TranslationKey,
                    spawnableInfo.SpawnableName,
                    TextColor.BLACK,
                    TextLocation.BOTTOM,
                    ButtonColor.LIGHT,
                    ButtonShape.BOX,
                    PlaceholderImages.Spawnable);
                imageCooldown = 2;
            }
            return;
        }
        
        // Once a real thumbnail is shown, Update does nothing more.
        if (Thumbnail.texture != null && Thumbnail.texture != PlaceholderImages.Spawnable) return;

        // During the cooldown the image is still checked every frame and applied as soon as it is
        // no longer the placeholder; only the placeholder repaint waits for the cooldown to run
        // out.
        if (imageCooldown > 0)
        {
            imageCooldown -= Time.deltaTime;

            Texture2D image = spawnableInfo.SpawnableImage;

            if (image == PlaceholderImages.Spawnable) {
                return;
            }
            
            SetUI(spawnableInfo.TranslationKey, spawnableInfo.SpawnableName, TextColor.WHITE, TextLocation.BOTTOM, ButtonColor.DARK, ButtonShape.BOX, image);
            imageCooldown = 2;

            return;
        }
        
        // Cooldown over: repaint with the real image if there is one, otherwise with the
        // placeholder, then wait two more seconds.
        var texture2D = spawnableInfo.SpawnableImage;
        
        if (texture2D != PlaceholderImages.Spawnable)
        {
            SetUI(spawnableInfo.TranslationKey,
                spawnableInfo.SpawnableName,
                TextColor.WHITE,
                TextLocation.BOTTOM,
                ButtonColor.DARK,
                ButtonShape.BOX,
                texture2D);
        }
        else
        {
            SetUI(spawnableInfo.TranslationKey,
                spawnableInfo.SpawnableName,
                TextColor.BLACK,
                TextLocation.BOTTOM,
                ButtonColor.LIGHT,
                ButtonShape.BOX,
                PlaceholderImages.Spawnable);
        }
        imageCooldown = 2;
    }

    public void SetShouldShowPicture(bool value)
    {
        if (spawnableInfo == null)
        {
            return;
        }
        
        spawnableInfo.ShouldHavePicture = value;
        // Turning the picture on only sets the flag, and Update picks up the image on a later
        // frame.
        if (!value)
        {
            SetUI(spawnableInfo.TranslationKey,
                spawnableInfo.SpawnableName,
                TextColor.BLACK,
                TextLocation.BOTTOM,
                ButtonColor.LIGHT,
                ButtonShape.BOX,
                PlaceholderImages.Spawnable);
        }
    }
}
