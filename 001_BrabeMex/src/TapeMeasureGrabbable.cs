/*
 * Drives a tape measure. Each frame it stretches a line from the renderer to the hook, measures
 * the distance from hook to base and shows it in the chosen unit. Grabbing the tape subscribes the
 * grabbing hand's input action, so holding that input sets pulling, which freezes the hook's
 * rigidbody; releasing the tape unsubscribes it. UI buttons call ChangeMeasureUnit and
 * UpdateButtons to switch units.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Autohand;

public class TapeMeasureGrabbable : MonoBehaviour
{
    public UnityAction onSnap;

    [SerializeField] 
    private LineRenderer lineRenderer;
    
    public enum MeasureUnit
    {
        m, cm, inch, ft, ftInch
    }
    
    [SerializeField] 
    private InputAction leftActionRef;
    
    [SerializeField] 
    private InputAction rightActionRef;
    
    public Transform baseTransform;
    public Rigidbody hookBody;
    public MeasureUnit units;
    public List<Button> buttons;

    public BoxCollider boxCollider;
    [HideInInspector] public float length;
    [HideInInspector] public Rigidbody rigidBody;
    
    private bool pulling;
    public TMPro.TextMeshPro lengthDisplay;

    private void Update()
    {
        // Constraints are rewritten from pulling every frame, so the hook stays locked only while
        // the input is held.
        if (pulling)
            hookBody.constraints = RigidbodyConstraints.FreezeAll;
        else
            hookBody.constraints = RigidbodyConstraints.None;
             

        // InverseTransformPoint converts the hook's world position into the renderer's local
        // space, which is what a LineRenderer that is not using world space expects.
        lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(hookBody.transform.position));

        // Distance is in world units, which UpdateText treats as metres.
        length = Vector3.Distance(hookBody.transform.position, baseTransform.transform.position);
        
        UpdateText();
    }

    private void OnEnable()
    {
        leftActionRef.Enable();
        rightActionRef.Enable();
        
        grabbable.OnGrabEvent += OnGrab;
        grabbable.OnReleaseEvent += OnRelease;
    }

    private void OnDisable()
    {
        grabbable.OnGrabEvent -= OnGrab;
        grabbable.OnReleaseEvent -= OnRelease;
    }

    private void OnGrab(Hand _hand, Grabbable _grabbable)
    {
        // Only the grabbing hand's action is hooked, so the other hand's input does not pull.
        if (_hand.left)
        {
            leftActionRef.started += OnPullStarted;
            leftActionRef.canceled += OnPullCanceled;
        }
        else
        {
            rightActionRef.started += OnPullStarted;
            rightActionRef.canceled += OnPullCanceled;
        }
    }
    
    private void OnRelease(Hand _hand, Grabbable _grabbable)
    {
        if (_hand.left)
        {
            leftActionRef.started -= OnPullStarted;
            leftActionRef.canceled -= OnPullCanceled;
        }
        else
        {
            rightActionRef.started -= OnPullStarted;
            rightActionRef.canceled -= OnPullCanceled;
        }
    }

    private void OnPullStarted(InputAction.CallbackContext ctx)
    {
        pulling = true;
    }

    private void OnPullCanceled(InputAction.CallbackContext ctx)
    {
        pulling = false;
    }

    public Grabbable grabbable;
    private void Start()
    {
        rigidBody = GetComponent<Rigidbody>();
    }

    public void ChangeMeasureUnit(string newUnits)
    {
        Debug.Log(newUnits);
        // The string must match an enum name exactly; any other value leaves units unchanged.
        switch (newUnits)
        {
            case "m":
                units = MeasureUnit.m;
                break;
            case "cm":
                units = MeasureUnit.cm;
                break;
            case "inch":
                units = MeasureUnit.inch;
                break;
            case "ft":
                units = MeasureUnit.ft;
                break;
            case "ftInch":
                units = MeasureUnit.ftInch;
                break;
        }
    }

    public void UpdateButtons(Button sender)
    {
        Debug.Log(sender.name);
        
        for (int i = 0; i < buttons.Count; i++)
        {
            // Disables the button just pressed and enables the rest, which marks the current unit.
            buttons[i].interactable = buttons[i] != sender;
        }
    }

    private void UpdateText()
    {
        if (units == MeasureUnit.m)
        {
            lengthDisplay.text = length.ToString("0.00") + " m";
        }
        else if (units == MeasureUnit.cm)
        {
            float cm = length * 100f;
            lengthDisplay.text = cm.ToString("0.00") + " cm";
        }
        else if (units == MeasureUnit.inch)
        {
            // A metre is 39.37008 inches and 3.28084 feet.
            float inches = length * 39.37008f; 
            lengthDisplay.text = inches.ToString("0.00") + " in";
        }
        else if (units == MeasureUnit.ft)
        {
            float ft = length * 3.28084f;
            lengthDisplay.text = ft.ToString("0.00") + " ft";
        }
        else if (units == MeasureUnit.ftInch)
        {
            // Whole feet come first, then the remainder in inches: 1 m gives floor(3.28084) = 3 ft
            // and 39.37 − 36 = 3.37 in, shown as "3ft 3.37in".
            double feet = Math.Floor(length * 3.28084f);
            float inches = length * 39.37008f - (float)feet * 12f;

            lengthDisplay.text = feet.ToString() + "ft " + inches.ToString("0.00") + "in";
        }
    }
}
