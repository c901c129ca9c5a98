/*
 * Keeps the syringe's blood volume in step with its plunger. ChangeBloodInChasis compares the
 * plunger position on bloodLine with the container's fill fraction and moves a share of the gap on
 * each call. While filling, it adds blood and limits the plunger constraint to the current fill.
 * While pouring, it removes blood and, if a target container is set, adds the same amount there.
 * SetIsPouring picks the mode and swaps which sound object is active.
 */
using System.Collections;
using System.Collections.Generic;
using BrabeMex.Fluids;
using UnityEngine;
using UnityEngine.Events;

public class Syringe : MonoBehaviour
{
    [SerializeField]
    private float fillRate = 0.01f;
    [SerializeField]
    private float value;
    [SerializeField]
    private Rigidbody pump;

    [SerializeField]
    private FluidContainer fluid;

    [SerializeField] 
    private PositionOnLine bloodLine;

    private bool allowPullBlood;

    [SerializeField]
    private LocalPositionConstraint posConstraint;
    
    public UnityEvent<float> onAdd;
    public UnityEvent<float> onRemove;
    
    public UnityEvent onFilled;
    public float filledTolerance = 0.5f;
    private float _minPos;

    public bool isPouring;
    
    [SerializeField]
    private AudioSource takingSound;
    [SerializeField]
    private AudioSource pouringSound;
    public FluidContainer containerToPourInto;

    public void SetValue(float newVal)
    {
        value = newVal;
    }

    public void SetIsPouring(bool val)
    {
        isPouring = val;
        if (isPouring)
        {
            pouringSound.gameObject.SetActive(true);
            takingSound.gameObject.SetActive(false);
            pouringSound.volume = 0;
        }
        else
        {
            takingSound.gameObject.SetActive(true);
            pouringSound.gameObject.SetActive(false);
            takingSound.volume = 0;
        }
    }

    public void SetContainerToPourInto(FluidContainer newContainer)
    {
        containerToPourInto = newContainer;
    }

    public void SetNoContainerToPourInto()
    {
        containerToPourInto = null;
    }
    
    private void Awake()
    {
        _minPos = posConstraint.minPosition.x;
    }

    public void AllowPullBlood(bool val)
    {
    }
    
    
    public void ChangeBloodInChasis(float mL)
    {
        // Example: 4 of 10 blood gives xdif 0.4. A plunger value of 0.6 then gives dif 0.2, so
        // filling adds 0.2 × 0.01 = 0.002 blood on this call.
        float xdif = fluid.Fluids["blood"] / fluid.GetMaxML;
        float dif = bloodLine.GetValue - xdif;
        
        bool change;
        if (isPouring) // If we are pouring
        {
            change = dif < 0;
            posConstraint.SetMax(new Vector3(0,0,0));
            if (change)
            {
                if(containerToPourInto != null)
                    containerToPourInto.AddFluid("blood", -dif * fillRate);
                onRemove?.Invoke(dif * fillRate);
            }
        }
        else // if we are filling
        {
            change = dif > 0;
            posConstraint.SetMax(new Vector3(_minPos * xdif,0,0));
            onAdd?.Invoke(dif * fillRate);
        }

        if(change)
            fluid.AddFluid("blood", dif * fillRate);
        // With the default tolerance of 0.5, this fires on every call once the syringe is more
        // than half full, e.g. 0.6 + 0.5 > 1.
        if (fluid.Fluids["blood"] / fluid.GetMaxML + filledTolerance > 1f)
            onFilled?.Invoke();
    }

    public void PourBloodToVial(float mL)
    {
        
        
    }

    public void Drain()
    {
        StartCoroutine(DrainRoutine());
    }

    /// <summary>
    /// Removes 0.1 blood every 0.125 seconds, which is 0.8 per second. Draining 2 units takes 20
    /// steps, or 2.5 seconds.
    /// </summary>
    IEnumerator DrainRoutine()
    {
        while (fluid.Fluids["blood"] > 0)
        {
            fluid.AddFluid("blood", -0.1f);
            yield return new WaitForSeconds(0.125f);
        }
    }
}
