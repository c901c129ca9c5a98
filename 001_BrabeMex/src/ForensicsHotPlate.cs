/*
 * A networked hot plate that heats a glue tray placed on it. Placing or removing the tray at the
 * place point only sends a buffered telegram. For a placed tray the telegram carries the tray's
 * PhotonView ID. Each client then links or unlinks the tray and raises OnTrayPlace or
 * OnTrayRemove. The power button toggles the on state and the light material, and tells any linked
 * tray to heat or stop. LazyRegister must have bound the telegram names before the buffered
 * handlers can run.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

public class ForensicsHotPlate : Photon.Pun.MonoBehaviourPun, ILazyTelegram {

    public MeshRenderer redLightMeshRenderer;

    public PlacePointNetworked placePointNetworked;
    public GameObject bobArrow;

    protected GlueTray glueTray;

    public bool isTurnedOn { get; protected set; }

    public bool hasGlueTray { get; protected set; }

    public delegate void OnTrayPlaceDelegate();

    /// <summary>
    /// Raised on each client after the place or remove telegram has updated the tray state.
    /// </summary>
    public OnTrayPlaceDelegate OnTrayPlace;
    public OnTrayPlaceDelegate OnTrayRemove;

    protected void Start() {
        // These local place point events only broadcast. The actual state change happens in the
        // buffered handlers on every client.
        placePointNetworked.OnPlace.AddListener(PlaceGlueTray);
        placePointNetworked.OnRemove.AddListener(RemoveGlueTray);

    }

    #region Controls

    public void PressButton() {
        if (isTurnedOn)
            TurnOff();
        else
            TurnOn();
    }

    public void TurnOn() {
        isTurnedOn = true;
        // Renderer.material gives this renderer its own material instance, so the color change
        // does not reach other objects using the shared material.
        redLightMeshRenderer.material.color = Color.red;

        redLightMeshRenderer.material.SetFloat("_UseEmissiveMap", 1f);
        // Without a tray the plate still reports on and logs an error. Heating only starts when a
        // tray is linked.
        if (glueTray != null) {
            glueTray.HeatGlue(true);

        } else {
            Debug.LogError("Glue tray is null!!");
        }

        // Turning the plate on hides the guiding arrow.
        ActivateBobbingArrow(false);

    }

    public void TurnOff() {
        isTurnedOn = false;
        redLightMeshRenderer.material.color = Color.white;

        redLightMeshRenderer.material.SetFloat("_UseEmissiveMap", 0f);
        if (glueTray != null) {
            glueTray.HeatGlue(false);
        } else {
            Debug.LogError("Glue tray is null!!");
        }
    }

    #endregion

    #region TrayPlaceCheck

    protected void PlaceGlueTray(PlacePoint point, Grabbable grabbable) {

        // The tray is identified by its PhotonView ID because object references cannot be sent
        // over the network. The grabbed object therefore needs a PhotonView.
        PlaceGlueTrayNetworked(grabbable.gameObject.GetPhotonView().ViewID);
    }

    protected void PlaceGlueTrayNetworked(int glueTrayViewID) {
        // Sent under the name PlaceGlueTray, which LazyRegister maps to PlaceGlueTrayBuffered with
        // an int argument.
        this.photonView.SendTelegram(nameof(PlaceGlueTray), RpcTarget.AllBuffered, glueTrayViewID);
    }

    /// <summary>
    /// The delegate gets invoked in the VXR study.
    /// </summary>
    /// <param name="glueTrayViewID"></param>
    protected virtual void PlaceGlueTrayBuffered(int glueTrayViewID) {

        // Each client resolves the same tray from the shared view ID.
        glueTray = PhotonView.Find(glueTrayViewID).GetComponent<GlueTray>();
        hasGlueTray = true;
        glueTray.isOnHotPlate = true;

        glueTray.SetOnHotplate(this);



        // Listeners run only after the tray reference and flags are set, so they can query it.
        OnTrayPlace?.Invoke();
    }

    protected void RemoveGlueTray(PlacePoint point, Grabbable grabbable) {

        RemoveGlueTrayNetworked();
    }

    protected void RemoveGlueTrayNetworked() {
        this.photonView.SendTelegram(nameof(RemoveGlueTray), RpcTarget.AllBuffered);
    }

    /// <summary>
    /// The delegate gets invoked in the VXR study.
    /// </summary>
    public void RemoveGlueTrayBuffered() {

        //We run this no matter what
        glueTray.StopCooking();
        // Expects a tray to have been placed first. Cooking is stopped and the tray detached
        // before the reference is cleared.
        glueTray.RemoveFromHotPlate();

        glueTray.isOnHotPlate = false;

        glueTray = null;
        hasGlueTray = false;

        OnTrayRemove?.Invoke();
    }


    #endregion


    #region BobbingArrow
    /// <summary>
    /// Usually when all the requirements are met
    /// </summary>
    /// <returns></returns>
    public bool IsReadyForExperiment() {
        // Ready only when the plate is on, a tray is linked, and that tray is cooking.
        if (isTurnedOn && glueTray != null && glueTray.isCooking) {

            return true;
        }
        return false;
    }

    public bool DoesTrayHaveGlue() {
        if (glueTray != null && glueTray.hasGlue)
            return true;
        return false;
    }

    public void ActivateBobbingArrow(bool active) {
        bobArrow.SetActive(active);
    }

    #endregion

    #region Telegrams

    public virtual void LazyRegister() {
        // The generic overload carries the tray view ID to PlaceGlueTrayBuffered.
        Telegram.Register<int>(nameof(PlaceGlueTray), this.photonView, PlaceGlueTrayBuffered);
        Telegram.Register(nameof(RemoveGlueTray), this.photonView, RemoveGlueTrayBuffered);

    }
    #endregion
}
