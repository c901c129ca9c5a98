/*
 * A snippable paper piece: RecieveSnip notifies any OnSnipPieceDelegate subscriber with this
 * piece, then hides it; isReady is a plain flag that this class does not check.
 */
using UnityEngine;

public class IodinePaperPlaceholderPiece : MonoBehaviour
{
    public bool isReady { get; set; }
    public OnSnipPaperPiece OnSnipPieceDelegate;

    public void RecieveSnip()
    {
        OnSnipPieceDelegate?.Invoke(this);
        gameObject.SetActive(false);
    }
    

    public delegate void OnSnipPaperPiece(IodinePaperPlaceholderPiece pieceRef);
}
