/*
 * Lists the signed-in user's Nexus files breadth-first, one request per folder starting from the
 * root path "", adding every non-folder item to UserFiles. Subfolders are queued by id, and those
 * whose names start with a dot are skipped. The first failed request ends the walk with false,
 * keeping files already added; logged-out and demo accounts get false with no request. UserFiles
 * is only appended to, so each run adds to earlier results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using BrabeMex.Startup;

public class NexusUserFileManager : MonoBehaviour
{
    public List<VXRUserFile> UserFiles;

    #region Internal API Calls

    public async Task<bool> InternalFetchFilesFromNexus()
    {
        if (!VXRAccount.Instance.IsLoggedIn || VXRAccount.Instance.IsLoggedInDemoAccount)
        {
            return false;
        }
        
        Queue<string> folderQueue = new();
        folderQueue.Enqueue("");
        
        while (folderQueue.Count > 0)
        {
            string currentPath = folderQueue.Dequeue();
            
            // Ignore files that are inside a "dot" folder
            if (IsPathInDotFolder(currentPath))
                continue;
            
            string url = $"{NorveVikLinks.NexusApiUrl}/files?path={Uri.EscapeDataString(currentPath)}";
            UnityEngine.Networking.UnityWebRequest req = UnityEngine.Networking.UnityWebRequest.Get(url);
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
    
            var asyncOperation = req.SendWebRequest();

            while (!asyncOperation.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (req.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to get Files: " + req.error);
                return false;
            }
            
            string res = req.downloadHandler.text;
            // The reply is a bare JSON array, so it is wrapped as the Items property of an object
            // before JsonHelper unpacks it.
            res = $"{{\"Items\": {res}}}";

            VXRUserFile[] unpackedResult = JsonHelper.FromJson<VXRUserFile>(res);
            foreach (var file in unpackedResult)
            {
                // For nested items this is the parent folder's id, since ids are what the queue
                // holds; root items get the empty string.
                file.sourceFolder = currentPath;
                if (file.mime_type == "folder")
                {
                    // Skip "dot" folders
                    if (!file.name.StartsWith("."))
                    {
                        folderQueue.Enqueue(file.id);
                    }
                }
                else
                {
                    UserFiles.Add(file);
                }
            }
        }
        
        return true;
    }
    
    private bool IsPathInDotFolder(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // E.g. "a/.cache/b" splits into a, .cache and b and returns true at .cache; empty segments
        // from repeated slashes are dropped.
        string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        foreach (string segment in segments)
        {
            if (segment.StartsWith("."))
                return true;
        }
        return false;
    }
    
    #endregion
}
