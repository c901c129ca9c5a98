/*
 * Keeps SyncTexture.textureToSync pointing at the whiteboard's texture field, setting it in Start
 * and checking it again every LateUpdate.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(whiteboard))]
public class WhiteboardSyncLink : MonoBehaviour
{
    [SerializeField] private SyncTexture TextureSyncer;
    private Texture2D CurrentTexture;

    private whiteboard Board => GetComponent<whiteboard>();

    private void Start()
    {
        CurrentTexture = Board.texture;
        TextureSyncer.textureToSync = Board.texture;
    }

    private void LateUpdate()
    {
        // The Unity object bool is false for a missing or destroyed texture.
        if (!(bool)Board.texture)
            return;

        // This also covers the case where this Start ran before the board's Start created its
        // texture.
        if (TextureSyncer.textureToSync != Board.texture)
            TextureSyncer.textureToSync = Board.texture;
    }
}
