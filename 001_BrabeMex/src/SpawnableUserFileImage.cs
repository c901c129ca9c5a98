/*
 * Shows a user-uploaded image as a sprite, sized so that its longest side spans two units and
 * placed with its top-left corner at the local origin. A cross sprite stays visible until the
 * image loads. If loading yields no sprite, both renderers are hidden and the backup prefab spawns
 * in their place.
 */
using System.Threading.Tasks;
using CreatorSpace;
using UnityEngine;

public class SpawnableUserFileImage : SpawnableUserFile
{
    public SpriteRenderer xSpriteRenderer;
    public SpriteRenderer dlSpriteRenderer;

    [Tooltip(
        "You can set the forward offset of the file. This can assist with Z-Fighting.")] [SerializeField]
    private float zOffset;

    protected override async Task StartDownload(string fileURL, string mimeType)
    {
        await base.StartDownload(fileURL, mimeType);
        dlSpriteRenderer.sprite = await VXRLMenuAssetRetriever.LoadSprite(fileURL, type: "spawnable");
        if (!dlSpriteRenderer.sprite)
        {
            dlSpriteRenderer.gameObject.SetActive(false);
            xSpriteRenderer.gameObject.SetActive(false);
            Instantiate(CreatorRoomObjectSpawner.Instance.backupPrefab, transform);
            return;
        }

        xSpriteRenderer.gameObject.SetActive(false);

        dlSpriteRenderer.size = new Vector2(dlSpriteRenderer.sprite.bounds.size.x,
            dlSpriteRenderer.sprite.bounds.size.y);

        // For example, with a starting scale of one, bounds of 4x2 give longestSide 2. The scale
        // halves to give a 2x1 sprite, and the position becomes (1, -0.5, zOffset).
        var longestSide = Mathf.Max(dlSpriteRenderer.sprite.bounds.size.x / 2f,
            dlSpriteRenderer.sprite.bounds.size.y / 2f);
        dlSpriteRenderer.transform.localScale /= longestSide;
        dlSpriteRenderer.transform.localPosition = new Vector3(
            dlSpriteRenderer.sprite.bounds.size.x / longestSide / 2f,
            -dlSpriteRenderer.sprite.bounds.size.y / longestSide / 2f,
            zOffset);
    }

    private void OnDestroy()
    {
        // The loaded sprite and its texture are destroyed together with this object.
        if (!dlSpriteRenderer.sprite) return;
        if (dlSpriteRenderer.sprite.texture)
            Destroy(dlSpriteRenderer.sprite.texture);

        Destroy(dlSpriteRenderer.sprite);
    }
}
