/*
 * Base for spawned objects that show a user-uploaded file. It syncs the file's URL and MIME type
 * through the bubble stream and downloads only after it confirms the file's owner. StreamRead
 * takes the first parameters it receives, pulls the owner ID from the URL path, and checks it
 * against every player in the room through TryStartDownload. OnPlayerEnteredRoom retries with each
 * newcomer until a match is found. Subclasses override StartDownload to fetch and show the
 * content.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CreatorSpace;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using BrabeMex.Misc;

public abstract class SpawnableUserFile : MonoBehaviourPunCallbacks, SelectionBubble.IPeer
{
    [SerializeField] private GameObject belongsToSomeoneElseObject;
    protected string UserFilePlayerID;
    protected string URL;
    protected string MimeType;
    private bool receivedDownloadParameters;
    private bool startedDownload;

    protected SelectionBubble.IPeer Peer => this;

    protected virtual void Start()
    {
        SelectionBubble.OnBubbleReady(gameObject, _ => { Peer.RegisterPeer(); });
    }

    public virtual void RegisterMessages()
    {
    }

    protected virtual async Task StartDownload(string fileURL, string mimeType)
    {
        await Awaitable.NextFrameAsync();
    }

    public virtual object[] StreamWrite()
    {
        // Both strings go through ApplyXor(90) here, and StreamRead applies the same call when
        // reading.
        return new object[] { URL.ApplyXor(90), MimeType.ApplyXor(90) };
    }

    public virtual void StreamRead(object[] data)
    {
        if (data == null || data.Length <= 0) return;

        // Only the first stream that carries data sets the parameters; later streams return here.
        if (receivedDownloadParameters) return;
        URL = ((string)data[0]).ApplyXor(90);
        MimeType = ((string)data[1]).ApplyXor(90);

        // For example, ".../usercontent/user-files/abc/xyz/file" gives UserFilePlayerID "xyz".
        // Without a match the ID is left empty, and TryStartDownload then never proceeds.
        var regex = Regex.Match(URL, UserFilePlayerIDRegExPattern);
        UserFilePlayerID = regex.Success
            ? regex.Groups[1].Value
            : "";
        receivedDownloadParameters = true;
        TryStartDownload(PhotonNetwork.PlayerList);
    }

    private void TryStartDownload(params Player[] playersToCheck)
    {
        if (!receivedDownloadParameters) return;
        if (startedDownload) return;
        if (string.IsNullOrEmpty(UserFilePlayerID)) return;
        // The owner matches if the bubble's original creator equals the ID, or if any checked
        // player has a "NexusID" custom property equal to it. The loop stops at the first match.
        var isPreviousCreator =
            Peer
                .GetBubble()
                .OriginalCreator
                .Item2
                .Equals(UserFilePlayerID);

        foreach (var player in playersToCheck)
        {
            if (isPreviousCreator) break;

            isPreviousCreator =
                player
                    .CustomProperties
                    .TryGetValue("NexusID", out var playerSubId) &&
                playerSubId.Equals(UserFilePlayerID);
        }

        if (belongsToSomeoneElseObject)
        {
            // The warning object stays visible while no owner match has been found.
            belongsToSomeoneElseObject.SetActive(!isPreviousCreator);
        }

        if (isPreviousCreator)
        {
            // The flag is set before the call so that later room joins can never start a second
            // download. The task is not awaited.
            startedDownload = true;
            StartDownload(fileURL: URL, mimeType: MimeType);
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (receivedDownloadParameters && !startedDownload)
        {
            TryStartDownload(newPlayer);
        }
    }

    public const string UserFilePlayerIDRegExPattern = "usercontent/user-files/[^/]+/([^/]+)";
}
