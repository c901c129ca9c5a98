/*
 * Declares an empty component with no fields or methods.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

public class CarpentryCorkPicture : MonoBehaviour
{

}
