/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using Autohand;
using UnityEngine;
using BrabeMex.Startup;

public class Player_ZeroGSwap : MonoBehaviour
{

}
