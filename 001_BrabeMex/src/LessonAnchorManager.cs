/*
 * Places lesson event objects in the scene by node type and keeps one current object per tracked
 * anchor. EnableNewLessonEvent dispatches to a per-type setup. Whiteboard and image events go
 * under the whiteboard anchor, questions and pauses go under parents owned by LessonTabletManager,
 * and videos start where they are. Whiteboard, image and question setups deactivate the object
 * previously recorded on their anchor and record the new one. Image and video setups then activate
 * the tablet entry named after the node index, and a question un-minimizes the tablet.
 */
using UnityEngine;
using AIPlayer;
using UnityEngine.UI;

/// <summary>
/// Reposition and scale lesson event objects (images, videos, questions, whiteboard content and pauses) on their anchor points
/// </summary>
public class LessonAnchorManager : MonoBehaviour
{
    public static LessonAnchorManager Instance { get; private set; }

    [Header("Player and Avatar Anchor Points")]
    public ExperienceAnchorPoint playerAnchor;
    public ExperienceAnchorPoint avatarAnchor;
    
    [Header("Whiteboard Anchor Point")]
    public ExperienceAnchorPoint whiteboardAnchor;

    [Header("Question Anchor Point")]
    public ExperienceAnchorPoint questionAnchor;

    [Header("Video Anchor Point")]
    public ExperienceAnchorPoint videoAnchor;

    /// <summary>
    /// The background image is sized to exactly this, and the image canvas to 90% of it on each
    /// axis.
    /// </summary>
    public Vector2 imageRect;

    #region Getters and Setters

    private void Awake()
    {
        // singleton behavior
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// Types without a case are ignored. nodeIndex builds the tablet entry name for images and
    /// videos, so node 3 as a video looks up "Video_3".
    /// </summary>
    public void EnableNewLessonEvent(GameObject newEvent, LessonNode.LessonNodeType type, bool positionRight, int nodeIndex)
    {
        Debug.Log($"LessonEventsParentManager: EnableNewLessonEvent({type}, {positionRight})");
        switch (type)
        {
            case LessonNode.LessonNodeType.Image:
                SetImageEvent(newEvent, positionRight, nodeIndex);
                break;
            case LessonNode.LessonNodeType.Video:
                SetVideoEvent(newEvent, nodeIndex);
                break;
            case LessonNode.LessonNodeType.Question:
                SetQuestionEvent(newEvent, nodeIndex);
                break;
            case LessonNode.LessonNodeType.Whiteboard:
                SetWhiteboardEvent(newEvent);
                break;
            case LessonNode.LessonNodeType.Pause:
                SetPauseEvent(newEvent);
                break;
        }
    }

    void SetWhiteboardEvent(GameObject newEvent)
    {
        // Assigning transform.parent keeps the world transform, so the three resets that follow
        // are what snap the object onto the anchor point at unit scale.
        newEvent.transform.parent = whiteboardAnchor.point;
        newEvent.transform.localScale = new Vector3(1f, 1f, 1f);
        newEvent.transform.localPosition = Vector3.zero;
        newEvent.transform.localRotation = Quaternion.identity;

        // Images share whiteboardAnchor.anchoredObj with whiteboard content, so either kind hides
        // whichever of the two was shown before. The old object is only deactivated, not
        // destroyed.
        if (whiteboardAnchor.anchoredObj != null)
        {
            whiteboardAnchor.anchoredObj.SetActive(false);
        }
        whiteboardAnchor.anchoredObj = newEvent;

        newEvent.SetActive(true);
    }

    void SetQuestionEvent(GameObject newEvent, int nodeIndex)
    {
        Debug.Log("LessonEventsParentManager: SetMiniQuestionEvent()");
        // The object is parented under the tablet's anchor but recorded on questionAnchor, which
        // is used here only to track and hide the previous question.
        newEvent.transform.parent = LessonTabletManager.Instance.questionObjectAnchor;    
        newEvent.transform.localPosition = Vector3.zero;
        newEvent.transform.localRotation = Quaternion.identity;
        newEvent.transform.localScale = new Vector3(1f, 1f, 1f);

        if (questionAnchor.anchoredObj != null)
        {
            questionAnchor.anchoredObj.SetActive(false);
        }
        questionAnchor.anchoredObj = newEvent;

        newEvent.SetActive(true);

        // restore and open the minimized tablet
        LessonTabletManager.Instance.SetIsMinimized(false);
    }

    /// <summary>
    /// The video object is neither moved nor tracked on videoAnchor. It must carry a LessonVideo
    /// component, and tablet cycling is turned off before playback starts.
    /// </summary>
    void SetVideoEvent(GameObject newEvent, int nodeIndex)
    {
        LessonTabletManager.Instance.DisableCycling();
        newEvent.GetComponent<LessonVideo>().StartVideo();

        LessonTabletManager.Instance.FindAndActivateLessonByFilename($"Video_{nodeIndex}");
    }

    void SetImageEvent(GameObject newEvent, bool positionRight, int nodeIndex)
    {
        Debug.Log($"[EnvironmentAnchorManager] SetImageEvent called - newEvent: {(newEvent != null ? newEvent.name : "NULL")}, positionRight: {positionRight}");
        
        if (newEvent == null)
        {
            Debug.LogError("[EnvironmentAnchorManager] SetImageEvent: newEvent is NULL!");
            return;
        }

        // Reparenting happens before the component checks, so an early return below leaves the
        // object moved but not activated or recorded on the anchor.
        newEvent.transform.parent = whiteboardAnchor.point; 
        newEvent.transform.localPosition = Vector3.zero;
        newEvent.transform.localRotation = Quaternion.Euler(0, 0, 0);
        newEvent.transform.localScale = new Vector3(1f, 1f, 1f);

        LessonImage imgObj = newEvent.GetComponent<LessonImage>();
        // Without LessonImage, the method stops here and the previously anchored object stays
        // visible.
        if (imgObj == null)
        {
            Debug.LogError($"[EnvironmentAnchorManager] SetImageEvent: ImageObject_Lessons component not found on {newEvent.name}!");
            return;
        }

        Canvas c = imgObj.canvas;
        // A missing canvas or background is only logged, and setup continues so the image still
        // gets activated.
        if (c == null)
        {
            Debug.LogError($"[EnvironmentAnchorManager] SetImageEvent: Canvas is NULL on {newEvent.name}!");
        }
        else
        {
            // With imageRect (1000, 600), the canvas becomes 900 × 540 while the background below
            // stays 1000 × 600.
            c.GetComponent<RectTransform>().sizeDelta = new Vector2(imageRect.x * 0.9f, imageRect.y * 0.9f);
            Debug.Log($"[EnvironmentAnchorManager] SetImageEvent: Canvas sizeDelta set to {c.GetComponent<RectTransform>().sizeDelta}");
        }

        Image bg = imgObj.backgroundImage;
        if (bg == null)
        {
            Debug.LogError($"[EnvironmentAnchorManager] SetImageEvent: backgroundImage is NULL on {newEvent.name}!");
        }
        else
        {
            bg.GetComponent<RectTransform>().sizeDelta = imageRect;
            Debug.Log($"[EnvironmentAnchorManager] SetImageEvent: backgroundImage sizeDelta set to {imageRect}, sprite: {(bg.sprite != null ? bg.sprite.name : "NULL")}");
        }
        
        if (whiteboardAnchor.anchoredObj != null)
        {
            Debug.Log($"[EnvironmentAnchorManager] SetImageEvent: Disabling previous anchoredObj: {whiteboardAnchor.anchoredObj.name}");
            whiteboardAnchor.anchoredObj.SetActive(false);
        }
        whiteboardAnchor.anchoredObj = newEvent;

        newEvent.SetActive(true);
        Debug.Log($"[EnvironmentAnchorManager] SetImageEvent: {newEvent.name} activated. Active: {newEvent.activeSelf}, ActiveInHierarchy: {newEvent.activeInHierarchy}");

        LessonTabletManager.Instance.FindAndActivateLessonByFilename($"Image_{nodeIndex}");
    }

    /// <summary>
    /// Pause objects are not recorded on any anchor, so earlier pause objects are not deactivated
    /// here.
    /// </summary>
    void SetPauseEvent(GameObject newEvent)
    {
        newEvent.transform.parent = LessonTabletManager.Instance.pauseEventParent;
        newEvent.transform.localPosition = Vector3.zero;
        newEvent.transform.localRotation = Quaternion.identity;
        newEvent.transform.localScale = new Vector3(1f, 1f, 1f);

        newEvent.SetActive(true);
    }

    #endregion
}
