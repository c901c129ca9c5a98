using UnityEngine;

public class MoveObjectsInChest : MonoBehaviour
{
    [SerializeField] SlideObject[] objects;
    //function to slide a list of objects
    public void MoveObjects()
    {
        // Objects already sliding ignore the call.
        foreach (SlideObject obj in objects)
        {
            obj.SlideThisObject();
        }
    }
}
