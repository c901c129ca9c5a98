// Stands in for LeanTween: tweens of position, rotation, scale and values, run each frame by the engine loop (scaled
// time), with delayed calls, cancel and isTweening; colour tweens of a renderer or a UI Graphic, and CanvasGroup fades.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    /// <summary>
    /// Tweens live in an unbounded list in this stub, unlike LeanTween, whose fixed-size pool of
    /// tween slots can run out when too many tweens are active at once.
    /// </summary>
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTween runner;

    /// <summary>
    /// On EngineLoop's EngineReset this stub drops every tween and forgets its runner object, so
    /// the next tween after a reset builds a fresh runner.
    /// </summary>
    static LeanTween() { EngineLoop.EngineReset += () => { tweens.Clear(); runner = null; }; }

    static LTDescr Add(GameObject target, float time, Action<LTDescr> setup)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTween>();
        }
        var d = new LTDescr { target = target, hasTarget = target != null, time = time };
        setup(d);
        tweens.Add(d);
        return d;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        foreach (var d in tweens.ToArray())
        {
            if (!tweens.Contains(d)) continue;
            if (d.hasTarget && d.target == null) { tweens.Remove(d); continue; }
            if (d.Update(dt)) tweens.Remove(d);
        }
    }

    static LTDescr Vector(GameObject go, float time, Func<Vector3> get, Action<Vector3> set, Func<Vector3> to)
    {
        return Add(go, time, d =>
        {
            Vector3 start = Vector3.zero;
            d.begin = () => start = get();
            d.from = v => start = v;
            d.apply = t => set(Vector3.LerpUnclamped(start, to(), t));
        });
    }

    static LTDescr Euler(GameObject go, float time, Func<Vector3> get, Action<Vector3> set, Vector3 to)
    {
        return Add(go, time, d =>
        {
            Vector3 start = Vector3.zero;
            d.begin = () => start = get();
            d.from = v => start = v;
            d.apply = t => set(new Vector3(Angle(start.x, to.x, t), Angle(start.y, to.y, t), Angle(start.z, to.z, t)));
        });
    }

    static float Angle(float from, float to, float t) => from + Mathf.DeltaAngle(from, to) * t;

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) =>
        Vector(gameObject, time, () => gameObject.transform.position, v => gameObject.transform.position = v, () => to);

    public static LTDescr move(GameObject gameObject, Transform to, float time) =>
        Vector(gameObject, time, () => gameObject.transform.position, v => gameObject.transform.position = v, () => to.position);

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) =>
        Vector(gameObject, time, () => gameObject.transform.localPosition, v => gameObject.transform.localPosition = v, () => to);

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) =>
        value(gameObject, x => { var p = gameObject.transform.localPosition; p.x = x; gameObject.transform.localPosition = p; },
            gameObject.transform.localPosition.x, to, time, () => gameObject.transform.localPosition.x);

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) =>
        value(gameObject, y => { var p = gameObject.transform.localPosition; p.y = y; gameObject.transform.localPosition = p; },
            gameObject.transform.localPosition.y, to, time, () => gameObject.transform.localPosition.y);

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) =>
        Vector(gameObject, time, () => gameObject.transform.localScale, v => gameObject.transform.localScale = v, () => to);

    public static LTDescr scaleY(GameObject gameObject, float to, float time) =>
        value(gameObject, y => { var s = gameObject.transform.localScale; s.y = y; gameObject.transform.localScale = s; },
            gameObject.transform.localScale.y, to, time, () => gameObject.transform.localScale.y);

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) =>
        Euler(gameObject, time, () => gameObject.transform.eulerAngles, v => gameObject.transform.eulerAngles = v, to);

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) =>
        Euler(gameObject, time, () => gameObject.transform.localEulerAngles, v => gameObject.transform.localEulerAngles = v, to);

    // Turns by add degrees about a world axis.
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time) =>
        Add(gameObject, time, d =>
        {
            Quaternion start = Quaternion.identity;
            d.begin = () => start = gameObject.transform.rotation;
            d.apply = t => gameObject.transform.rotation = Quaternion.AngleAxis(add * t, axis) * start;
        });

    // Turns by add degrees about an axis of the object's own space.
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time) =>
        Add(gameObject, time, d =>
        {
            Quaternion start = Quaternion.identity;
            d.begin = () => start = gameObject.transform.localRotation;
            d.apply = t => gameObject.transform.localRotation = start * Quaternion.AngleAxis(add * t, axis);
        });

    // Tweens the colour of the object's renderer material.
    public static LTDescr color(GameObject gameObject, Color to, float time) =>
        Add(gameObject, time, d =>
        {
            Renderer renderer = gameObject.GetComponent<Renderer>();
            Color start = Color.white;
            d.begin = () => { if (renderer != null) start = renderer.material.color; };
            d.apply = t => { if (renderer != null) renderer.material.color = Color.Lerp(start, to, t); };
        });

    public static LTDescr value(float from, float to, float time) => value(null, null, from, to, time, null);

    public static LTDescr value(GameObject gameObject, float from, float to, float time) => value(gameObject, null, from, to, time, null);

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) =>
        value(gameObject, callOnUpdate, from, to, time, null);

    static LTDescr value(GameObject gameObject, Action<float> set, float from, float to, float time, Func<float> startOf) =>
        Add(gameObject, time, d =>
        {
            float start = from;
            if (startOf != null) d.begin = () => start = startOf();
            d.valueOf = t => start + (to - start) * t;
            if (set != null) d.apply = t => set(d.valueOf(t));
        });

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time) =>
        Add(gameObject, time, d => d.apply = t => callOnUpdate(Color.Lerp(from, to, t)));

    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) =>
        Add(gameObject, delayTime, d => { }).setOnComplete(callback);

    // Stops the object's tweens (or the one with this id); their completion callbacks are not called.
    public static void cancel(GameObject gameObject) => tweens.RemoveAll(d => d.hasTarget && d.target == gameObject);

    public static void cancel(int uniqueId) => tweens.RemoveAll(d => d.id == uniqueId);

    public static bool isTweening(int uniqueId) => tweens.Exists(d => d.id == uniqueId);

    // Fades a CanvasGroup's alpha.
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time) =>
        value(canvasGroup.gameObject, a => canvasGroup.alpha = a, canvasGroup.alpha, to, time, () => canvasGroup.alpha);

    // UI tweens of a RectTransform: scale, anchored position, and its Graphic's colour.
    public static void cancel(RectTransform rectTransform) => cancel(rectTransform.gameObject);

    public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time) => scale(rectTransform.gameObject, to, time);

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time) =>
        Vector(rectTransform.gameObject, time, () => rectTransform.anchoredPosition, v => rectTransform.anchoredPosition = v, () => to);

    public static LTDescr color(RectTransform rectTransform, Color to, float time)
    {
        var graphic = rectTransform.GetComponent<UnityEngine.UI.Graphic>();
        return Add(rectTransform.gameObject, time, d =>
        {
            Color start = Color.white;
            d.begin = () => start = graphic != null ? graphic.color : start;
            d.apply = t => { if (graphic != null) graphic.color = Color.Lerp(start, to, t); };
        });
    }
}
