/*
 * Plays a user-uploaded audio file and keeps its play state and universal mode in sync between
 * peers. StartDownload fetches the clip once the base class confirms ownership, then leaves it
 * paused. The play/pause buttons, the source and the events all change together through PlayAudio
 * and PauseAudio. StreamWrite appends the toggle flag and the playing flag after the base URL and
 * MIME entries, and StreamRead reads them back by position at indexes 2 and 3.
 */
using System;
using System.Threading.Tasks;
using CreatorSpace;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SpawnableUserFileAudio : SpawnableUserFile
{
    public AudioSource source;
    public GameObject playButton;
    public GameObject pauseButton;
    public GameObject downloadingLabel;
    public Toggle universalToggle;
    public MeshRenderer sphereRenderer;

    private bool playing;
    private float lastTime;
    public Action eventAudioPlay, eventAudioPause, eventAudioLoop;

    protected override async Task StartDownload(string fileURL, string mimeType)
    {
        await base.StartDownload(fileURL, mimeType);
        AudioType audioType = AudioType.WAV;
        // Any MIME type containing "mpeg" is decoded as MPEG; every other type is tried as WAV.
        if (mimeType.Contains("mpeg")) audioType = AudioType.MPEG;

        using (var www = UnityWebRequestMultimedia.GetAudioClip(fileURL, audioType))
        {
            var request = www.SendWebRequest();
            // Polls once per frame so the main thread never blocks while the request runs.
            while (!request.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (www.result is UnityWebRequest.Result.Success)
            {
                source.clip = DownloadHandlerAudioClip.GetContent(www);
                downloadingLabel.SetActive(false);
                // The clip starts paused, with the play button showing.
                SetPlaying(false);
            }
            else
            {
                Debug.LogError("Failed to download audio: " + www.error);
                downloadingLabel.SetActive(false);
                // On failure, the backup prefab is spawned as a child in place of the audio.
                Instantiate(CreatorRoomObjectSpawner.Instance.backupPrefab, transform);
            }
        }
    }

    public void SetPlaying(bool value)
    {
        playing = value;
        if (playing)
        {
            PlayAudio();
        }
        else
        {
            PauseAudio();
        }
    }

    private void PlayAudio()
    {
        playButton.SetActive(false);
        pauseButton.SetActive(true);
        source.Play();
        eventAudioPlay?.Invoke();
    }

    private void PauseAudio()
    {
        playButton.SetActive(true);
        pauseButton.SetActive(false);
        source.Pause();
        eventAudioPause?.Invoke();
    }

    public void ChangeAudioDistanceFromScale()
    {
        // For example, an x scale of 2 gives a max distance of 20.
        source.maxDistance = transform.localScale.x * 10f;
    }

    public void ToggleUniversal(bool value)
    {
        universalToggle.isOn = value;
        // Universal mode sets spatialBlend to 0, which is fully 2D, and hides the range sphere.
        // Otherwise the blend is 1, which is fully 3D.
        source.spatialBlend = value ? 0f : 1f;
        sphereRenderer.enabled = !value;
    }

    public bool IsPlaying()
    {
        return source.isPlaying;
    }

    private void Update()
    {
        if (!source.isPlaying) return;
        // A drop in playback time while playing means the clip wrapped around, so it counts as a
        // loop.
        if (source.time < lastTime) eventAudioLoop?.Invoke();
        lastTime = source.time;
    }

    private void OnDestroy()
    {
        if (source.clip)
        {
            // Destroys the clip created by the download along with this object.
            Destroy(source.clip);
        }

        source.clip = null;
    }

    public override object[] StreamWrite()
    {
        var data = base.StreamWrite();
        var newData = new object[data.Length + 2];
        data.CopyTo(newData, 0);
        var i = data.Length;
        newData[i++] = universalToggle.isOn;
        newData[i] = playing;
        return newData;
    }

    public override void StreamRead(object[] data)
    {
        base.StreamRead(data);
        // base.StreamRead applies the URL and MIME type only on the first call, but the flags
        // below are applied on every stream.
        if (data == null || data.Length <= 0) return;

        if (data.Length > 2 && (bool)data[2] != universalToggle.isOn)
        {
            ToggleUniversal((bool)data[2]);
        }

        if (data.Length <= 3) return;
        var isPlaying = (bool)data[3];
        // State changes only when it differs, so repeated streams do not fire the play or pause
        // events again.
        if (isPlaying != playing)
        {
            playing = isPlaying;
            if (playing)
            {
                PlayAudio();
            }
            else
            {
                PauseAudio();
            }
        }
    }
}
