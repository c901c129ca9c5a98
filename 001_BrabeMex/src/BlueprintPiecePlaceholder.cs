/*
 * Keeps a list, without duplicates, of the pieces tagged Blueprint_Piece that overlap this
 * object's trigger, ignoring the object itself. The controller reads its count to block placement.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using Unity.XR.CoreUtils;
using UnityEngine;

[RequireComponent(typeof(BlueprintPiece))]
public class BlueprintPiecePlaceholder : MonoBehaviour
{
    public BlueprintPiece piece;

    public List<BlueprintPiece> collidingWith = new List<BlueprintPiece>();

    private void Start()
    {
        // This sibling piece is the one the controller moves and tints.
        piece = GetComponent<BlueprintPiece>();
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (!collider.CompareTag("Blueprint_Piece")) return;
        if(collider.gameObject == this.gameObject) return;

        collider.TryGetComponent(out BlueprintPiece other);

        if (collidingWith.Contains(other)) return;

        collidingWith.Add(other);
    }

    private void OnTriggerExit(Collider collider)
    {
        if (!collider.CompareTag("Blueprint_Piece")) return;
        if (collider.gameObject == this.gameObject) return;

        collider.TryGetComponent(out BlueprintPiece other);

        if (!collidingWith.Contains(other)) return;
        
        collidingWith.Remove(other);
    }
}
