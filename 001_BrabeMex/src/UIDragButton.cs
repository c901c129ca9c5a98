using Autohand;
using Autohand.Demo;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

/// <summary>
/// Moves a canvas with the pointing hand while held and turns it with the right stick; snap turning
/// is off during the drag so the stick only rotates the canvas.
/// </summary>
public class UIDragButton : UIModifyButton, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private GameObject rightHandBase;
    [SerializeField] private GameObject leftHandBase;

    [SerializeField] private XRHandControllerLink rightHandControllerLink;
    float currentRightStickValue;
    
    [SerializeField] private AutoHandPlayer autoHandPlayer;
    private float initialSnapTurnAngle;
    
    [SerializeField] private float rotateSpeed;

    private bool isDraggingCanvas;
    
    private GameObject currentHandBase;
    private GameObject dragTrackObject;
    
    float scaleModifier = 82f;
    [SerializeField] private bool usesScaleToo; //A little kludge way to use 1 object as the move position and scale object. This turns off the scale modifier when desired.

    [ShowIf("usesScaleToo")]
    [SerializeField] private float yOffset;
    
    [ShowIf("usesScaleToo")] 
    [SerializeField] private Transform scaleBackgroundTransform;
    
    private void Start()
    {
        initialSnapTurnAngle = autoHandPlayer.snapTurnAngle;

    }

    private void Update()
    {
        if (isDraggingCanvas)
        {
            // Follows a point fixed to the hand; yOffset is scaled by canvas size so the grab
            // point stays in place at any scale.
            parentCanvasTransform.position = new Vector3(dragTrackObject.transform.position.x, dragTrackObject.transform.position.y - (yOffset * (parentCanvasTransform.localScale.y * scaleModifier)), dragTrackObject.transform.position.z);
            if (usesScaleToo)
            {
                scaleBackgroundTransform.position = parentCanvasTransform.position;
            }
            CheckRotateCanvas();
        }
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        // sets the flag bool for update()
        isDraggingCanvas = true;

        // Restored on pointer up to the angle saved in Start.
        autoHandPlayer.snapTurnAngle = 0;

        // Assigns the ray interactor for that hand to be used to determine which hand is interacting with the button
        buttonRaycastWorldPos = eventData.pointerCurrentRaycast.worldPosition;
        currentRayInteractor = GetInteractingHand();
        
        // Assigns current hand base to be used as the transformation center
        if (currentRayInteractor == rightHandRayInteractor)
        {
            currentHandBase = rightHandBase;
        }
        else
        {
            currentHandBase = leftHandBase;
        }

        Vector3[] worldSpacePoints = new Vector3[20];
        if (currentRayInteractor.GetLinePoints(ref worldSpacePoints, out var numOfPoints))
        {
            //First point is the point the line is attached to the hand when the button is pressed
            Vector3 initialHandTransform = (worldSpacePoints[0] + worldSpacePoints[numOfPoints - 1])/2;
            dragTrackObject = new GameObject("DragTrackObject");

            // Instantiate copies the new object, so the original stays in the scene while only the
            // copy is destroyed on release.
            dragTrackObject = Instantiate(dragTrackObject, initialHandTransform, Quaternion.identity, currentHandBase.transform);


        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Destroy(dragTrackObject);
        autoHandPlayer.snapTurnAngle = initialSnapTurnAngle;

        isDraggingCanvas = false;
    }

    private void CheckRotateCanvas()
    {

        rightHandControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommon2DAxis(Common2DAxis.primaryAxis), out Vector2 isJoystickMoved);
        // Rotates only when the stick value changes between frames.
        if(isJoystickMoved.x != currentRightStickValue)
        {
            parentCanvasTransform.Rotate(0, (-isJoystickMoved.x) * rotateSpeed, 0);
            if (usesScaleToo)
            {
                scaleBackgroundTransform.rotation = parentCanvasTransform.rotation;
            }
        }

        currentRightStickValue = isJoystickMoved.x;

    }
}
