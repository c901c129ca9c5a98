/*
 * Serializable record of one video: per-language titles and descriptions, plus ID, run time,
 * subject code, tags and browser code.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class VideoVTT
{
    public string enTitle, arTitle, deTitle, esTitle, frTitle, itTitle;
    [Multiline] public string enDescription,
        arDescription, deDescription,
        esDescription, frDescription, itDescription;
    public string id;
    public string runTime;
    public int subjectCode;
    public string tags;
    public int browserCode;
}
