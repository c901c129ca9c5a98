/*
 * Asset describing one spawnable object: its menu text, thumbnail and page, its prefab and network
 * folder, and the mesh and scale for the placement preview.
 */
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "newSpawnable", menuName = "Utility/Spawnable")]
public class Spawnable : ScriptableObject
{
    [Header("Fabricator Screen & Spawnable Menu Information")]
    public string title;
    public string titleTranslationKey;
    public string page;
    /// <summary>
    /// Joined with the prefab name as "folder/name" when registering and instantiating over Photon.
    /// </summary>
    public string folder;
    [TextArea(2, 3)] public string desc;
    public string descTranslationKey;

    [Header("Object To Spawn")]
    public string directory;
    /// <summary>
    /// Its name is the lookup key in RoomSpawnList.list.
    /// </summary>
    public GameObject toCreate;
    public Vector3 offsetPos;
    public Vector3 offsetRot;

    [Header("Particles During Fabrication")]
    public Mesh toRender;
    /// <summary>
    /// Applied as the preview's local scale while placing.
    /// </summary>
    public Vector3 meshScale = Vector3.one;
    public Vector3 meshOffsetPos;
    public Vector3 meshOffsetRot;

    [Space] public string[] replicationData;

    [ShowAssetPreview(64, 64)]
    public Texture2D image;
}
