/*
 * Sends the user back to the launcher through Portico, when available.
 */
using GarbeNix;
using UnityEngine;

public class ReturnToPortico : MonoBehaviour
{
    public void ReturnToPorticoButton()
    {
        if (Portico.IsAvailable)
        {
            Portico.ReturnToLauncher();
        }
    }
}
