/*
 * While this object is active it hides every object in toClose and restores them when it is
 * disabled. After each second of accumulated frame time, it re-translates the text with a dot
 * suffix that cycles ".", "..", "...", "" so the loading message appears animated.
 */
using UnityEngine;

public class EndingSession : MonoBehaviour
{
    private readonly VXRLTranslation translation = new VXRLTranslation("vxrlmenu_loading_pilot");
    [SerializeField] private GameObject[] toClose;
    [SerializeField] private TMPro.TextMeshProUGUI text;
    private float timer = 0;
    private string dotsText = "";

    private void OnEnable()
    {
        foreach (var VARIABLE in toClose)
        {
            VARIABLE.SetActive(false);
        }
    }

    private void OnDisable()
    {
        foreach (var VARIABLE in toClose)
        {
            VARIABLE.SetActive(true);
        }
    }

    private void Update()
    {
        if (!gameObject.activeSelf){return;}
        timer += Time.deltaTime;
        if(timer > 1f)
        {
            timer = 0f;
            VXRLTranslationHandler.TranslateImmediate(text,translation.WithSuffix(NextDots()));
        }
    }

    private string NextDots()
    {
        dotsText += ".";
        if (dotsText.Length > 3)
        {
            dotsText = "";
        }

        return dotsText;
    }
}
