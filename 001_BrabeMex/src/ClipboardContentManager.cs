/*
 * Fills a clipboard UI with the checklist for a lesson, showing lesson one at start.
 * UpdateTextForLesson sets the title, hides every checkmark and copies each item's text into the
 * text slots in order. It then shows only as many slots as there are items.
 * ActivateCheckMarkAtIndex reveals one checkmark by its slot index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClipboardContentManager : MonoBehaviour
{
    public Text clipboardTitle; 

    [SerializeField]
    private Text[] itemTextRefs;
    [SerializeField]
    private GameObject[] itemCheckmarkRefs;
    [SerializeField]
    private ChecklistItem[] lessonOneItems, lessonTwoItems, lessonThreeItems, lessonFourItems;
    // Start is called before the first frame update
    void Start()
    {
        UpdateTextForLesson(1);
    }

   public void ActivateCheckMarkAtIndex(int index)
    {
        itemCheckmarkRefs[index].gameObject.SetActive(true);
    }

   public void UpdateTextForLesson(int lessonNum)
    {
        ChecklistItem[] myLessonItemList =  new ChecklistItem [8];
        int index = 0;
        if(lessonNum == 1)
        {
            clipboardTitle.text = "Lesson One";
            myLessonItemList =lessonOneItems;
        }
        else if(lessonNum == 2)
        {
            clipboardTitle.text = "Lesson Two";
            myLessonItemList =lessonTwoItems;
        }
        else if(lessonNum == 3)
        {
            clipboardTitle.text = "Lesson Three";
            myLessonItemList =lessonThreeItems;
        }
        else if(lessonNum == 4)
        {
            clipboardTitle.text = "Lesson Four";
            myLessonItemList =lessonFourItems;
        }


        // Checkmarks from a previous lesson are cleared before the new list is shown.
        foreach(GameObject i in itemCheckmarkRefs)
        {
            i.SetActive(false);
        }

        // itemTextRefs needs at least as many entries as the chosen lesson list.
        for(int i = 0; i < myLessonItemList.Length; i++)
        {
            itemTextRefs[i].text = myLessonItemList[i].text;
            index += 1;
        }

        foreach(Text i in itemTextRefs)
        {
            i.gameObject.SetActive(false);
        }

         // index equals the item count; for example, 5 items leave slots 0 to 4 visible and hide
         // the rest.
         for(int i = 0; i < index; i++)
        {
            itemTextRefs[i].gameObject.SetActive(true);
        }
    }
}
