/*
 * Opens the table book by firing its animator's open trigger, updates the hint and shows the
 * completion UI in one call.
 */
using UnityEngine;
using VXR;

public class OpenBook : MonoBehaviour
{
    [SerializeField]
    private GameObject book;

    [SerializeField]
    private HintManager hintManager;

    [SerializeField]
    private GameObject CompleteUI;

    public void OpenBookOnTable()
    {
        book.GetComponent<Animator>().SetTrigger("open");
        hintManager.UpdateHint();
        CompleteUI.SetActive(true);
    }
}
