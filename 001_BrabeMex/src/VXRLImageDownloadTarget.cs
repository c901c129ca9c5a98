/*
 * Groups the details for one image download: a source folder name, a file name and a local
 * subfolder. The local path for the file is derived under the app's persistent data directory.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public readonly struct VXRLImageDownloadTarget
{
    public readonly string NexusFolder;
    public readonly string FileName;
    public readonly string Subfolder;
    public VXRLImageDownloadTarget(string nexusFolder, string fileName, string subfolder)
    {
        NexusFolder = nexusFolder;
        FileName = fileName;
        Subfolder = subfolder;
    }
    /// <summary>
    /// Path.Combine joins the three parts in order. If Subfolder or FileName is rooted, it replaces
    /// every part before it.
    /// </summary>
    public string StoragePath => Path.Combine(Application.persistentDataPath, Subfolder, FileName);
}
