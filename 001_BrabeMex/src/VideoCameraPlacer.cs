/*
 * Only holds inspector references to an avatar camera object and a player camera object.
 */
using UnityEngine;

public class VideoCameraPlacer : MonoBehaviour
{
    public GameObject avatarCamera;
    public GameObject playerCamera;

}
