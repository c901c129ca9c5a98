/*
 * Plain data holders for parts of a YouTube video resource: snippet metadata, four thumbnail sizes
 * and engagement statistics.
 */
using UnityEngine;

public class YoutubeSnippet
{
    public string publishedAt;
    public string channelId;
    public string title;
    public string description;
    public YoutubeTumbnails thumbnails;
    public string channelTitle;
    public string[] tags;
    public string categoryId;
}

public class YoutubeTumbnails
{
    public YoutubeThumbnailData defaultThumbnail;
    public YoutubeThumbnailData mediumThumbnail;
    public YoutubeThumbnailData highThumbnail;
    public YoutubeThumbnailData standardThumbnail;
}

public class YoutubeThumbnailData
{
    public string url;
    /// <summary>
    /// Width and height are strings, so callers must parse them before doing arithmetic.
    /// </summary>
    public string width;
    public string height;
}

public class YoutubeStatistics
{
    /// <summary>
    /// Counts are also strings, which avoids numeric overflow but requires parsing before
    /// comparison.
    /// </summary>
    public string viewCount;
    public string likeCount;
    public string dislikeCount;
    public string favoriteCount;
    public string commentCount;
}
