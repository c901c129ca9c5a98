/*
 * Holds two RawImage references, set in the Inspector, for other components to use.
 */
using UnityEngine;
using UnityEngine.UI;

public class VXRLMenuAvatarPreview : MonoBehaviour
{
    public RawImage CustomizationImage, PlayerScreenImage;
}
