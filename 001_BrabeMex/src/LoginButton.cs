/*
 * Empty MonoBehaviour that imports Movement's static members and declares nothing.
 */
using static Movement;
using UnityEngine; 


public class LoginButton : MonoBehaviour
{
   
}
