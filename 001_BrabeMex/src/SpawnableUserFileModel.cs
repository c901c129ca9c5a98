/*
 * Loads a user-uploaded 3D model with TriLib and places it under Parent once the base class
 * approves the download. LoadModelFromUri runs as a coroutine and calls OnLoad when the meshes are
 * ready, OnMaterialsLoad once the materials finish, OnProgress along the way, and OnError on
 * failure. OnLoad adds convex mesh colliders, reparents the model and resets its transform. A
 * later coroutine sets every material's smoothness to zero. OnDestroy stops a download that is
 * still running and removes the loaded model.
 */
using System.Collections;
using System.Threading.Tasks;
using CreatorSpace;
using TriLibCore;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SpawnableUserFileModel : SpawnableUserFile
{
    [SerializeField] private Material ModelMat;
    [SerializeField] private Transform Parent;
    [SerializeField] private SpriteRenderer loadingSprite;

    private GameObject LoadedModel;
    public bool GenerateCollider = true;
    /// <summary>
    /// Kept so OnDestroy can stop the loader coroutine.
    /// </summary>
    private Coroutine _downloadCoroutine;
    private readonly AssetLoaderOptions _assetLoaderOptions = null;
    private static readonly int Smoothness = Shader.PropertyToID("_Smoothness");

    protected override async Task StartDownload(string fileURL, string mimeType)
    {
        await base.StartDownload(fileURL, mimeType);
        var unityWebRequest = AssetDownloader.CreateWebRequest(fileURL);
        _downloadCoroutine = AssetDownloader.LoadModelFromUri(
            unityWebRequest,
            OnLoad,
            OnMaterialsLoad,
            OnProgress,
            OnError,
            // ReSharper disable once Unity.InefficientPropertyAccess
            Parent.gameObject,
            _assetLoaderOptions
        );
    }

    private void OnDestroy()
    {
        if (_downloadCoroutine != null)
        {
            StopCoroutine(_downloadCoroutine);
        }

        if (LoadedModel)
        {
            Destroy(LoadedModel);
        }
    }

    private void OnLoad(AssetLoaderContext assetLoaderContext)
    {
        Debug.Log("Model loaded.");

        if (!gameObject)
        {
            return;
        }

        LoadedModel = assetLoaderContext.RootGameObject;
        for (var i = 0; i < LoadedModel.transform.childCount; i++)
        {
            var child = LoadedModel.transform.GetChild(i);
            // Only direct children of the root get colliders, and only when GenerateCollider is
            // on; deeper meshes are skipped.
            if (!child.TryGetComponent<MeshFilter>(out var filter) || !GenerateCollider) continue;
            var meshCollider = child.gameObject.AddComponent<MeshCollider>();
            meshCollider.sharedMesh = filter.mesh;
            meshCollider.convex = true;
        }

        if (Parent)
        {
            // Reparents only when Parent is set. Position, rotation and scale are then reset
            // relative to whatever parent the model has.
            LoadedModel.transform.parent = Parent;
        }

        LoadedModel.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        LoadedModel.transform.localScale = Vector3.one;

        loadingSprite.enabled = false;
    }

    private void OnMaterialsLoad(AssetLoaderContext assetLoaderContext)
    {
        // ReSharper disable once UseNullPropagationWhenPossible
        if (!gameObject)
        {
            return;
        }

        Debug.Log("Materials loaded. Model fully loaded.");
        StartCoroutine(MatMatteRoutine(assetLoaderContext));
    }

    private IEnumerator MatMatteRoutine(AssetLoaderContext context)
    {
        // After three end-of-frame waits, sets smoothness to 0 on every material of every renderer
        // in the model. Materials without the property are skipped with a warning.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // renderer.materials returns per-renderer instances, so the imported shared materials are
        // left unchanged.
        foreach (var renderer in LoadedModel.GetComponentsInChildren<Renderer>())
        foreach (var material in renderer.materials)
        {
            if (!material.HasProperty(Smoothness))
            {
                Debug.LogWarning("Material does not have a '_Smoothness' property.");
                continue;
            }

            material.SetFloat(Smoothness, 0f);
        }
    }

    private void OnProgress(AssetLoaderContext assetLoaderContext, float progress)
    {
        // P formats the fraction as a percentage, so 0.5 prints as about 50%.
        Debug.Log($"Loading Model. Progress: {progress:P}");
    }

    private void OnError(IContextualizedError obj)
    {
        Debug.LogError($"An error occurred while loading your Model: {obj.GetInnerException()}");
        // On error, the backup prefab is added as a child of this object.
        Instantiate(CreatorRoomObjectSpawner.Instance.backupPrefab, transform);
    }
}
