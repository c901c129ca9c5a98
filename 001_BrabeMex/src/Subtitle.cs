/*
 * One caption: its text and the time range in which it is shown.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Subtitle : MonoBehaviour
{
    public double StartTime { get; set; }
    public double EndTime { get; set; }
    public string Text { get; set; }
}
