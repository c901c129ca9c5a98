/*
 * Shows one book at a time, stepping forward; the first call shows books[1] since index starts at
 * 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class TKMBBookManager : MonoBehaviour
{
    public List<GameObject> books;
    public UnityEvent eventsOnComplete;



    private int index = 0;

    public void EnableNextBook()
    {
        foreach( GameObject go in books )
        {
            go.SetActive(false);
        }

        // Example: with 3 books at index 2, 3 >= 3 fires eventsOnComplete and books[2] is shown
        // again.
        if(index +1 >= books.Count )
        {
            eventsOnComplete.Invoke();
        }
        else
        {
            index++;
        }

        books[index].SetActive(true);

    }
}
