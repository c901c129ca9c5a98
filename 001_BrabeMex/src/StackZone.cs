/*
 * Stacks grabbable objects released inside this trigger onto stackBase, up to maxObjectsOnStack,
 * and takes the top one off when a registered object is grabbed. Entering the trigger filters the
 * object and, if it is accepted, hooks its grab and release events to TryUnstack and TryStack;
 * leaving removes those hooks. Each push or pop moves the zone to the next free slot, hides the
 * zone when the stack is full, and keeps only the top item's Grabbable enabled. The stack exists
 * only once Start has run.
 */
using System;
using System.Collections.Generic;
using AbxrLib.Runtime.Core;
using AbxrLib.Runtime.Interfaces;
using Autohand;
using RTLTMPro;
using UnityEngine;
using UnityEngine.Events;

public class StackZone : MonoBehaviour
{
    [SerializeField] 
    private int maxObjectsOnStack = 1;
    
    [SerializeField] 
    private float distanceBetweenObjects = 0.1f;
    
    [SerializeField] 
    private List<string> namesToCheck = new List<string>();
    
    [SerializeField] 
    private List<string> tagsToCheck = new List<string>();
    
    [SerializeField] 
    private List<Grabbable> onlyAllow = new List<Grabbable>();
    
    [SerializeField] 
    private List<Grabbable> dontAllow = new List<Grabbable>();
    
    [SerializeField] 
    private bool parentOnStack = true;
    
    [SerializeField] 
    private bool makeKinematicOnStack = true;

    public UnityEvent<GameObject> onStack;
    public UnityEvent<GameObject> onUnstack;
    
    [SerializeField]
    private List<Grabbable> triggerList = new List<Grabbable>();
    
    /// <summary>
    /// Keeps the exact delegate instances that were added as listeners, because RemoveListener in
    /// OnTriggerExit needs the same instance; the key also shows that an object is already
    /// registered.
    /// </summary>
    private Dictionary<Grabbable, UnityAction<Hand, Grabbable>> grabDelegates = new Dictionary<Grabbable, UnityAction<Hand, Grabbable>>();
    private Dictionary<Grabbable, UnityAction<Hand, Grabbable>> releaseDelegates = new Dictionary<Grabbable, UnityAction<Hand, Grabbable>>();
    
    [SerializeField]
    private Transform stackBase;
    [SerializeField]
    private Transform zone;
    [SerializeField]
    private Stack<Grabbable> stack;
    private void Start()
    {
        // The argument is only the initial capacity; TryStack enforces the size limit.
        stack = new Stack<Grabbable>(maxObjectsOnStack);
    }

    private void OnTriggerEnter(Collider other)
    {
        Grabbable otherGrabbable;

        if (!other.TryGetComponent(out otherGrabbable))
            return;

        // Despite its name, fail turns true only when the object passes a check, so with no names,
        // tags or onlyAllow entries nothing is accepted.
        bool fail = false;

        // tagsToCheck is used only when namesToCheck is empty.
        if(namesToCheck.Count > 0)
        {
            if (namesToCheck.Contains(other.gameObject.name))
                fail = true;
        }
        else if(tagsToCheck.Count > 0)
        {
            if (tagsToCheck.Contains(other.gameObject.tag))
                fail = true;
        }

        // An object listed in onlyAllow is accepted even if the name or tag check did not match;
        // dontAllow applies only when onlyAllow is empty, and it can only reject.
        if(onlyAllow.Count > 0)
        {
            if (!onlyAllow.Contains(otherGrabbable))
            {
                return;
            }
            else
            {
                fail = true;
            }

        }
        else if(dontAllow.Count > 0)
        {
            if (dontAllow.Contains(otherGrabbable))
            {
                return;
            }
        }

        if (!fail)
            return;
        
        if (grabDelegates.ContainsKey(otherGrabbable))
            return;
        
        triggerList.Add(otherGrabbable);
        // A grab on any registered object pops the current top item, whichever object that is; a
        // release tries to push the released object.
        grabDelegates.Add(otherGrabbable, (hand, grabbable) => TryUnstack());
        releaseDelegates.Add(otherGrabbable, (hand, grabbable) => TryStack(otherGrabbable));
        
        otherGrabbable.onGrab.AddListener(grabDelegates[otherGrabbable]);
        otherGrabbable.onRelease.AddListener(releaseDelegates[otherGrabbable]);
        
    }

    private void OnTriggerExit(Collider other)
    {
        Grabbable otherGrabbable;
        if (!other.TryGetComponent(out otherGrabbable))
            return;
        
        triggerList.Remove(otherGrabbable);
        
        if (grabDelegates.ContainsKey(otherGrabbable))
        {
            otherGrabbable.onGrab.RemoveListener(grabDelegates[otherGrabbable]);
            grabDelegates.Remove(otherGrabbable);
        }

        if (releaseDelegates.ContainsKey(otherGrabbable))
        {
            otherGrabbable.onRelease.RemoveListener(releaseDelegates[otherGrabbable]);
            releaseDelegates.Remove(otherGrabbable);
        }
    }


    public void TryStack(Grabbable other)
    {
        if (stack.Count == maxObjectsOnStack)
            return;
        
        if(other.IsHeld())
            return;
        
        // The previous top is captured before the push so that its Grabbable can be disabled
        // afterwards.
        Grabbable topOfStack = null;
        
        if(stack.Count > 0)
            topOfStack = stack.Peek();
        
        // Only objects still inside the trigger can be stacked.
        if (!triggerList.Contains(other))
            return;
        
        onStack?.Invoke(other.gameObject);
        
        stack.Push(other);
        
        StackChange();
        
        if(topOfStack != null)
            topOfStack.enabled = false;

        
        if (parentOnStack)
        {
            other.transform.SetParent(stackBase);
        }

        // Items sit distanceBetweenObjects apart above stackBase: with a spacing of 0.1, the third
        // item (Count 3) goes 0.2 up.
        other.transform.position = stackBase.transform.position + new Vector3(0, distanceBetweenObjects * (stack.Count -1), 0);
        other.transform.rotation = stackBase.transform.rotation;

        // Hiding the zone when the stack is full stops further enter events until an unstack shows
        // it again.
        if (stack.Count == maxObjectsOnStack)
        {
            zone.gameObject.SetActive(false);
        }
        
        if(!makeKinematicOnStack)
            return;
        
        Rigidbody rb;
        
        if(other.TryGetComponent<Rigidbody>(out rb))
            rb.isKinematic = true;
    }

    public void TryUnstack()
    {
        if(stack.Count == 0)
            return;
        
        var popped = stack.Peek();
        stack.Pop();
        
        StackChange();
        
        onUnstack?.Invoke(popped.gameObject);
        
        Rigidbody rb;
        
        if(popped.TryGetComponent<Rigidbody>(out rb))
            rb.isKinematic = false;

        if (parentOnStack)
        {
            popped.transform.SetParent(null);
        }

        // A Count of max minus one means the stack was full before this pop, so the zone is shown
        // again.
        if (stack.Count == maxObjectsOnStack - 1)
        {
            zone.gameObject.SetActive(true);
        }

        if (stack.Count == 0)
            return;
        
        stack.Peek().enabled = true;
    }

    public void ForceUnstackAll()
    {
        if (stack == null)
            return;
        
        if(stack.Count == 0)
            return;

        // Stack enumerates from top to bottom, so onUnstack fires in the same order that single
        // pops would produce.
        foreach (var other in stack)
        {
            Rigidbody rb;
        
            if(other.TryGetComponent<Rigidbody>(out rb))
                rb.isKinematic = false;
            
            other.enabled = true;
            
            if (parentOnStack)
                other.transform.SetParent(null);
            
            onUnstack?.Invoke(other.gameObject);
        }
        
        stack.Clear();
        
        zone.gameObject.SetActive(true);
        
        StackChange();
    }

    public void StackChange()
    {
        // Puts the zone at the slot the next item will take: with two items and a spacing of 0.1
        // it sits 0.2 above stackBase, which is where TryStack places a third item.
        zone.transform.position = stackBase.transform.position + new Vector3(0, distanceBetweenObjects * stack.Count, 0);
    }
    
}
