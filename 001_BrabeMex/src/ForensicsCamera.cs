/*
 * Turns a grabbable VR camera into an evidence viewfinder. A one-hand grab fades the camera's
 * panel in, gives the head camera a black background, limits it to the camera, hand and UI layers,
 * and locks the inventory. Releasing it with no hand left fades back and restores the cached
 * culling mask and the skybox. Zoom and picture inputs are bound on the first grab. FixedUpdate
 * turns the zoom flags and the controller trigger values into field-of-view changes. A photo
 * renders into a larger texture, is read back at the end of the frame, goes to the photos manager
 * and then plays a flash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Autohand;
using Autohand.Demo;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ForensicsCamera : MonoBehaviour
{
    /// <summary>
    /// Its canOpenInventory is turned off in evidence mode and back on when regular mode starts;
    /// HasNullValues also requires it, so a null inventory blocks evidence mode.
    /// </summary>
    public ForensicsInventory inventory { get; set; }

    /// <summary>
    /// Must be assigned before the first one-hand grab, because BindInputs subscribes to these
    /// events there and HasNullValues refuses evidence mode while any of them is null.
    /// </summary>
    public OnInputEvent ZoomInAction { get; set; }
    public OnInputEvent ZoomOutAction { get; set; }
    public OnInputEvent TakePictureAction { get; set; }

    [Header("Refs")]
    [SerializeField] private Camera evidenceCamera;//* Reference to the evidence camera itself
    [SerializeField] private MeshRenderer cameraFadePanelMeshRenderer;//* Reference to the back of camera mesh renderer
    [SerializeField] private MeshRenderer cameraMeshRenderer;//* References the entire camera mesh renderer to change materials
    /// <summary>
    /// Moved onto the camera layer in evidence mode so it stays visible under the narrowed
    /// head-camera mask, and moved back to Default on release.
    /// </summary>
    [SerializeField] private GameObject renderTextureObject;
    /// <summary>
    /// Active only in evidence mode; it changes layers together with the viewfinder.
    /// </summary>
    [SerializeField] private GameObject renderTextureExpandedObject;
    [SerializeField] private Material cameraHighlightMaterial;//* Reference to the our highlight material

    /// <summary>
    /// Enabled only during CameraFlashAnimation, which raises and lowers its alpha.
    /// </summary>
    [SerializeField] private Image cameraFlashImage;

    public CameraRevealParticleManager cameraRevealParticleManager;
    public GameObject focusModeUI;

    [Header("Layers")]
    [SerializeField] private string cameraLayerName;
    [SerializeField] private string handLayerName;
    [SerializeField] private string UILayerName;

    [Header("Audio")]
    [SerializeField] private AudioSource zoomInAudioSource;
    [SerializeField] private AudioSource zoomOutAudioSource;
    [SerializeField] private AudioSource takePictureAudioSource;

    [Header("Zoom")]
    [SerializeField] private float minZoomFOV;
    [SerializeField] private float maxZoomFOV;

    [Header("Flash")]
    [SerializeField] private float preFlashWaitTime;
    [SerializeField] private float postFlashWaitTime;
    [SerializeField] private float flashSpeed;
    /// <summary>
    /// Alpha on the 0 to 1 colour scale that the flash fades up to.
    /// </summary>
    [SerializeField] private float flashMaxOpacity;

    private WaitForSeconds preFlashWaitForSeconds;
    private WaitForSeconds postFlashWaitForSeconds;

    private Material cameraFadePanelMaterial;//* Material of the fade panel

    /// <summary>
    /// True from the start of the evidence fade until regular mode begins; FixedUpdate reads
    /// triggers only while it is set, and a repeated grab does not replay the fade.
    /// </summary>
    private bool isCheckingForZoomInput;

    private Material[] materialWithHighlightArray;//* Array of all materials, including highlight material (in particular order)
    private Material[] materialWithoutHighlightArray;//* Array of all materials, not including highlight material (in particular order)

    /// <summary>
    /// Restored whenever the head camera leaves evidence mode; Init copies it from the head camera,
    /// and as a public field it is also serialized.
    /// </summary>
    public int cachedStartHeadCameraCullingMask;
    /// <summary>
    /// Follows the evidence camera's FOV after each zoom step; the zoom limits are tested against
    /// this value.
    /// </summary>
    private float cachedFOV;

    /// <summary>
    /// Viewfinder target taken in Start; a photo swaps in upsizedRenderTexture and puts this one
    /// back afterwards.
    /// </summary>
    private RenderTexture forensicsCameraRenderTexture;
    [SerializeField] RenderTexture upsizedRenderTexture;//used to take pictures

    private Camera headCamera;//* Head camera of player

    /// <summary>
    /// Until a device reports a value these stay at 0.5, above the 0.1 threshold, so zoom still
    /// moves 0.5 degrees per step without a controller.
    /// </summary>
    private float rightTriggerValue = 0.5f; //set start to non 0 value
    private float leftTriggerValue = 0.5f;

    private Grabbable grabComponent;

    private Color cameraFlashColor;

    private ForensicsPhotosManager photosManager;

    private bool cachedPictureButtonPress;

    /// <summary>
    /// Starts at zero and is raised before naming, so the first photo is number 1.
    /// </summary>
    private int photoCount;

    [SerializeField] private TextureFormat photoTextureFormat;

    /// <summary>
    /// Set and cleared by the zoom input events; they say that zoom is held, and the trigger value
    /// sets its speed.
    /// </summary>
    private bool isZoomingIn;
    private bool isZoomingOut;
    /// <summary>
    /// Keeps BindInputs from adding handlers twice; UnbindExternalInputsForDespawn clears it so a
    /// later grab binds again.
    /// </summary>
    private bool hasBoundInputs;

    private void Start()
    {
        // From here on, each grab and release first checks the required references.
        runsNullCheck = true;
        headCamera = LocalPlayerManager.GetInstance.aHPlayer.headCamera;

        grabComponent = GetComponent<Grabbable>();
        grabComponent.onGrab.AddListener(StartCameraEvidenceMode);
        grabComponent.onRelease.AddListener(StartCameraRegularMode);

        // Reading .material gives this renderer its own material instance, so fading its alpha
        // leaves shared assets alone.
        cameraFadePanelMaterial = cameraFadePanelMeshRenderer.material;

        // Both arrays start with the same base material, and the highlight array adds a second
        // slot, so swapping arrays toggles only the highlight.
        materialWithHighlightArray = new Material[2];
        materialWithHighlightArray[0] = cameraMeshRenderer.material;
        materialWithHighlightArray[1] = cameraHighlightMaterial;
        materialWithoutHighlightArray = new Material[1];
        materialWithoutHighlightArray[0] = cameraMeshRenderer.material;

        cachedFOV = evidenceCamera.fieldOfView;
        forensicsCameraRenderTexture = evidenceCamera.targetTexture;

        // White at zero alpha; the flash changes only the alpha.
        cameraFlashColor = new Color(1, 1, 1, 0);

        preFlashWaitForSeconds = new WaitForSeconds(preFlashWaitTime);
        postFlashWaitForSeconds = new WaitForSeconds(postFlashWaitTime);

        // If the scene has none, photosManager stays null and HasNullValues blocks evidence mode.
        photosManager = FindFirstObjectByType<ForensicsPhotosManager>();
    }

    private void BindInputs()
    {
        if (hasBoundInputs)
        {
            return;
        }
        // Only the picture action's performed event is used; a picture has no cancel handler.
        ZoomInAction.onInputPerformed.AddListener(ZoomInPerformed);
        ZoomInAction.onInputCanceled.AddListener(ZoomInCancel);

        ZoomOutAction.onInputPerformed.AddListener(ZoomOutPerformed);
        ZoomOutAction.onInputCanceled.AddListener(ZoomOutCancel);

        TakePictureAction.onInputPerformed.AddListener(TakePictureActionListen);
        hasBoundInputs = true;
    }

    private void ZoomInPerformed()
    {
        // Only raises the flag; the FOV change and its sound happen in FixedUpdate.
        isZoomingIn = true;
    }

    private void ZoomOutPerformed()
    {
        isZoomingOut = true;
    }

    private void ZoomInCancel()
    {
        isZoomingIn = false;
        // Stops the sound as soon as the input is released; FixedUpdate restarts it only while the
        // FOV is actually moving.
        if (zoomInAudioSource.isPlaying)
        {
            zoomInAudioSource.Stop();
        }
    }

    private void ZoomOutCancel()
    {
        isZoomingOut = false;
        if (zoomOutAudioSource.isPlaying)
        {
            zoomOutAudioSource.Stop();
        }
    }

    private void TakePictureActionListen()
    {
        if (grabComponent.IsHeld()) // Keeps you from taking pictures when the camera isn't held. This does make you go back to regular camera mode if you're already taking a photo, but just keep holding the camera and you should eventually get back in
        {
            // TakePicture only swaps the target and starts a coroutine, so the lab report line is
            // written before the pixels are read at the end of the frame.
            takePictureAudioSource.Play();
            TakePicture();
            LabReport.Instance.AddWithTimeStamp("Took photo with a camera. Photo saved to user Nexus files.");
        }
    }

    private void StartCameraEvidenceMode(Hand hand, Grabbable grabbable)
    {
        // With one hand on the camera it enters evidence mode; a second hand only re-applies the
        // camera layer.
        if (grabbable.HeldCount() == 1)
        {
            if (runsNullCheck && HasNullValues()) return;

            // Ensure passiveActions are rebound on game start up or if they are lost for some reason.
            if (hasBoundInputs == false)
            {
                BindInputs();
            }

            // Stops a regular-mode fade that is still running, so it cannot widen the mask or drop
            // the highlight after evidence mode begins.
            StopAllCoroutines();

            cameraFlashImage.gameObject.layer = LayerMask.NameToLayer(cameraLayerName);
            renderTextureObject.layer = LayerMask.NameToLayer(cameraLayerName);
            renderTextureExpandedObject.layer = LayerMask.NameToLayer(cameraLayerName);
            cameraMeshRenderer.gameObject.layer = LayerMask.NameToLayer(cameraLayerName);

            if (isCheckingForZoomInput == false)
            {
                StartCoroutine(SetHeadCameraToEvidenceMode(hand, grabbable));
            }

            renderTextureExpandedObject.SetActive(true);
            // Also set here, so the black background applies even when the fade is skipped on a
            // repeated grab.
            headCamera.clearFlags = CameraClearFlags.SolidColor;
            headCamera.backgroundColor = Color.black;

            photosManager.IsHoldingCamera = true;

            if (inventory)
            {
                inventory.canOpenInventory = false;
            }
        }
        else if (grabbable.HeldCount() == 2)
        {
            // Keeps hand from rendering on top of everything
            cameraFlashImage.gameObject.layer = LayerMask.NameToLayer(cameraLayerName);
            renderTextureObject.layer = LayerMask.NameToLayer(cameraLayerName);
            renderTextureExpandedObject.layer = LayerMask.NameToLayer(cameraLayerName);
            cameraMeshRenderer.gameObject.layer = LayerMask.NameToLayer(cameraLayerName);
        }
    }

    /// <summary>
    /// The panel alpha goes 0, 0.06, 0.12 and so on, one step per frame, for 17 frames ending near
    /// 0.96; only then is the mask narrowed and the panel hidden. Zoom input is on before the fade
    /// starts.
    /// </summary>
    private IEnumerator SetHeadCameraToEvidenceMode(Hand hand, Grabbable grabbable)
    {
        cameraMeshRenderer.materials = materialWithHighlightArray;
        cameraFadePanelMeshRenderer.gameObject.SetActive(true);

        isCheckingForZoomInput = true;

        evidenceCamera.enabled = true;

        headCamera.clearFlags = CameraClearFlags.SolidColor;
        headCamera.backgroundColor = Color.black;

        Color cameraMaterialColor = cameraFadePanelMaterial.color;
        for (float alpha = 0; alpha <= 1; alpha += 0.06f)
        {
            cameraMaterialColor.a = alpha;
            cameraFadePanelMaterial.color = cameraMaterialColor;

            yield return null;
        }

        headCamera.cullingMask = LayerMask.GetMask(cameraLayerName) | LayerMask.GetMask(handLayerName) | LayerMask.GetMask(UILayerName); //ensure camera is the only renderered layer
        cameraFadePanelMeshRenderer.gameObject.SetActive(false);

        focusModeUI.gameObject.SetActive(true);
    }

    /// <summary>
    /// Acts only when no hand holds the camera. If a reference is missing, it still restores the
    /// mask and the skybox and hides the panel, so the player is not left in the narrowed view.
    /// </summary>
    private void StartCameraRegularMode(Hand hand, Grabbable grabbable)
    {
        if (grabbable.HeldCount() == 0)
        {
            if (runsNullCheck && HasNullValues())
            {
                headCamera.cullingMask = cachedStartHeadCameraCullingMask;
                cameraFadePanelMeshRenderer.gameObject.SetActive(false);
                headCamera.clearFlags = CameraClearFlags.Skybox;

                return;
            }

            zoomInAudioSource.Stop();
            zoomOutAudioSource.Stop();

            isCheckingForZoomInput = false;
            evidenceCamera.enabled = false;
            // Stops the evidence fade if it is still running; otherwise it could narrow the mask
            // again after this method restored it.
            StopAllCoroutines();

            // Resets the viewfinder target in case StopAllCoroutines cut a photo short before its
            // own reset.
            evidenceCamera.targetTexture = forensicsCameraRenderTexture;

            cameraFlashImage.gameObject.layer = LayerMask.NameToLayer("Default");
            renderTextureObject.layer = LayerMask.NameToLayer("Default");
            renderTextureExpandedObject.layer = LayerMask.NameToLayer("Default");
            cameraMeshRenderer.gameObject.layer = LayerMask.NameToLayer("Default");

            photosManager.IsHoldingCamera = false;

            if (inventory)
            {
                inventory.canOpenInventory = true;
            }

            renderTextureExpandedObject.SetActive(false);
            StartCoroutine(SetHeadCameraToRegularMode(hand, grabbable));
        }
    }

    /// <summary>
    /// Restores the mask and the skybox first, so the scene shows behind the panel. Alpha then
    /// falls from 1 by 0.06 per frame for 17 frames, and finally the panel hides and the highlight
    /// goes.
    /// </summary>
    private IEnumerator SetHeadCameraToRegularMode(Hand hand, Grabbable grabbable)
    {
        focusModeUI.gameObject.SetActive(false);

        cameraFadePanelMeshRenderer.gameObject.SetActive(true);
        headCamera.cullingMask = cachedStartHeadCameraCullingMask;
        headCamera.clearFlags = CameraClearFlags.Skybox;

        Color cameraMaterialColor = cameraFadePanelMaterial.color;
        for (float alpha = 1; alpha >= 0; alpha -= 0.06f)
        {
            cameraMaterialColor.a = alpha;
            cameraFadePanelMaterial.color = cameraMaterialColor;

            yield return null;
        }

        cameraFadePanelMeshRenderer.gameObject.SetActive(false);
        cameraMeshRenderer.materials = materialWithoutHighlightArray;
    }

    /// <summary>
    /// Zoom speed is per physics step: each step moves the FOV by the trigger value in degrees, so
    /// 0.5 at a 50 Hz step gives 25 degrees per second.
    /// </summary>
    private void FixedUpdate()
    {

        if (isCheckingForZoomInput)
        {

            //* Check for movement hand trigger, update our trigger value
            if (LocalPlayerManager.GetInstance.MovementHand.ControllerLink.Devices().Count > 0)
            {
                // The first device on the movement hand feeds leftTriggerValue, which drives zoom
                // out.
                LocalPlayerManager.GetInstance.MovementHand.ControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommonAxis(CommonAxis.trigger), out float leftTrigger);

                leftTriggerValue = leftTrigger;
            }

            //* Check for rotating hand trigger, update our trigger value
            if (LocalPlayerManager.GetInstance.RotatingHand.ControllerLink.Devices().Count > 0)
            {
                // The rotating hand's first device feeds rightTriggerValue, which drives zoom in.
                LocalPlayerManager.GetInstance.RotatingHand.ControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommonAxis(CommonAxis.trigger), out float rightTrigger);

                rightTriggerValue = rightTrigger;
            }


            //* If you're trying to zoom in, not at max zoom, and your trigger is being adjusted
            if (isZoomingIn && rightTriggerValue > 0.1 && cachedFOV > minZoomFOV)
            {
                // The limit is tested before the step, so the last step can pass it: with min 20,
                // FOV 20.3 and trigger 1, the FOV ends at 19.3 and then stops.
                evidenceCamera.fieldOfView -= (rightTriggerValue); //* minus FOV to zoom in
                cachedFOV = evidenceCamera.fieldOfView;
                if (!zoomInAudioSource.isPlaying)
                {
                    zoomInAudioSource.Play();
                }
            }

            //* If you're trying to zoom out, not at min zoom, and your trigger is being adjusted
            if (isZoomingOut && leftTriggerValue > 0.1 && cachedFOV < maxZoomFOV)
            {
                if (!zoomOutAudioSource.isPlaying)
                {
                    zoomOutAudioSource.Play();
                }
                // Likewise, the FOV can end up to one trigger value above maxZoomFOV.
                evidenceCamera.fieldOfView += (leftTriggerValue); //* plus FoV to zoom out
                cachedFOV = evidenceCamera.fieldOfView;
            }
        }
    }

    private void TakePicture()
    {
        // The evidence camera renders this frame into the larger texture, and CameraFlashAnimation
        // reads it at the end of the frame.
        evidenceCamera.targetTexture = upsizedRenderTexture;
        StartCoroutine(CameraFlashAnimation());
    }

    private void Init()
    {
        // Saves the current mask as the one to restore, then shows the narrowed view for one
        // second before DeInitCullingMask restores it.
        cachedStartHeadCameraCullingMask = headCamera.cullingMask;
        StartCoroutine(InitCullingMask());

    }


    private IEnumerator InitCullingMask()
    {

        headCamera.clearFlags = CameraClearFlags.SolidColor;
        headCamera.backgroundColor = Color.black;
        headCamera.cullingMask = LayerMask.GetMask(cameraLayerName) | LayerMask.GetMask(handLayerName) | LayerMask.GetMask(UILayerName); //ensure camera is the only renderered layer

        yield return new WaitForSeconds(1f);

        StartCoroutine(DeInitCullingMask());

    }

    private IEnumerator DeInitCullingMask()
    {
        headCamera.cullingMask = cachedStartHeadCameraCullingMask;
        headCamera.clearFlags = CameraClearFlags.Skybox;

        yield return null;
    }

    IEnumerator CameraFlashAnimation()
    {
        // Waits until the evidence camera has finished rendering into upsizedRenderTexture.
        yield return new WaitForEndOfFrame();

        Texture2D _textureToSave;
        // Full render-texture size, one mip level, and false for linear, so the texture holds sRGB
        // data.
        _textureToSave = new Texture2D(upsizedRenderTexture.width, upsizedRenderTexture.height, photoTextureFormat, 1, false);
        // Set our new texture as the texture we're trying to save
        RenderTexture previousRenderTexture = RenderTexture.active;
        // ReadPixels copies from the active RenderTexture, so the photo texture is made active and
        // the previous one is kept to restore.
        RenderTexture.active = upsizedRenderTexture;
        _textureToSave.ReadPixels(new Rect(0, 0, upsizedRenderTexture.width, upsizedRenderTexture.height), 0, 0);
        _textureToSave.Apply();

        // Color.gamma converts each pixel from linear to gamma space; SetPixels changes only the
        // CPU copy, so Apply uploads it again.
        Color[] pixels = _textureToSave.GetPixels();
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = pixels[i].gamma;
        }
        _textureToSave.SetPixels(pixels);
        _textureToSave.Apply();
        
        string photoDateTime = System.DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss");
        
        photosManager.AddPhotoToCollection(_textureToSave, photoDateTime);

        // The third photo is named "Forensics Photo 3 - " plus the timestamp; the collection entry
        // receives only the timestamp.
        photoCount++;
        
        string photoName = "Forensics Photo " + photoCount + " - " + photoDateTime;

        photosManager.StartSendPhotoToNexusCoroutine(photoName, _textureToSave);

        // Reset active render texture to the old render texure, so it can render as normal again
        RenderTexture.active = previousRenderTexture;

        // Enabled only after the readback, so the flash never appears in the photo.
        cameraFlashImage.enabled = true;

        yield return preFlashWaitForSeconds;

        //* Fade white in
        for (float alpha = 0; alpha < flashMaxOpacity; alpha += 0.00008f)
        {
            cameraFlashColor.a = alpha;
            cameraFlashImage.color = cameraFlashColor;
        }

        yield return postFlashWaitForSeconds;

        //* Fade white out
        for (float alpha = flashMaxOpacity; alpha > 0; alpha -= 0.00008f)
        {
            cameraFlashColor.a = alpha;
            cameraFlashImage.color = cameraFlashColor;
        }

        cameraFlashImage.enabled = false;

        // Ends the photo; if the coroutine stops before this line, the upsized target stays until
        // a release or ForceReturnToRegularMode.
        evidenceCamera.targetTexture = forensicsCameraRenderTexture;

    }

    /// <summary>
    /// Each action is null-checked because it may already be gone. The zoom flags are cleared on
    /// both paths, so FixedUpdate stops zooming.
    /// </summary>
    public void UnbindExternalInputsForDespawn()
    {
        if (hasBoundInputs == false)
        {
            isZoomingIn = false;
            isZoomingOut = false;
            return;
        }

        if (ZoomInAction != null)
        {
            ZoomInAction.onInputPerformed.RemoveListener(ZoomInPerformed);
            ZoomInAction.onInputCanceled.RemoveListener(ZoomInCancel);
        }

        if (ZoomOutAction != null)
        {
            ZoomOutAction.onInputPerformed.RemoveListener(ZoomOutPerformed);
            ZoomOutAction.onInputCanceled.RemoveListener(ZoomOutCancel);
        }

        if (TakePictureAction != null)
        {
            TakePictureAction.onInputPerformed.RemoveListener(TakePictureActionListen);
        }

        isZoomingIn = false;
        isZoomingOut = false;
        hasBoundInputs = false;
    }

    public void ForceReturnToRegularMode()
    {
        // Reaches the regular-mode end state at once, with no fade and no hand count check. Every
        // reference is null-checked, and stopping coroutines first keeps a fade or flash from
        // overwriting it.
        StopAllCoroutines();
        //don't need to return hand to standard layer, since the cached layer masks will be activated anyway

        //handle state variables
        isCheckingForZoomInput = false;
        isZoomingIn = false;
        isZoomingOut = false;
        
        //handle audio
        if (zoomInAudioSource != null)
        {
            zoomInAudioSource.Stop();
        }

        if (zoomOutAudioSource != null)
        {
            zoomOutAudioSource.Stop();
        }
        
        //restore evidence camera
        if (evidenceCamera != null)
        {
            evidenceCamera.enabled = false;

            //revert the render texture to be displayed on the camera "viewfinder"
            if (forensicsCameraRenderTexture != null)
            {
                evidenceCamera.targetTexture = forensicsCameraRenderTexture;
            }
        }

        //restore head camera
        if (headCamera != null)
        {
            headCamera.cullingMask = cachedStartHeadCameraCullingMask;
            headCamera.clearFlags = CameraClearFlags.Skybox;
        }

        //restore UI
        if (focusModeUI != null)
        {
            focusModeUI.SetActive(false);
        }
        
        if (cameraFadePanelMeshRenderer != null)
        {
            cameraFadePanelMeshRenderer.gameObject.SetActive(false);
        }
        
        if (cameraFadePanelMaterial != null)
        {
            // Leaves the panel fully transparent, where the regular-mode fade ends.
            Color fadeColor = cameraFadePanelMaterial.color;
            fadeColor.a = 0f;
            cameraFadePanelMaterial.color = fadeColor;
        }
        
        //render texture
        if (renderTextureExpandedObject != null)
        {
            renderTextureExpandedObject.SetActive(false);
        }

        //  camera flash
        if (cameraFlashImage != null)
        {
            // Clears alpha in case the flash was stopped halfway through.
            Color flashColor = cameraFlashImage.color;
            flashColor.a = 0f;
            cameraFlashImage.color = flashColor;
            cameraFlashImage.enabled = false;
            cameraFlashImage.gameObject.layer = LayerMask.NameToLayer("Default");
        }
        
        //restore layers
        if (renderTextureObject != null)
        {
            renderTextureObject.layer = LayerMask.NameToLayer("Default");
        }
        
        if (renderTextureExpandedObject != null)
        {
            renderTextureExpandedObject.layer = LayerMask.NameToLayer("Default");
        }
        
        if (cameraMeshRenderer != null)
        {
            cameraMeshRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
            
            if (materialWithoutHighlightArray != null && materialWithoutHighlightArray.Length > 0)
            {
                cameraMeshRenderer.materials = materialWithoutHighlightArray;
            }
        }
        
        if (photosManager != null)
        {
            photosManager.IsHoldingCamera = false;
        }

        if (inventory != null)
        {
            inventory.canOpenInventory = true;
        }
    }

    private bool IsCoroutineRunning(IEnumerator coroutine)
    {
        return coroutine != null;
    }

    /// <summary>
    /// False until Start; the grab and release handlers call HasNullValues only when it is true.
    /// </summary>
    private bool runsNullCheck;

    /// <summary>
    /// Returns true if any reference needed by the mode switches is null. It logs each one's state,
    /// passing this component as the log context.
    /// </summary>
    private bool HasNullValues()
    {
        if (ZoomInAction == null ||
            ZoomOutAction == null ||
            TakePictureAction == null ||
            cameraFlashImage == null ||
            renderTextureObject == null ||
            renderTextureExpandedObject == null ||
            cameraMeshRenderer == null ||
            headCamera == null ||
            inventory == null ||
            photosManager == null ||
            cameraFadePanelMeshRenderer == null ||
            focusModeUI == null)
        {
            Debug.LogError("Returned camera coroutine early because one or more values were null.\n"
                           + "ZoomInAction: " + (ZoomInAction == null ? "NULL" : "NOT NULL") + "\n"
                           + "ZoomOutAction: " + (ZoomOutAction == null ? "NULL" : "NOT NULL") + "\n"
                           + "TakePictureAction: " + (TakePictureAction == null ? "NULL" : "NOT NULL") + "\n"
                           + "cameraFlashImage: " + (cameraFlashImage == null ? "NULL" : "NOT NULL") + "\n"
                           + "renderTextureObject: " + (renderTextureObject == null ? "NULL" : "NOT NULL") + "\n"
                           + "renderTextureExpandedObject: " + (renderTextureExpandedObject == null ? "NULL" : "NOT NULL") + "\n"
                           + "cameraMeshRenderer: " + (cameraMeshRenderer == null ? "NULL" : "NOT NULL") + "\n"
                           + "headCamera: " + (headCamera == null ? "NULL" : "NOT NULL") + "\n"
                           + "inventory: " + (inventory == null ? "NULL" : "NOT NULL") + "\n"
                           + "photosManager: " + (photosManager == null ? "NULL" : "NOT NULL") + "\n"
                           + "cameraFadePanelMeshRenderer: " + (cameraFadePanelMeshRenderer == null ? "NULL" : "NOT NULL") + "\n"
                           + "focusModeUI: " + (focusModeUI == null ? "NULL" : "NOT NULL"),
                           this);
            return true;
        }

        return false;
    }
}
