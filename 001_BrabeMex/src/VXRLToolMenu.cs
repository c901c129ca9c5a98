using System;
using Autohand;
using UnityEngine;
using UnityEngine.UI;
using static SELSABEXTools;
using VXRLToolSpawned = SELSABEXToolSpawned;

/// <summary>
/// On-device tool UI. The same menu GameObject serves two modes — a compact watch view
/// and a worldspace view parented to the active tool's menu point. @ref menuLocation
/// controls which mode is showing; its setter fires @ref moveToWatch on the Watch
/// transition and enables the LookAt component on the Worldspace one.
/// </summary>
public class VXRLToolMenu : MonoBehaviour
{
    [SerializeField] Canvas canvas;
    [SerializeField] Button expandButton;
    [SerializeField] Button closeButton;
    [SerializeField] Button backButton;
    [SerializeField] LookAtLocalPlayer lookAtPlayer;
    [SerializeField] bool hideMenuWhenHeld;

    /// <summary> Which mode the menu is showing. Watch is the compact
    /// view; Worldspace is the expanded floating panel. Driven entirely by
    /// <see cref="mLocation"/>. </summary>
    protected enum MenuLocation
    {
        Watch,
        Worldspace
    }

    /// <summary> Fires when the menu transitions INTO watch mode so the host can
    /// move the menu back to the watch. </summary>
    public Action<VXRLToolMenu> moveToWatch;
    /// <summary> Fires after the menu location changes, so follow-up code can
    /// update the visuals. </summary>
    public Action updateWatch;
    /// <summary> Fires when the user clicks the Back button. </summary>
    public Action backButtonClick;
    /// <summary> Fires on the Watch → world-space transition; moves the menu to
    /// the current tool. </summary>
    private Action moveToWorldspace;
    /// <summary>
    /// The setter shows and hides buttons and fires callbacks even when the value is unchanged, so
    /// reassigning the same location reruns its side effects.
    /// </summary>
    protected MenuLocation menuLocation
    {
        get { return mLocation; }
        set
        {
            switch (value)
            {
                case MenuLocation.Watch:
                    // LookAt only runs in worldspace; in watch mode the menu follows the watch
                    // instead.
                    lookAtPlayer.enabled = false;
                    moveToWatch?.Invoke(this);
                    break;

                case MenuLocation.Worldspace:
                    lookAtPlayer.enabled = true;
                    moveToWorldspace?.Invoke();
                    break;

                default:
                    return;
            }

            // Expand is only offered in watch mode with a tool connected, since worldspace parents
            // the menu to the tool's menu point.
            expandButton.gameObject.SetActive(value == MenuLocation.Watch && CurrentTool != null);
            backButton.gameObject.SetActive(value == MenuLocation.Watch);
            closeButton.gameObject.SetActive(value == MenuLocation.Worldspace);

            // Stored after the callbacks run, so handlers invoked above still see the previous
            // location through the getter.
            mLocation = value;

            //Custom call back to update the visuals
            updateWatch?.Invoke();
        }
    }

    protected VXRLToolSpawned CurrentTool;
    MenuLocation mLocation;

    /// <summary> Hook up the button-click listeners — needed exactly once
    /// after the menu is instantiated. </summary>
    public void SetUpListeners()
    {
        // Guard against duplicate subscriptions, which would make each click fire twice.
        if (listenersSetUp) return;

        moveToWorldspace += MoveMenu;
        expandButton.onClick.AddListener(ExpandButton);
        closeButton.onClick.AddListener(CloseButton);
        backButton.onClick.AddListener(BackButton);

        listenersSetUp = true;
    }

    bool listenersSetUp;

    /// <summary> Counterpart to <see cref="SetUpListeners"/> — must be called before
    /// the menu is destroyed or repurposed. </summary>
    public void RemoveListeners()
    {
        if (!listenersSetUp) return;

        moveToWorldspace -= MoveMenu;
        expandButton.onClick.RemoveListener(ExpandButton);
        closeButton.onClick.RemoveListener(CloseButton);
        backButton.onClick.RemoveListener(BackButton);

        listenersSetUp = false;
    }

    /// <summary> Bind the menu to a tool. Connects the tool's
    /// <see cref="VXRLToolSpawned.HideMenuEvent"/> / <see cref="VXRLToolSpawned.ShowMenuEvent"/>
    /// to the menu's force-show / force-hide, and (optionally) wires grab/release
    /// hide-on-hand for tools that want the menu to vanish while held. </summary>
    public virtual void ConnectTool(VXRLToolSpawned spawnedTool)
    {
        this.CurrentTool = spawnedTool;

        // A null tool clears the binding only; DisconnectTool relies on this path.
        if (!CurrentTool) return;

        // Runs before the hide/show hooks are attached, so an expanding tool opens the worldspace
        // menu immediately.
        if (CurrentTool.showMenuByDefault) ExpandButton();

        if (hideMenuWhenHeld && CurrentTool.TryGetComponent<Grabbable>(out var grab))
        {
            // Grab hides and release shows the canvas; DisconnectTool removes these only while
            // hideMenuWhenHeld still has the same value.
            grab.OnGrabEvent += GrabHideMenuEvent;
            grab.OnReleaseEvent += ReleaseShowMenuEvent;
        }

        CurrentTool.HideMenuEvent += ForceHideMenu;
        CurrentTool.ShowMenuEvent += ForceShowMenu;
    }

    void GrabHideMenuEvent(Hand hand, Grabbable grabbable)
    {
        ForceHideMenu();
    }

    void ReleaseShowMenuEvent(Hand hand, Grabbable grabbable)
    {
        ForceShowMenu();
    }

    /// <summary> Imperative hide — bypasses the menu's own visibility logic and just
    /// disables the canvas. </summary>
    public void ForceHideMenu()
    {
        canvas.enabled = false;
    }

    /// <summary> Inverse of <see cref="ForceHideMenu"/>. </summary>
    public void ForceShowMenu()
    {
        canvas.enabled = true;
    }

    /// <summary> Detach the menu from its current tool and close any open expand view. </summary>
    public virtual void DisconnectTool()
    {
        // CurrentTool is dereferenced without a check, so this requires a connected tool.
        if (hideMenuWhenHeld && CurrentTool.TryGetComponent<Grabbable>(out var grab))
        {
            grab.OnGrabEvent -= GrabHideMenuEvent;
            grab.OnReleaseEvent -= ReleaseShowMenuEvent;
        }

        CurrentTool.HideMenuEvent -= ForceHideMenu;
        CurrentTool.ShowMenuEvent -= ForceShowMenu;


        // Clears CurrentTool before CloseButton so the watch transition sees no tool and hides the
        // expand button.
        ConnectTool(null);
        CloseButton();
    }

    /// <summary> Show the watch-style compact menu. Re-activates the GameObject because
    /// the close path deactivates it. </summary>
    public void MenuButton()
    {
        menuLocation = MenuLocation.Watch;
        gameObject.SetActive(true);
    }

    void ExpandButton()
    {
        menuLocation = MenuLocation.Worldspace;
        gameObject.SetActive(true);
    }

    void CloseButton()
    {
        menuLocation = MenuLocation.Watch;
        // Leaves watch mode selected but deactivates the object; MenuButton or ExpandButton
        // reactivates it.
        gameObject.SetActive(false);
    }

    void BackButton()
    {
        // Only hides the object; the location is unchanged, and the back action is delegated to
        // the subscriber.
        gameObject.SetActive(false);
        backButtonClick?.Invoke();
    }

    void MoveMenu()
    {
        // With no tool there is no menu point to parent to, so the menu falls back to the watch,
        // which reenters the setter.
        if (!CurrentTool)
        {
            menuLocation = MenuLocation.Watch;
            return;
        }
        
        SetParent(CurrentTool.menuPoint);
    }

    /// <summary> Reparent the menu under a specific transform and reset local transform.
    /// Used when the menu is expanded into worldspace — parenting it to the tool's
    /// <see cref="VXRLToolSpawned.menuPoint"/> makes the menu move with the tool the
    /// player is holding. </summary>
    public void SetParent(Transform point)
    {
        // worldPositionStays false, and local values are then reset so the menu sits exactly on
        // the point at unit scale whatever the parent's transform.
        transform.SetParent(point, false);
        transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        transform.localScale = Vector3.one;
    }
}
