/*
 * Holds inspector settings only: a destination folder, a parallel download count limited to 1–12
 * in the inspector, and whether existing files are skipped.
 */
using System;
using UnityEngine;
using VXRL.AssetStorage;

[AddComponentMenu("VXRL/Scene Dissection Video Downloader")]
public sealed class SceneDissectionVideoDownloader : MonoBehaviour
{
    [Tooltip("Absolute destination directory. Video folders beneath Dissections/ are preserved.")]
    public string downloadFolder = "";

    [Range(1, 12)]
    public int parallelDownloads = 4;

    public bool skipExistingFiles = true;
}
