/*
 * Marks a probe object and holds whether MultimeterProbeTrigger currently has it placed.
 */
using UnityEngine;

public class MultimeterProbe : MonoBehaviour
{
    [HideInInspector] 
    public bool isInsideCustomMultimeterPlacepoint = false; 
}
