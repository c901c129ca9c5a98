using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

/// <summary>
/// One panel in a chain of pages; pageType decides whether next and previous links exist.
/// </summary>
public class StatsUIPage : MonoBehaviour
{

    [SerializeField] PageType pageType;

    /// <summary>
    /// These fields are only shown in the Inspector when hasNext is true, and they must be assigned
    /// when it is.
    /// </summary>
    [ShowIf("hasNext")]
    [SerializeField] StatsUIPage nextPage;
    [ShowIf("hasNext")]
    [SerializeField] Button nextButton;

    [ShowIf("hasPrevious")]
    [SerializeField] StatsUIPage previousPage;
    [ShowIf("hasPrevious")]
    [SerializeField] Button backButton;
    
    public RectTransform canvasForegroundTransform;

    // This is used to keep the pivot of the canvas consistent from page to page
    public Vector3 startingCanvasPos { get; set; }
    public Quaternion startingCanvasRot { get; set; }
    public Vector3 startingCanvasScale { get; set; }
    public Token tokenParent { get; private set; }
    private bool hasNext
    {
        get 
        { 
            return pageType == PageType.HasNext || pageType == PageType.HasNextAndPrevious; 
        }
    }
    private bool hasPrevious 
    { 
        get 
        { 
            return pageType == PageType.HasPrevious || pageType == PageType.HasNextAndPrevious; 
        } 
    }

    // Start is called before the first frame update
    void Start()
    {
        // The starting transform is read after the canvas is hidden; deactivating does not change
        // the local transform.
        SetCanvasActive(false);
        startingCanvasPos = canvasForegroundTransform.localPosition;
        startingCanvasRot = canvasForegroundTransform.localRotation;
        startingCanvasScale = canvasForegroundTransform.localScale;
    }

    // Disables and enables the UI canvas
    public void SetCanvasActive(bool status) => canvasForegroundTransform.gameObject.SetActive(status);

    // Passes the token parent of the UI to the next page if it's there
    public void SetTokenParent(Token token)
    {
        tokenParent = token;
        // Passes the token only one step each way, not along the whole chain.
        if(hasNext)
        {
            nextPage.tokenParent = token;
        }
        if(hasPrevious)
        {
            previousPage.tokenParent = token;
        }
    }

    public void GoToNextPage()
    {
        // tokenParent must be set through SetTokenParent first, or navigation throws here after
        // the canvas swap.
        SetCanvasActive(false);
        nextPage.SetCanvasActive(true);
        tokenParent.CurrentUICanvas = nextPage;
    }

    public void GoToPreviousPage()
    {
        SetCanvasActive(false);
        previousPage.SetCanvasActive(true);
        tokenParent.CurrentUICanvas = previousPage;
    }
    
}
