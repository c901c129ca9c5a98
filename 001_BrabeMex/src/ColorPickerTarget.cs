/*
 * Base type for objects that receive a picked colour; by default ApplyColorData ignores it.
 */
using UnityEngine;

public class ColorPickerTarget : MonoBehaviour
{
    public virtual void ApplyColorData(Color color)
    {
        
    }
}
