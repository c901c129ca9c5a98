/*
 * Shows a user-uploaded GIF on a mesh and keeps its current frame in step between peers. After the
 * base class clears the download, StartDownload decodes every frame into a texture with its delay,
 * hands them to the GIFPlayer, and renders the player's target texture through a new unlit
 * material. A failed request, a decode error or an empty file all spawn the backup prefab instead.
 * When the bubble is grabbed, the current frame index is sent as "send_frame", and receivers jump
 * to that frame through SetFrame.
 */
using System.Threading.Tasks;
using CreatorSpace;
using MG.GIF;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.GIF;

public class SpawnableUserFileGif : SpawnableUserFile
{
    [SerializeField] private SpriteRenderer xSpriteRenderer;
    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private GIFPlayer gifPlayer;
    [SerializeField] private Shader unlitShader;

    private Material mat;

    /// <summary>
    /// Replaces the base Start so it can also subscribe to GrabbedEvent, while still calling
    /// RegisterPeer.
    /// </summary>
    protected override void Start()
    {
        SelectionBubble.OnBubbleReady(gameObject, _ =>
        {
            Peer.RegisterPeer();
            Peer.GetBubble().GrabbedEvent += OnSelected;
        });
    }

    private void OnDestroy()
    {
        // Unsubscribes only if the bubble still exists at teardown.
        if (Peer == null || Peer.GetBubble() == null) return;
        Peer.GetBubble().GrabbedEvent -= OnSelected;
    }

    protected override async Task StartDownload(string fileURL, string mimeType)
    {
        await base.StartDownload(fileURL, mimeType);
        using (var www = UnityWebRequest.Get(fileURL))
        {
            var request = www.SendWebRequest();
            while (!request.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (www.result is UnityWebRequest.Result.Success)
            {
                var gifBytes = www.downloadHandler.data;
                var imgs = new System.Collections.Generic.List<Texture2D>();
                var delays = new System.Collections.Generic.List<float>();
                try
                {
                    using Decoder decoder = new(gifBytes);
                    var curImage = decoder.NextImage();
                    while (curImage != null)
                    {
                        var t = curImage.CreateTexture();
                        imgs.Add(t);
                        // The delay is treated as milliseconds, so 100 becomes 0.1 seconds.
                        var delay = curImage.Delay / 1000f;
                        delays.Add(delay);
                        curImage = decoder.NextImage();
                    }
                }
                catch
                {
                    meshRenderer.gameObject.SetActive(false);
                    xSpriteRenderer.gameObject.SetActive(false);
                    Instantiate(CreatorRoomObjectSpawner.Instance.backupPrefab, transform);
                    return;
                }

                // A file that decodes to no frames gets the same fallback.
                if (imgs.Count <= 0)
                {
                    meshRenderer.gameObject.SetActive(false);
                    xSpriteRenderer.gameObject.SetActive(false);
                    Instantiate(CreatorRoomObjectSpawner.Instance.backupPrefab, transform);
                    return;
                }

                gifPlayer.SetGIF(new GIF(imgs, delays));

                mat = new Material(unlitShader);
                mat.mainTexture = gifPlayer.targetTexture;
                // _Cull 0 is CullMode.Off, so the image shows from both sides.
                mat.SetInt("_Cull", 0);
                meshRenderer.material = mat;

                meshRenderer.gameObject.SetActive(true);
                xSpriteRenderer.gameObject.SetActive(false);

                var width = gifPlayer.targetTexture.width;
                var height = gifPlayer.targetTexture.height;
                var size = new Vector3(width, height, 1f);
                // Scales the mesh so its longest side spans 2 units. For example, 200x100 gives
                // longestSide 100 and a scale of (2, 1, 0.01).
                var longestSide = Mathf.Max(width / 2f,
                    height / 2f);
                meshRenderer.transform.localScale = size / longestSide;
            }
            else
            {
                meshRenderer.gameObject.SetActive(false);
                xSpriteRenderer.gameObject.SetActive(false);
                Instantiate(CreatorRoomObjectSpawner.Instance.backupPrefab, transform);
            }
        }
    }

    public override void RegisterMessages()
    {
        base.RegisterMessages();
        Peer.RegisterMessage("send_frame", new System.Action<int>(SetFrame));
    }

    private void SetFrame(int frame)
    {
        gifPlayer.SetFrame(frame);
    }

    private void OnSelected(SelectionBubble obj)
    {
        // Sending the frame on grab lets the other peers catch up to the grabber's frame.
        Peer.Send("send_frame", gifPlayer.CurrentFrame);
    }
}
