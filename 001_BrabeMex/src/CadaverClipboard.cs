/*
 * Drives a clipboard of entries, one per experiment attempt, where each entry's mask widens over
 * time so the entry looks as if it is being written. ActivateClipboard picks the entry and mask
 * for the game manager's current attempt, fills in its text, shows it and re-arms the animation.
 * When a pencil enters an entry's trigger, ClipboardEntry calls SetPencilTransform. That method
 * records the pencil's parent and starts the widening coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CadaverClipboard : MonoBehaviour
{

    public NutritionGameManager gameManager;

    [SerializeField] float maxMaskWidth;
    [SerializeField] float minMaskWidth;

    [SerializeField] ClipboardEntry[]entries;

    public Transform clipboardSpawnTransform;

    public bool isCollidingWithPencil { get; set; }

    private RectTransform currentMask;
    private float newWidth;
    private Vector2 newSizeVector;
    private float pencilInitialPosX;
    /// <summary>
    /// Seconds the mask takes to grow from minMaskWidth to maxMaskWidth.
    /// </summary>
    private float animationTime = 3f;

    private RectTransform[] masks;
    private ClipboardEntry currentEntry;

    private GameObject pencil;
    private bool animationPlayed;
    private float animationElapsedTime;

    private void Start()
    {
        masks = new RectTransform[entries.Length];

        for(int i = 0; i < entries.Length; i++)
        {
            masks[i] = entries[i].GetComponent<RectTransform>();
            entries[i].TriggerEnterDelegate += SetPencilTransform;
        }

        // The height comes from masks[0] and is reused for every entry's mask.
        newSizeVector = new Vector2(minMaskWidth, masks[0].sizeDelta.y);
    }

    private void SetPencilTransform(GameObject pencil)
    {
        // The trigger object is a child of the pencil, so its parent is stored. pencilInitialPosX
        // records that parent's starting local x.
        this.pencil = pencil.transform.parent.gameObject;
        this.pencilInitialPosX = this.pencil.transform.localPosition.x;

        StartCoroutine(PlayWritingAnimation());
    }

    public void PlayWritingAnimationCoroutine()
    {
        StartCoroutine(PlayWritingAnimation());
    }

    private IEnumerator PlayWritingAnimation()
    {
        // Plays only once per entry because animationPlayed is reset only by ActivateClipboard;
        // currentMask must be set by ActivateClipboard first.
        if (animationPlayed == false) 
        {
            float elapsedTime = 0f;
            this.animationPlayed = true;

            while (elapsedTime < animationTime)
            {
                // Linear growth. With widths 0 and 300 and animationTime 3, the width is 150 at
                // 1.5 s elapsed.
                newWidth = Mathf.Lerp(minMaskWidth, maxMaskWidth, elapsedTime / animationTime);
                newSizeVector.x = newWidth;
                currentMask.sizeDelta = newSizeVector;
                elapsedTime += Time.deltaTime;

                // Yields once per frame. The loop ends as soon as elapsedTime reaches
                // animationTime, so the last width set comes from the frame before that.
                yield return null;
            }
        }
    }

    public void ActivateClipboard()
    {
        // currentExperimentAttemptIndex is 1-based: attempt 1 uses entries[0] and masks[0].
        currentEntry = entries[gameManager.currentExperimentAttemptIndex - 1];
        currentMask = masks[gameManager.currentExperimentAttemptIndex - 1];
        animationPlayed = false;

        currentEntry.SetEntryText();
        currentEntry.gameObject.SetActive(true);
    }
}
