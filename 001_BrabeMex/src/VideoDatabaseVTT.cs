/*
 * Holds a list of videos, built either by merging other databases in order or by wrapping an
 * existing list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class VideoDatabaseVTT
{
    public List<VideoVTT> videos;

    public VideoDatabaseVTT(params VideoDatabaseVTT[] databasesToCombine)
    {
        videos = databasesToCombine
            .Where(db => db != null && db.videos != null)
            .SelectMany(db => db.videos)
            .ToList();
    }

    /// <summary>
    /// Keeps the passed list itself, so later changes to that list show up here.
    /// </summary>
    public VideoDatabaseVTT(List<VideoVTT> incomingVideos) 
    {
        videos = incomingVideos;
    }
}
