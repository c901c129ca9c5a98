/*
 * Opens and closes the inventory canvas, either from the non-teleport hand's secondary button,
 * polled each physics step, or through ToggleInventory. Opening snaps this object to the offset
 * transform and, the first time after the disclaimer has been acknowledged, closes and destroys
 * the disclaimer. Closing hides the canvas, deselects each icon and, through the UI manager,
 * clears a teleport destination not already being travelled to and closes the wait prompt.
 */
using Autohand;
using Autohand.Demo;
using System.Collections;
using UnityEngine;
using UnityEngine.XR;

public class ForensicsInventory : MonoBehaviour
{
    [SerializeField]
    private Transform offset;

    [SerializeField]
    private GameObject canvasObject;

    [SerializeField]
    private GameObject carouselObject;

    [SerializeField]
    private GameObject CanvasOffsetParent;

    [SerializeField]
    private float carouselSpeed;

    [SerializeField]
    private ForensicsInventoryUIManager uiManager;

    [SerializeField]
    private InventorySelector inventorySelector;

    [SerializeField]
    private InventoryIcon[] inventoryIcons;

    [SerializeField]
    private ForensicsDisclaimer disclaimer;

    [SerializeField]
    private TeleportClass teleportToLab;

    [SerializeField]
    private TeleportClass teleportToField;

    public TestEnum testEnum;

    public bool canOpenInventory { get; set; }
    private bool isInventoryOpen;
    private bool cachedXButtonValue;
    private bool isDisclaimerOpen = true;

    private void Awake()
    {
        canvasObject.SetActive(false);
    }

    private void FixedUpdate()
    {
        // Nothing is polled until canOpenInventory is set or while the hand reports no device; the
        // cached button value is not updated then.
        if (!canOpenInventory || LocalPlayerManager.GetInstance.NonTeleportHand.ControllerLink.Devices().Count <= 0)
        {
            return;
        }
        LocalPlayerManager.GetInstance.NonTeleportHand.ControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommonButton(CommonButton.secondaryButton), out bool newXButton);
        // Acting only when the reading differs from the cache and is pressed toggles once per
        // press: readings false, true, true, false open the inventory on the second step only.
        if (newXButton != cachedXButtonValue && newXButton && !isInventoryOpen)
        {
            OpenInventory();
        }
        else if (newXButton != cachedXButtonValue && newXButton && isInventoryOpen)
        {
            if (isInventoryOpen)
            {
                CloseInventory();
            }
        }

        cachedXButtonValue = newXButton;
    }

    public void ToggleInventory()
    {
        if (isInventoryOpen)
        {
            CloseInventory();
        }
        else
        {
            OpenInventory();
        }
    }

    private void OpenInventory()
    {
        // A disclaimer that is up but not yet acknowledged is left open.
        if (isDisclaimerOpen && disclaimer.hasAcknowledged)
        {
            StartCoroutine(CloseDisclaimerCoroutine());
        }

        transform.SetPositionAndRotation(offset.position, offset.rotation);
        canvasObject.SetActive(true);
        isInventoryOpen = true;
        uiManager.PlayPageTurnSound();
    }

    public void CloseInventory()
    {
        canvasObject.SetActive(false);

        foreach (InventoryIcon icon in inventoryIcons)
        {
            icon.DeSelect();
        }

        if (uiManager)
        {
            if (uiManager.currentSelectedTeleportType)
            {
                uiManager.currentSelectedTeleportType.SetDestinationInactiveIfNotAlreadyGoingToIt();
            }
            uiManager.CloseWaitPrompt();
        }

        isInventoryOpen = false;
    }

    private IEnumerator CloseDisclaimerCoroutine()
    {
        disclaimer.Begin();
        // After Begin hides the panel, the disclaimer's parent is removed half a second later, and
        // the cleared flag stops later opens from repeating this.
        yield return new WaitForSeconds(0.5f);
        disclaimer.transform.parent.gameObject.SetActive(false);
        Destroy(disclaimer.transform.parent.gameObject);
        isDisclaimerOpen = false;
    }

    private void SpawnSelectedItem()
    {
        if (inventorySelector.selectedIcon != null)
        {
            inventorySelector.selectedIcon.SpawnItem();
        }
    }
}
