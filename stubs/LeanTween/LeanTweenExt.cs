// Stands in for LeanTween's extension methods (LeanTweenExt): the canvas group fade that callers use.
using UnityEngine;

public static class LeanTweenExt
{
    public static LTDescr LeanAlpha(this CanvasGroup canvas, float to, float time)
    {
        return LeanTween.value(canvas.gameObject, a => canvas.alpha = a, canvas.alpha, to, time);
    }
}
