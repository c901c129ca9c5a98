using UnityEngine;

public class PlayerUITracker : MonoBehaviour
{
    public Transform ProgressMenu;
    public Transform EndMenu;
    public float TimeToMove = 2.0f;
    private float LerpValue = 0.0f;
    private bool MenuState;
    void Update()
    {
        // forward * n - first value is the distance from player and second value is the speed to lerp
        Vector3 newPos = transform.position + transform.forward * 2;
        if (LerpValue < 1.0f)
        {
            // this is for the speed of the lerp
            LerpValue += Time.deltaTime / TimeToMove;
            // Moves toward the point with a growing factor, then resets every TimeToMove seconds,
            // which restarts the ease.
            ProgressMenu.position = Vector3.Lerp(ProgressMenu.position, newPos, LerpValue);
            EndMenu.position = Vector3.Lerp(EndMenu.position, newPos, LerpValue);
        }
        else
        {
            LerpValue = 0.0f;
        }
    }
    
    //this is when the player toggles the progress menu
    public void ToggleProgressMenu()
    {
        // MenuState starts false, so the first toggle shows the menu whatever its scene state.
        ProgressMenu.gameObject.SetActive(!MenuState);
        MenuState = !MenuState;
    }
}
