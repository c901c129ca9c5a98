/*
 * Holds the start and completion times of the last load.
 */
using System;
using UnityEngine;

public class VXRLOtherDDOLData : MonoBehaviour
{
    public DateTime lastLoadStart;
    public DateTime lastLoadComplete;
}
