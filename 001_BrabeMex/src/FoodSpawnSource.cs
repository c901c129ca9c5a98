/*
 * Tracks whether a spawn slot still holds the food it was given. SpawnFood records the food and
 * sets the flag, and the flag clears only when that same food's rigidbody leaves the trigger.
 */
using UnityEngine;

public class FoodSpawnSource : MonoBehaviour
{
    public bool hasObject;
    private FoodSource foodInSlot;

    private void OnTriggerExit(Collider other)
    {
        if (hasObject)
        {
            if (other.attachedRigidbody.GetComponent<FoodSource>())
            {
                if (other.attachedRigidbody.GetComponent<FoodSource>() == foodInSlot)
                {
                    hasObject = false;
                }
            }
        }
    }

    public void SpawnFood(FoodSource foodSource)
    {
        hasObject = true;
        foodInSlot = foodSource;
    }
}
