// Stands in for the YouTube video player asset's search component (the asset's YoutubeLight types and its Youtube* data
// classes ship in 001; this component doesn't). Its search service, YouTube's web API with the asset's key, can't be
// reached here: a search finds nothing.
using UnityEngine;

public class YouTubeSearch : MonoBehaviour
{
    public void Search() { }
}
