// Stands in for LeanTween's LTDescr: one tween (what it changes, its time, delay, ease, loops and callbacks).
using System;
using UnityEngine;

public class LTDescr
{
    static int lastId;

    public int id { get; } = ++lastId;
    internal GameObject target;
    internal bool hasTarget;
    internal float time, delay, passed;
    internal bool started, toggle = true, done;
    internal int loopsLeft, loopMode; // loopMode 0: once, 1: repeat, 2: ping-pong
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action begin;                 // reads the start value when the tween starts (after its delay)
    internal Action<float> apply;          // sets the target for an eased ratio
    internal Func<float, float> valueOf;   // the value handed to setOnUpdate for an eased ratio
    internal Action<Vector3> from;
    Action onComplete;
    Action<float> onUpdate;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseInOutQuad() => setEase(LeanTweenType.easeInOutQuad);
    public LTDescr setEaseOutExpo() => setEase(LeanTweenType.easeOutExpo);
    public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);
    public LTDescr setEaseInOutCubic() => setEase(LeanTweenType.easeInOutCubic);
    public LTDescr setEaseInOutSine() => setEase(LeanTweenType.easeInOutSine);
    public LTDescr setEaseInBack() => setEase(LeanTweenType.easeInBack);
    public LTDescr setEaseOutBack() => setEase(LeanTweenType.easeOutBack);
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }

    // Starts from this value instead of the target's value when the tween begins.
    public LTDescr setFrom(Vector3 from)
    {
        this.from?.Invoke(from);
        begin = null;
        return this;
    }

    // Plays again from the start; a count below 1 repeats until cancelled.
    public LTDescr setRepeat(int repeat) { loopMode = 1; loopsLeft = repeat; return this; }

    // Goes there and back, each way counting one loop; a count below 1 goes on until cancelled.
    public LTDescr setLoopPingPong(int loops = -1) { loopMode = 2; loopsLeft = loops; return this; }

    // Advances by dt seconds; true when finished.
    internal bool Update(float dt)
    {
        if (done) return true;
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f) return false;
            dt = -delay;
        }
        if (!started)
        {
            started = true;
            begin?.Invoke();
        }
        passed += dt;
        float ratio = time <= 0f ? 1f : Mathf.Clamp01(passed / time);
        float eased = LeanTweenEase.Evaluate(ease, toggle ? ratio : 1f - ratio);
        apply?.Invoke(eased);
        onUpdate?.Invoke(valueOf != null ? valueOf(eased) : eased);
        if (ratio < 1f) return false;
        if (loopMode != 0 && loopsLeft != 1)
        {
            if (loopsLeft > 1) loopsLeft--;
            passed = 0f;
            if (loopMode == 2) toggle = !toggle;
            return false;
        }
        done = true;
        onComplete?.Invoke();
        return true;
    }
}
