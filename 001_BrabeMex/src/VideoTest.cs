/*
 * Plays the assigned clip after the VideoPlayer finishes preparing. The handler is subscribed in
 * Awake so it exists before Start calls Prepare.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoTest : MonoBehaviour
{

    public string path;
    public VideoPlayer videoSource;
    public VideoClip clip;

    void Awake()
    {
        videoSource.prepareCompleted += StartVideo;
    }

    private void Start()
    {
        videoSource.clip = clip;
        videoSource.Prepare();
    }

    void StartVideo(VideoPlayer video)
    {
        videoSource.Play();
    }
}
