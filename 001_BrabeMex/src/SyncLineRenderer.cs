using Photon.Pun;
using System.Collections;
using TelegramSystem;
using UnityEngine;

/// <summary>
/// Mirrors a LineRenderer to other players. The owner sends colours and width once as buffered
/// telegrams, then streams the newest point every serialization tick, and remote copies append it.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class SyncLineRenderer : MonoBehaviourPun, IPunObservable, ILazyTelegram
{
    LineRenderer lineRenderer;

    void Awake()
    {
        lineRenderer  = GetComponent<LineRenderer>();
    }

    void OnEnable()
    {
        //If you don't wait for this recording will not start.
        StartCoroutine(SyncRoutine());
    }

    IEnumerator SyncRoutine() 
    {
        // OnEnable runs during instantiation, so waiting until the end of the frame means the
        // colours and width sent are the ones set on the renderer after spawning.
        yield return new WaitForEndOfFrame();
        ManualColorSet(lineRenderer.startColor, lineRenderer.endColor);
        ManualSetup(lineRenderer.widthMultiplier);
    }

    public void LazyRegister()
    {
        // These names must match the strings passed to SendTelegram below.
        Telegram.Register("SyncColor", photonView, new System.Action<float, float, float, float, bool>(SetColor_Network));
        Telegram.Register("SyncSetup", photonView, (System.Action<float>)SetSetup_Network);
    }

    public void ManualColorSet(Color StartColor, Color EndColor)
    {
        if(photonView.IsMine)
        {
            //Sends the start and end colors to everyone else (including us)
            photonView.SendTelegram("SyncColor", RpcTarget.AllBuffered, StartColor.r, StartColor.g, StartColor.b, StartColor.a, true);
            photonView.SendTelegram("SyncColor", RpcTarget.AllBuffered, EndColor.r, EndColor.g, EndColor.b, EndColor.a, false);
        }
    }

       public void ManualSetup(float Width)
    {
        if(photonView.IsMine)
        {
            photonView.SendTelegram("SyncSetup", RpcTarget.AllBuffered, Width);
        }
    }

    void SetColor_Network(float ColorR, float ColorG, float ColorB, float ColorA, bool StartColor)
    {
        //Return if we are the sender
        if (photonView.IsMine) return;

        Color newColor = new Vector4(ColorR, ColorG, ColorB, ColorA); //Make a Colour and then apply all the required values to it
        
        if(StartColor)
        {
            lineRenderer.startColor = newColor;
        }
        else
        {
            lineRenderer.endColor = newColor;
        }
    }

    void SetSetup_Network(float WidthMultiplier)
    {
        //Return if we are the sender
        if (photonView.IsMine) return;

        // A remote line starts with one slot, and the first streamed point fills it.
        lineRenderer.positionCount = 1;
        lineRenderer.widthMultiplier = WidthMultiplier;
    }

    public void Reparent_Network(int ParentID, Vector3 Offset)
    {
        GameObject newparent = PhotonView.Find(ParentID).gameObject;
        transform.parent = newparent.transform;
        transform.localPosition = Offset;
        transform.localRotation = Quaternion.identity;
    }

    //Alternative if all positions have been recorded already. Don't use this if you're recording a line as it happens, since it won't sync it until it's all set.
    void SyncFinalArray(Vector3[] FinalArray)
    {
        //Return if we are the sender
        if (photonView.IsMine) return;
        lineRenderer.SetPositions(FinalArray);
    }

    /// <summary>
    /// Makes the first received position overwrite slot 0 instead of appending, to match
    /// positionCount = 1 from setup.
    /// </summary>
    bool FirstPointSet = false;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
            if (stream.IsWriting)
            {
                // Only the latest point is sent. If two points were added between ticks, only the
                // second reaches the others.
                var lastIndex = lineRenderer.positionCount -1;
                var position = lineRenderer.GetPosition(lastIndex);
                stream.SendNext(position);
            }
            else
            {
                var position = (Vector3)stream.ReceiveNext();

                if (!FirstPointSet)
                {
                lineRenderer.SetPosition(0,position);
                FirstPointSet = true;
                return;
                }

                // The owner keeps resending the same last point between strokes. Without this,
                // every tick would append a duplicate vertex.
                if(position == lineRenderer.GetPosition(lineRenderer.positionCount-1)) return;

                lineRenderer.positionCount += 1;
                var idx = lineRenderer.positionCount - 1;
                lineRenderer.SetPosition(idx,position);
            }
    }
}
