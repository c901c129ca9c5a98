/*
 * Base for a slider that follows progress and is shared over Photon. While nobody is dragging it,
 * Update writes progress into the slider and refreshes the time text each frame. Pointer down and
 * up toggle isBeingInteractedWith: on the master client they go out as buffered RPCs to every
 * client, and on pointer up the master first broadcasts its slider value. On other clients they
 * change only local state. Subclasses supply progress and text by overriding ProgressSlider and
 * UpdateTimeText.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VXR.Utilities;

public class TimeSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    [SerializeField] protected Text timeText;

    protected Slider slider;
    protected bool isBeingInteractedWith;
    protected PhotonView photonView;
    protected float progress;
    protected string totalVideoTime;

    protected virtual void Awake(){
        // The Slider and the PhotonView are both taken from this GameObject.
        slider = GetComponent<Slider>();
        photonView = GetComponent<PhotonView>();
    }

    protected void Update() {
        if (!isBeingInteractedWith) {
            ProgressSlider();
            UpdateTimeText();
        }
    }

    public void OnPointerDown(PointerEventData eventData){
        if (PhotonNetwork.IsMasterClient)
        {
            CallHandlePointerDownRPC();
        } else {
            HandlePointerDown();
        }
    }

    public void OnPointerUp(PointerEventData eventData){
        if (PhotonNetwork.IsMasterClient)
        {
            // Issued before the pointer-up RPC, so the value update is sent ahead of the
            // pointer-up handling.
            photonView.RPC("SetSliderValue", RpcTarget.AllBuffered, slider.value);
            CallHandlePointerUpRPC();
        } else {
            HandlePointerUp();
        }
    }

    [PunRPC]
    protected void SetSliderValue(float sliderValue){
        // Passing false updates the value without raising the slider's onValueChanged event.
        slider.Set(sliderValue, false);
    }

    //PointerDown
    protected void CallHandlePointerDownRPC(){
        photonView.RPC("HandlePointerDown", RpcTarget.AllBuffered);
    }

    [PunRPC]
    protected virtual void HandlePointerDown(){
        isBeingInteractedWith = true;
    }

    //PointerUp
    protected void CallHandlePointerUpRPC(){
        photonView.RPC("HandlePointerUp", RpcTarget.AllBuffered);
    }

    [PunRPC]
    protected virtual void HandlePointerUp(){
        isBeingInteractedWith = false;
    }

    //TimeProgression
    protected void CallProgressSliderRPC(){
        photonView.RPC("ProgressSlider", RpcTarget.AllBuffered);
    }

    [PunRPC]
    protected virtual void ProgressSlider(){
        slider.Set(progress, false);
    }

    /// <summary>
    /// Does nothing by default; subclasses fill in the text.
    /// </summary>
    protected virtual void UpdateTimeText(){}

    public float GetCurrentProgress(){ return progress; }
}
