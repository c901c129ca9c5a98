/*
 * Lets a grabbed marker paint square stamps into a whiteboard texture and repeat the strokes on
 * other clients over Photon. Grabbing or releasing requests ownership and broadcasts the held
 * state through the SetIsHeld telegram, and only the owner draws in Update. While the tip ray hits
 * the board, Draw stamps texels and collects stamp corners; when the ray stops hitting, those
 * points are packed into bytes and sent with the board's view ID as SyncTexture. Receivers unpack
 * them in DrawNetworked and redraw the same stamps and gap fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelegramSystem;
using UnityEngine;
using Photon.Pun;

public class whiteboardMarkerNetworked : MonoBehaviourPun, ILazyTelegram, IPunObservable
{
    /// <summary>
    /// Side of each square stamp in texels; colors is built from it in OnEnable, e.g. 5 gives 25
    /// colors.
    /// </summary>
    [SerializeField]
    private int penSize = 5;
    [SerializeField]
    private Autohand.Demo.XRHandControllerLink rightHandControllerLink;
    [SerializeField]
    private Autohand.Demo.XRHandControllerLink leftHandControllerLink;

    [SerializeField]
    private bool usesTriggerDraw;

    [SerializeField]
    private Transform tip;
    /// <summary>
    /// Used as the raycast length, taken from the tip's local Y scale.
    /// </summary>
    private float tipHeight;
    /// <summary>
    /// Stamp corners in texel coordinates for the current touch; sent and cleared when the tip
    /// leaves the board.
    /// </summary>
    private List<Vector2> CurrentPixels = new List<Vector2>();


    /// <summary>
    /// False on the first frame of a touch so no gap fill is drawn from an old lastTouchPos.
    /// </summary>
    private bool touchedLastFrame;
    private Autohand.Grabbable grabbableComponent;
    private Renderer tipRenderer;
    private Color[] colors;
    private RaycastHit touch;
    private whiteboard whiteboard;
    private Vector2 touchPos, lastTouchPos;
    private bool isHeld;
    /// <summary>
    /// Photon view ID of the touched board, sent with the points so receivers find the same board.
    /// </summary>
    private int BoardViewID;

    void OnEnable()
    {
        tipRenderer = tip.GetComponent<Renderer>();
        // SetPixels needs one color per texel of the block, so the tip's color is repeated
        // penSize*penSize times.
        colors = Enumerable.Repeat(tipRenderer.material.color, penSize * penSize).ToArray();
        tipHeight = tip.localScale.y;
        grabbableComponent = GetComponent<Autohand.Grabbable>();

        grabbableComponent.onGrab.AddListener(GrabMarker);
        grabbableComponent.onRelease.AddListener(ReleaseMarker);
    }
    private void GrabMarker(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        Debug.LogError("Grab start");
        // A non-owner drops its board reference so its first Draw after taking ownership finds the
        // board again by raycast.
        if (!photonView.IsMine)
        {
            this.whiteboard = null;
        }
        SetIsHeldNetworked(true);
    }
    private void ReleaseMarker(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        Debug.LogError("Grab End");
        SetIsHeldNetworked(false);
    }
    private void SetIsHeldNetworked(bool status)
    {
        Debug.LogError("Networked grab");
        // Ownership is requested because Update only draws where photonView.IsMine.
        photonView.RequestOwnership();
        // Sent to all clients, this one included, so every copy sets isHeld through SetIsHeld.
        photonView.SendTelegram("SetIsHeld", RpcTarget.All, status);
    }
    private void SetIsHeld(bool status)
    {
        Debug.LogError("Local Grab");
        isHeld = status;
    }

    private void SetIsTouching(bool status)
    {

    }
    /// <summary>
    /// Handler for the SetBoardID telegram; finds the board by its Photon view ID.
    /// </summary>
    private void SetBoardByID(int ID)
    {
        this.whiteboard = PhotonView.Find(ID).GetComponent<whiteboard>();
    }
    // Update is called once per frame
    void Update()
    {
        // isHeld is set on every client, so IsMine keeps drawing and sending to the owner alone.
        if (isHeld && photonView.IsMine)
        {
            Draw();
        }
    }

    /// <summary>
    /// Draw function
    /// Used for local draw
    /// </summary>
    private void Draw()
    {

        // The ray runs from the tip along the marker's up axis for only tipHeight, so the pen must
        // nearly touch the surface.
        if (Physics.Raycast(tip.position, transform.up, out touch, tipHeight))
        {
            // The board is cached on first hit and kept for the whole stroke;
            // GetComponentInChildren also finds it when the hit collider is on a parent.
            if (!this.whiteboard && touch.transform.gameObject.GetComponentInChildren<whiteboard>() != null)
            {
                this.whiteboard = touch.transform.gameObject.GetComponentInChildren<whiteboard>();
                Debug.LogError("FOUND " + this.whiteboard.gameObject.name);
                // Without a PhotonView the old BoardViewID is kept.
                if (this.whiteboard.GetComponent<PhotonView>())
                {
                    BoardViewID = this.whiteboard.GetComponent<PhotonView>().ViewID;
                }
            }
            if (!this.whiteboard)
            {//For board not found error
                return;
            }
            // textureCoord is the UV of the hit, 0 to 1, and Unity fills it only for MeshCollider
            // hits.
            touchPos = new Vector2(touch.textureCoord.x, touch.textureCoord.y);

            // UV scaled to texels and moved back by half the pen to centre the stamp; e.g. u 0.5
            // on a 1024-wide texture with pen 5 gives 512 - 2 = 510.
            var x = (int)(touchPos.x * this.whiteboard.textureSize.x - (penSize / 2));
            var y = (int)(touchPos.y * this.whiteboard.textureSize.y - (penSize / 2));

            //Control drawing of vertices out of the board
            if (y < 0 || x < 0 || y > this.whiteboard.textureSize.y - penSize || x > this.whiteboard.textureSize.x - penSize) return;
            //If touched last frame,i.e. not the first time of a new pen touch support

            if (touchedLastFrame)
            {
                // Only from the second touching frame on; the first frame just records
                // lastTouchPos.
                this.whiteboard.texture.SetPixels(x, y, penSize, penSize, colors);

                Vector2 newPoint = new Vector2(x, y);
                // Only stamp corners are kept; receivers rebuild the gap fill themselves.
                CurrentPixels.Add(newPoint);

                //Support drawing
                for (float f = 0.01f; f < 1f; f += 0.005f)
                {
                    // Gap fill: about 198 stamps along the line from the last point (f from 0.01
                    // below 1 in steps of 0.005), so fast strokes stay continuous.
                    var lerpX = (int)Mathf.Lerp(lastTouchPos.x, x, f);
                    var lerpY = (int)Mathf.Lerp(lastTouchPos.y, y, f);
                    if (lerpX > this.whiteboard.textureSize.x - penSize || lerpY > this.whiteboard.textureSize.y - penSize) return;
                    this.whiteboard.texture.SetPixels(lerpX, lerpY, penSize, penSize, colors);
                }
                // Uploads all of this frame's SetPixels changes to the GPU at once.
                this.whiteboard.texture.Apply();
            }

            // Set on every touching frame, the first included, so the next gap fill starts here.
            lastTouchPos = new Vector2(x, y);
            if (!touchedLastFrame)
            {

                touchedLastFrame = true;
            }

            // Returning here leaves the send block below for the frame the ray misses.
            return;
        }

        // Reached only on a miss; a cached board means a stroke just ended, so its points are sent
        // once and touch state reset for the next stroke.
        if ((bool)this.whiteboard)
        {
            byte[] Packet = SerializeVector2List(CurrentPixels);
            photonView.SendTelegram("SyncTexture", RpcTarget.All, Packet, BoardViewID);
            CurrentPixels.Clear();

            this.whiteboard = null;
            touchedLastFrame = false;
        }

    }

    /// <summary>
    /// Layout: Int32 count, then x and y as 4-byte floats per point, little-endian as BinaryWriter
    /// writes; e.g. 3 points give 4 + 3*8 = 28 bytes.
    /// </summary>
    byte[] SerializeVector2List(List<Vector2> list)
    {
        // Create a memory stream to hold the serialized data
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Write the number of vectors in the list
                writer.Write(list.Count);

                foreach (Vector2 vector in list)
                {
                    // Write the x and y components of the vector
                    writer.Write(vector.x);
                    writer.Write(vector.y);
                }
            }

            // Return the serialized byte array
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Returns an empty list for null, short or inconsistent data instead of throwing.
    /// </summary>
    List<Vector2> DeserializeVector2List(byte[] data)
    {
        List<Vector2> list = new List<Vector2>();
        if (data == null || data.Length < sizeof(int))
        {
            return list;
        }

        // Create a memory stream to read the serialized data
        using (MemoryStream stream = new MemoryStream(data))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Read the number of vectors in the list
                int count = reader.ReadInt32();
                // Count must fit the bytes left at 8 per point; e.g. 28 bytes allow at most 3, so
                // a larger or negative count is refused before reading.
                if (count < 0 || count > (data.Length - sizeof(int)) / (2 * sizeof(float)))
                {
                    return list;
                }

                for (int i = 0; i < count; i++)
                {
                    // Read the x and y components of the vector
                    float x = reader.ReadSingle();
                    float y = reader.ReadSingle();

                    // Create a new Vector2 and add it to the list
                    list.Add(new Vector2(x, y));
                }
            }

            // Return the deserialized list
            return list;
        }
    }

    /// <summary>
    /// Runs on every client through SyncTexture; the owner skips it since it drew the stroke
    /// locally.
    /// </summary>
    private void DrawNetworked(byte[] IncomingPoints, int BoardID)
    {
        if (!photonView.IsMine)
        {
            // The board comes from the ID sent with the points, since the receiver's marker is not
            // touching anything.
            this.whiteboard = PhotonView.Find(BoardID).GetComponent<whiteboard>();
            if (!this.whiteboard)
            {
                Debug.LogError("NO BOARD FOUND");
                return;
            }
            List<Vector2> AllVector2 = DeserializeVector2List(IncomingPoints);
            if (AllVector2.Count == 0)
            {
                return;
            }

            // Starting with the first point makes its gap fill a line of zero length.
            Vector2 previousPixel = AllVector2[0];
            foreach (var pixel in AllVector2)
            {
                // Points outside the stampable area are skipped, and an outside previous point is
                // replaced by the current one so no line is drawn from it.
                if (!IsInsideBoard(pixel.x, pixel.y))
                {
                    continue;
                }
                if (!IsInsideBoard(previousPixel.x, previousPixel.y))
                {
                    previousPixel = pixel;
                }
                this.whiteboard.texture.SetPixels((int)pixel.x, (int)pixel.y, penSize, penSize, colors);

                // Same gap fill as Draw so remote strokes match local ones.
                for (float f = 0.01f; f < 1f; f += 0.005f)
                {
                    var lerpX = (int)Mathf.Lerp(previousPixel.x, pixel.x, f);
                    var lerpY = (int)Mathf.Lerp(previousPixel.y, pixel.y, f);
                    if (lerpX < 0 || lerpY < 0 || lerpX > this.whiteboard.textureSize.x - penSize || lerpY > this.whiteboard.textureSize.y - penSize) return;
                    this.whiteboard.texture.SetPixels(lerpX, lerpY, penSize, penSize, colors);
                }
                previousPixel = new Vector2(pixel.x, pixel.y);
            }
            this.whiteboard.texture.Apply();
        }
    }
    /// <summary>
    /// A full stamp must fit: x from 0 to width - penSize, likewise y; NaN from unpacked bytes
    /// fails every check.
    /// </summary>
    private bool IsInsideBoard(float x, float y)
    {
        return !float.IsNaN(x) && !float.IsNaN(y)
            && x >= 0 && y >= 0
            && x <= this.whiteboard.textureSize.x - penSize
            && y <= this.whiteboard.textureSize.y - penSize;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }

    /// <summary>
    /// Binds telegram names to handlers on this photonView; names and argument order passed to
    /// SendTelegram, e.g. bytes then board ID for SyncTexture, must match.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("SetIsHeld", photonView, new Action<bool>(SetIsHeld));
        Telegram.Register("SetIsTouch", photonView, new Action<bool>(SetIsTouching));
        Telegram.Register("SetBoardID", photonView, new Action<int>(SetBoardByID));
        Telegram.Register("SyncTexture", photonView, new Action<byte[], int>(DrawNetworked));
    }
}
