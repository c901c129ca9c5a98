using UnityEngine;

/// <summary>
/// A guide token that glows when highlighted and opens its stats canvas when selected.
/// </summary>
public class Token : MonoBehaviour
{
    public delegate void OnPrintDelegate();
    
    [SerializeField] private ParticleSystem particleSys;

    private ParticleSystem.MainModule particleSettings;
    private Color tokenHighlightColor;
    private Color tokenSelectColor;
    
    public GameObject arrowObject;
    public StatsUIPage CurrentUICanvas;
    public OnPrintDelegate OnPrint;
    private bool isCurrentlySelected { get; set; }
    public bool isInteractable { get; set; }
    public bool isCurrentlyHighlighted { get; set; }

    void Start()
    {
        // Set particle settings to control highlight and select colors
        particleSettings = particleSys.main;
        // Color takes components from 0 to 1, so these values above 1 are not limited to that
        // range.
        tokenHighlightColor = new Color(0, 101, 255, 0.12f);
        tokenSelectColor = new Color(255, 161, 0, 0.12f);
        
        if (!particleSys.gameObject.activeInHierarchy)
        {
            particleSys.gameObject.SetActive(true);
        }
        
        particleSys.Stop();
        
        // Activated so the canvas can register this token as its parent before being hidden.
        if (!CurrentUICanvas.gameObject.activeInHierarchy)
        {
            CurrentUICanvas.gameObject.SetActive(true);
        }
        CurrentUICanvas.SetTokenParent(this);
    }
    
    public void HighlightToken()
    {
        Debug.LogError(name + "Reached");
        
        // Check to make sure the token was not previously selected before highlighting to prevent collision issues
        if (!isCurrentlySelected)
        {
            Debug.LogError("Highlight Token: " + name);
            particleSettings.startColor = tokenHighlightColor;
            particleSys.Play();
        }
    }

    public void UnHighlightToken()
    {
        // Check to make sure the token is not currently selected before closing unhighlighting to prevent collision issues
        if (!isCurrentlySelected)
        {
            particleSys.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// OnPrint moves the guide to the next token, so completing a token advances the sequence.
    /// </summary>
    public void CompleteToken()
    {
        OnPrint?.Invoke();
        CurrentUICanvas.SetCanvasActive(false);
    }

    public void SelectToken()
    {
        // Begins token sequence when this token is selected.
        // Called in TokenHoverSystem file
        if (isInteractable && !isCurrentlySelected)
        {
            isCurrentlySelected = true;
            particleSys.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            CurrentUICanvas.SetCanvasActive(true);
            if (arrowObject.gameObject.activeInHierarchy)
            {
                arrowObject.gameObject.SetActive(false);
            }
        }
    }

    public void DeselectToken()
    {
        // Resets currently selected token, preventing further operations on this token
        isCurrentlySelected = false;
        CurrentUICanvas.SetCanvasActive(false);

        // Puts a dragged, turned or scaled canvas back to where it started for its next opening.
        CurrentUICanvas.canvasForegroundTransform.localPosition = CurrentUICanvas.startingCanvasPos;
        CurrentUICanvas.canvasForegroundTransform.localRotation = CurrentUICanvas.startingCanvasRot;
        CurrentUICanvas.canvasForegroundTransform.localScale = CurrentUICanvas.startingCanvasScale;
    }
}
