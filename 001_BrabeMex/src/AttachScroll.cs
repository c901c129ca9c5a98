/*
 * Accepts programming scrolls dropped onto a little AGV or little paletizer. A colliding object
 * whose name contains "Scroll" has its ProgrammingScroll type matched against what the assigned
 * target accepts. A match sets the target's flag, fires onCorrectPlaced and hides the scroll.
 */
using UnityEngine;
using UnityEngine.Events;

public class AttachScroll : MonoBehaviour
{

    [SerializeField] private LittleAGV littleAGV;
    [SerializeField] private LittlePaletizer littlePaletizer;

    public UnityEvent onCorrectPlaced;
    
    private void OnCollisionEnter(Collision collision) 
    {
        GameObject scroll = collision.gameObject;
        if(scroll.name.Contains("Scroll"))
        {
            
            ProgrammingScroll currentScrollItem = scroll.GetComponent<ProgrammingScroll>();
            // If both targets are assigned, only the AGV branch runs, so paletizer scroll types
            // are then ignored.
            if(littleAGV)
            {
                
                // A type the target does not accept leaves the scroll active and sets nothing.
                if(currentScrollItem.type == "Detect")
                {
                    littleAGV.detectAttached = true;
                    onCorrectPlaced?.Invoke();
                    scroll.SetActive(false);
                    
                }
                else if(currentScrollItem.type == "Driving")
                {
                    littleAGV.drivingAttached = true;
                    onCorrectPlaced?.Invoke();
                    scroll.SetActive(false);
                    
                }
            }
              
            else if(littlePaletizer)
            {
                
                if(currentScrollItem.type == "Rotate")
                {
                    littlePaletizer.rotateAttached = true;
                    onCorrectPlaced?.Invoke();
                    scroll.SetActive(false);
                }
                    
                else if(currentScrollItem.type == "LiftHeavy")
                {
                    littlePaletizer.liftAttached = true;
                    onCorrectPlaced?.Invoke();
                    scroll.SetActive(false);
                }
            }

        }
    }

}
