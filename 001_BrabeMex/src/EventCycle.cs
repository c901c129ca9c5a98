/*
 * Runs a repeating notification loop as a coroutine on a host MonoBehaviour. Init stores the host,
 * a condition, the criteria passed to it, an output getter and optional actions. Begin then starts
 * a loop that invokes the continuous event with the getter's result while the condition holds on
 * the stored criteria. The loop ends itself through End once the condition fails, and TryEnd can
 * stop it early and also call End. Init must run before Begin, because Begin starts the coroutine
 * on the stored host.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public abstract class EventCycle<T, E>
{
    internal abstract UnityEvent<T> GetContinuousEvent();
    
	public void SetOutputRetrieval(Func<T> func) => getOutput = func;
    public bool Initialized => initialized;

    private bool initialized;
	
	public virtual bool Init(MonoBehaviour monoBehaviour, Func<E, bool> Evaluator, Func<T> getOutput, E criteria,
        Action sendAction = null, Action endAction = null, Action beginAction = null) 
    {
	    // A second Init returns false and keeps the first set of delegates.
	    if (initialized) return false;
	    behaviour = monoBehaviour;
	    cycleEvaluator = Evaluator;
        this.getOutput = getOutput;
	    this.criteria = criteria;
	    this.endAction = endAction;
	    this.sendAction = sendAction;
	    this.beginAction = beginAction;
	    initialized = true;
	    return true;
    }

    private MonoBehaviour behaviour;
    private Func<E, bool> cycleEvaluator;
    internal Func<T> getOutput;
    private E criteria;
    
    private Action sendAction;
    private Action endAction;
    private Action beginAction;

    public virtual UnityEvent<T> ContinousEvent => GetContinuousEvent();
    
    public float interval;

    private Coroutine routine;
    private bool finished;
    public virtual void Begin() {
        if (routine != null) return;
        finished = false;
        var started = behaviour.StartCoroutine(EventRoutine());
        // StartCoroutine runs EventRoutine up to its first yield before returning. A routine that
        // has already ended by then has set finished, so routine stays null, a later Begin can
        // start again, and TryEnd returns false.
        if (!finished) routine = started;
        beginAction?.Invoke();
    }

    public virtual void Send(Action action = null) {
	    action?.Invoke();
        ContinousEvent?.Invoke(getOutput());
    }
    
    public virtual bool TryEnd() {
        if (routine == null) return false;
        behaviour.StopCoroutine(routine);
        End();
        return true;
    }

    public virtual void End() {
        routine = null;
        endAction?.Invoke();
    }
    
    private IEnumerator EventRoutine() {
        if (ContinousEvent == null) {
            routine = null;
            finished = true;
            yield break;
        }

        // With interval 0 the first event fires inside Begin itself, then once per frame.
        if (interval == 0f) {
			while (cycleEvaluator(criteria)) {
                Send(sendAction);
                yield return null;
			}
        }
        else {
            var wait = new WaitForSeconds(interval);
			while (cycleEvaluator(criteria)) {
                yield return wait;
                // The condition is checked again after the wait, so nothing is sent if it became
                // false during the wait.
                if (cycleEvaluator(criteria)) {
                    Send(sendAction);
                }
			}
        }
        finished = true;
        End();
    }
}
