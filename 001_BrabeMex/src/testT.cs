/*
 * Holds a TaskData reference and a string, hi, with no behaviour.
 */
using UnityEngine;
public class testT : MonoBehaviour
{
    public TaskData taskData;
    public string hi;
    
    
}
