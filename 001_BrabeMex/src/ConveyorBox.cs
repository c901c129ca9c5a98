/*
 * Handles a box that is not yet on a pallet when it enters the trigger of the object with that
 * exact name. The box is reparented to that object and placed 0.8 units below it. If the box still
 * has a BeltItem, two seconds later it frees the belt spot it held and removes that component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConveyorBox : MonoBehaviour
{
    public bool isOnPalet;

   void OnTriggerEnter (Collider other)
{
   if(isOnPalet == false && other.gameObject.name == "industrial_robots [vacuum_holder1]")
   {
       gameObject.transform.parent = null;
       gameObject.transform.parent = other.gameObject.transform;
       // Only y is offset; for example, a holder at (1, 2, 3) puts the box at (1, 1.2, 3).
       gameObject.transform.position = new Vector3(other.gameObject.transform.position.x, other.gameObject.transform.position.y -.8f, other.gameObject.transform.position.z);
       if(gameObject.GetComponent<BeltItem>())
        {
          StartCoroutine(ResetBelt());
        }
   }
}

IEnumerator ResetBelt()
{
    yield return new WaitForSeconds(2);
    // The component is looked up again because it may already be gone after the wait.
    if(gameObject.GetComponent<BeltItem>())
    {
        gameObject.GetComponent<BeltItem>().currentBelt.beltItem = null;
        gameObject.GetComponent<BeltItem>().currentBelt.isSpaceTaken = false;
     Destroy(gameObject.GetComponent<BeltItem>());
    }


}
}
