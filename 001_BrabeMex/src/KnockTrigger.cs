/*
 * Counts trigger entries only after ActivateTrigger has armed it, which MusicPageMaterialManager
 * does. From the third counted entry on, it plays the chair animation and shows the question.
 */
using UnityEngine;

public class KnockTrigger : MonoBehaviour
{
    private bool activateTrigger;
    [SerializeField] private GameObject Chair;
    [SerializeField] private GameObject question;
    private int knockInt;
    
    /// <summary>
    /// Example: after arming, entries 1 and 2 only count, while entry 3 and every entry after it
    /// rerun MoveChair and activate the question.
    /// </summary>
    void OnTriggerEnter (Collider other)
    {
        if(activateTrigger)
        {
            knockInt++;
            
            if(knockInt > 2)
            {
                MoveChair();
                question.SetActive(true);
                
            }
        }
    }

    private void MoveChair()
    {
       Chair.GetComponent<Animator>().Play("moveChair");
    }

    public void ActivateTrigger()
    {
        activateTrigger = true;
    }
}
