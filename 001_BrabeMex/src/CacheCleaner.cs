/*
 * On startup, deletes four cache folders under Application.persistentDataPath: for each folder
 * that exists, its top-level files are deleted first, then the folder itself is deleted
 * recursively with any subfolders. Folders that are missing are skipped.
 */
using UnityEngine;
using System.IO;

public class CacheCleaner : MonoBehaviour
{
    void Start()
    {
        string[] foldersToDelete = {
            "ModuleCache",
            "SpawnableCache",
            "CreatorSpace_Bundles",
            "Avatars"
        };

        foreach (string folderName in foldersToDelete)
        {
            string folderPath = Path.Combine(Application.persistentDataPath, folderName);
            if (Directory.Exists(folderPath))
            {
                string[] files = Directory.GetFiles(folderPath);
                foreach (string file in files)
                {
                    File.Delete(file);
                }
                Directory.Delete(folderPath, true);
            }
        }
    }
}
