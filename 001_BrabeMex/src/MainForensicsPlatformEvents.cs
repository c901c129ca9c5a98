using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class MainForensicsPlatformEvents : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI openInventoryText;

    [SerializeField]
    private Image controlDemonstrationImage;

    [SerializeField]
    private GameObject indicatorLine;

    [SerializeField]
    private Sprite controllerSprite;

    [SerializeField]
    private Sprite keySprite;

    [SerializeField]
    private UniversalPlatformDetector platformDetector;
    private void Awake()
    {
        // The line starts hidden and only the XR path turns it on. It is hidden before the
        // listeners are added, so an XR detection fired before Start keeps it shown.
        indicatorLine.SetActive(false);
        // Listeners are added in Awake so detection events fired before Start are not missed.
        platformDetector.GenericPCVRDetector.AddListener(OnXRDetect);
        platformDetector.GenericStandaloneVRDetector.AddListener(OnXRDetect);
        platformDetector.NoVRDesktopDetector.AddListener(OnDesktopDetect);

    }
    void OnDesktopDetect()
    {
        openInventoryText.text = "Press <color=red>i</color> to open your inventory";

        controlDemonstrationImage.sprite = keySprite;
        // The key sprite uses half width: 0.5 by 1 against 1 by 1 for the controller.
        controlDemonstrationImage.rectTransform.sizeDelta = new Vector2(0.5f, 1f);
    }

    void OnXRDetect()
    {
        openInventoryText.text = "Press <color=red>Y</color> to open your inventory";
        controlDemonstrationImage.sprite = controllerSprite;
        indicatorLine.SetActive(true);
        controlDemonstrationImage.rectTransform.sizeDelta = new Vector2(1f, 1f);
    }
}
