/*
 * Builds the list of the logged-in account's uploaded files that can be spawned, giving each a
 * category ID chosen from its MIME type or, for generic binary files, its file name. When the base
 * callback reports that user files were fetched, a new population run starts. It resolves each
 * file's URL in turn, checks the public type toggles and appends matching entries. A run counter
 * lets a newer run stop an older one between awaits. isReady stays false until the current run
 * finishes and has waited one frame, and the nested info class holds per-file data with a
 * sanitized name.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using BrabeMex.Categories;
using BrabeMex.Startup;

public class UserFileCollectionManager : VXRLCallbacks
{
    /// <summary>
    /// These seven toggles decide which file kinds are admitted; with all of them false the list
    /// stays empty, though isReady still becomes true.
    /// </summary>
    public bool image;
    public bool pdfs;
    public bool sound;
    public bool video;
    public bool model;
    public bool quiz;
    public bool gifs;

    /// <summary>
    /// Replaced with a new list at the start of each run rather than cleared, so a reference taken
    /// earlier keeps the old contents.
    /// </summary>
    public List<SpawnableUserFileInfo> spawnableUserFiles { get; private set; } = new List<SpawnableUserFileInfo>();
    public string SelectedFolder = "";

    public bool isReady { get; private set; }

    /// <summary>
    /// Incremented once per run; a run that finds a different value after an await returns without
    /// touching isReady, so only the newest run marks the list ready.
    /// </summary>
    private int populateRunId;

    public override void OnUserFilesFetched()
    {
        StartPopulatingUrlList();
    }

    private async void StartPopulatingUrlList()
    {
        isReady = false;
        // Example: run 1 is awaiting the third file's URL when another fetch starts run 2; when
        // run 1 resumes it sees 2 != 1 and returns, leaving the new list to run 2.
        int runId = ++populateRunId;
        spawnableUserFiles = new List<SpawnableUserFileInfo>();

        // With no account instance, no login or a demo login, the list is left empty and marked
        // ready at once.
        if (!VXRAccount.Instance || !VXRAccount.Instance.IsLoggedIn || VXRAccount.Instance.IsLoggedInDemoAccount)
        {
            isReady = true;
            return;
        }

        foreach (VXRUserFile currentFile in VXRAccount.Instance.UserFiles)
        {
            // URLs are awaited one at a time, so entries are added in the order of UserFiles.
            string fileURL = await currentFile.GetURL();
            if (runId != populateRunId)
            {
                return;
            }
            // Files whose URL comes back null or empty are skipped.
            if (!string.IsNullOrEmpty(fileURL))
            {
                // Every image type ends in this branch, so an image the toggles reject is dropped
                // and never reaches the later checks.
                if (currentFile.mime_type.Contains("image"))
                {
                    if (gifs && currentFile.mime_type.Contains("image/gif"))
                    {
                        //internal id needs to be the same as the spawnable 'category' list name in the info.json file
                        spawnableUserFiles.Add(new SpawnableUserFileInfo(currentFile, fileURL, "internal_files_gif"));
                    }
                    else
                    {
                        // A GIF with gifs off is dropped here as well, because this check excludes
                        // image/gif.
                        if (image && !currentFile.mime_type.Contains("image/gif"))
                        {
                            spawnableUserFiles.Add(new SpawnableUserFileInfo(currentFile, fileURL, "internal_files_image"));
                        }
                    }
                }
                else if (pdfs && currentFile.mime_type.Contains("application/pdf"))
                {
                    spawnableUserFiles.Add(new SpawnableUserFileInfo(currentFile, fileURL, "internal_files_pdf"));
                }
                else if (sound && currentFile.mime_type.Contains("audio"))
                {
                    spawnableUserFiles.Add(new SpawnableUserFileInfo(currentFile, fileURL, "internal_files_audio"));
                }
                else if (video && (currentFile.mime_type.Contains("video/x-matroska") || currentFile.mime_type.Contains("video/quicktime") || currentFile.mime_type.Contains("video/mp4")))
                {
                    spawnableUserFiles.Add(new SpawnableUserFileInfo(currentFile, fileURL, "internal_files_video"));
                }
                else if (currentFile.mime_type.Contains("application/octet-stream"))
                {
                    string fileName = currentFile.name.ToLower();
                    if (model && (fileName.Contains(".obj") || fileName.Contains(".fbx") || fileName.Contains(".dae") || fileName.Contains(".stl")))
                    { 
                        spawnableUserFiles.Add(new SpawnableUserFileInfo(currentFile, fileURL, "internal_files_model")); 
                    }
                    else if (quiz && fileName.Contains(".test"))
                    {
                        spawnableUserFiles.Add(new SpawnableUserFileInfo(currentFile, fileURL, "internal_files_quiz")); 
                    }
                }
            }
        }
        // Waits one frame before marking ready, then checks again that no newer run has started
        // meanwhile.
        await Awaitable.NextFrameAsync();
        if (runId != populateRunId)
        {
            return;
        }
        isReady = true;
    }

    /// <summary>
    /// Per-file record built from a user file, its resolved URL and the spawnable category ID.
    /// </summary>
    public class SpawnableUserFileInfo
    {
        public string name;
        public string path;
        public string mimeType;
        public string internalID;
        public string sourceFolder;

        /// <summary>
        /// Characters in this set are each replaced by '_' in the stored name; '.' is not in the
        /// set, so extensions survive.
        /// </summary>
        private static readonly HashSet<char> InvalidFileNameChars = new HashSet<char>
        {
            '/', '\\', ':', '*', '?', '"', '<', '>', '|', '~', '#', '%', '&', '+', '{', '}', '-'
        };

        public SpawnableUserFileInfo(VXRUserFile file, string fileURL, string internalSpawnableID)
        {
            // Only the name is sanitized; the path, MIME type and source folder are stored as
            // given.
            name = ReplaceReservedChars(file.name);
            path = fileURL;
            mimeType = file.mime_type;
            internalID = internalSpawnableID;
            sourceFolder = file.sourceFolder;
        }

        public string GetFileNameWithoutExtension()
        {
            // Splits at the last dot: "report.final.pdf" gives "report.final"; a name without a
            // dot is returned whole.
            int lastDotIndex = name.LastIndexOf('.');
            if (lastDotIndex != -1)
            {
                return name.Substring(0, lastDotIndex);
            }
            return name;
        }

        public string GetFileExtension(bool includeDot = true)
        {
            int lastDotIndex = name.LastIndexOf('.');
            if (lastDotIndex != -1)
            {
                // For "report.final.pdf" this returns ".pdf", or "pdf" when includeDot is false; a
                // name without a dot gives "".
                return name.Substring(lastDotIndex + (includeDot ? 0 : 1));
            }
            return "";
        }

        public static string ReplaceReservedChars(string fileName)
        {
            // Maps characters one for one, so the length is kept: "a-b#c.png" becomes "a_b_c.png".
            StringBuilder result = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                result.Append(InvalidFileNameChars.Contains(c) ? '_' : c);
            }
            return result.ToString();
        }
    }
}
