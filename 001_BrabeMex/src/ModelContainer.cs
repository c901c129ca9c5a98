/*
 * Downloads a 3D model from a URL with TriLib, places it under a parent transform and reports it
 * to listeners. Setup sends a "StartDownload" telegram through the PhotonView, and LazyRegister
 * binds that name to StartDownloadRPC, which stores the URL and name and starts the download.
 * TriLib then calls OnLoad once the model's objects exist, and later calls OnMaterialsLoad. OnLoad
 * adds convex colliders, grows the selection bubble's bounds and resets the model's local
 * transform, and OnMaterialsLoad sets smoothness to zero. An error destroys this object, and
 * OnDestroy then removes the loaded model as well.
 */
using System;
using System.IO;
using CreatorSpace;
using Photon.Pun;
using TelegramSystem;
using TMPro;
using TriLibCore;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class ModelContainer : MonoBehaviour, ILazyTelegram, IMediaContainer
{
    public bool GenerateCollider = true;
    
    public PhotonView photonView;
    public string fileURL;
    public string fileLocalPath;
    public string fileName;
    public TextMeshPro label;
    public string OriginalName;
    
    public SelectionBubble bubble;

    [SerializeField] private Material ModelMat;
    [SerializeField] private Transform Parent;
    
    public UnityEvent DownloadedEvent;
    public UnityEvent FailedDownloadEvent;
    

    public UnityEvent<MeshRenderer> SetModelEvent;
    public UnityEvent FailedSetModelEvent;

    
    private MemoryStream ModelStream;
    private GameObject LoadedModel;
    
    private Coroutine _downloadCoroutine;
    TriLibCore.AssetLoaderOptions _assetLoaderOptions;

    public string GetName()
    {
        return fileName;
    }

    public string GetPath()
    {
        return fileURL;
    }

    public string GetMediaType()
    {
        return null;
    }

    public void LazyRegister()
    {
        Telegram.Register("StartDownload", photonView, 
            new Action<string,string>(StartDownloadRPC));
    }

    public void Setup(string path, string name, string type)
    {
        // RpcTarget.AllBuffered is Photon's buffered target for every client, including this one,
        // so each client runs StartDownloadRPC and starts its own download of the same URL.
        photonView.SendTelegram("StartDownload", RpcTarget.AllBuffered, path, name);
    }

    void OnDestroy()
    {
        StopCoroutine(_downloadCoroutine);
        if (LoadedModel)
        {
            Destroy(LoadedModel);
        }
    }

    public void StartDownloadRPC(string path, string name)
    {
        fileURL = path;
        fileName = name;
        DownloadFileFromNexus(fileURL, fileName);
    }
    public void StartImport()
    {
        // Re-runs the download with the URL and name already stored, for example those set by an
        // earlier StartDownloadRPC.
        DownloadFileFromNexus(fileURL, fileName);
    }

    public void DownloadFileFromNexus(string url, string fileName)
    {
        var request = AssetDownloader.CreateWebRequest(
            url, AssetDownloader.HttpRequestMethod.Get, null, 2000);
        // The returned coroutine is kept so OnDestroy can stop a download still in progress;
        // Parent's GameObject is passed as the object TriLib places the loaded model under.
        this._downloadCoroutine = AssetDownloader.LoadModelFromUri(request,
            OnLoad, OnMaterialsLoad, OnProgress, OnError, this.Parent.gameObject,
            assetLoaderOptions: this._assetLoaderOptions);
    }

    private void OnError(IContextualizedError obj)
    {
        Debug.LogError($"An error occurred while loading your Model: {obj.GetInnerException()}");
        // Destroying the container on failure also triggers OnDestroy, which stops the coroutine
        // and removes any model already loaded.
        Destroy(gameObject);
    }

    private void OnProgress(AssetLoaderContext assetLoaderContext, float progress)
    {
        Debug.Log($"Loading Model. Progress: {progress:P}");
    }

    private void OnMaterialsLoad(AssetLoaderContext assetLoaderContext)
    {
        // Unity's destroyed-object check: a callback can still arrive after this container has
        // been destroyed, and then nothing is touched.
        if (!gameObject)
        {
            return;
        }
        Debug.Log("Materials loaded. Model fully loaded.");

        // Assumes OnLoad has already set LoadedModel; every renderer's materials are changed.
        foreach (var renderer in LoadedModel.GetComponentsInChildren<Renderer>())
        foreach (Material mat in renderer.materials)
        {
            if (mat != null)
            {
                // Smoothness is set to 0 only on materials whose shader exposes "_Smoothness"; the
                // others keep their loaded values and are only logged.
                if (mat.HasProperty("_Smoothness"))
                {
                    mat.SetFloat("_Smoothness", 0f);
                }
                else
                {
                    Debug.LogWarning("Material does not have a '_Smoothness' property.");
                }
            }
        }
    }

    private void OnLoad(AssetLoaderContext assetLoaderContext)
    {
        if (!gameObject)
        {
            return;
        }
        this.LoadedModel = assetLoaderContext.RootGameObject;
        MeshRenderer childMeshRenderer;
        // Only direct children of the model root are visited, so meshes nested deeper or sitting
        // on the root itself get no collider.
        for (var i = 0; i < this.LoadedModel.transform.childCount; i++)
        {
            var child = this.LoadedModel.transform.GetChild(i);
            if (child.TryGetComponent(out MeshFilter meshFilter))
            {
                if (GenerateCollider)
                {
                    MeshCollider meshCollider = child.gameObject.AddComponent<MeshCollider>();
                    meshCollider.sharedMesh = meshFilter.mesh;
                    // The collider uses the child's own mesh and is marked convex, so its shape is
                    // the convex hull of that mesh rather than the exact surface.
                    meshCollider.convex = true;
                }
            }
            
        }
        
        // childMeshRenderer is the first MeshRenderer on the root or its children; if there is
        // none, the event is given null.
        childMeshRenderer = LoadedModel.GetComponentInChildren<MeshRenderer>();
        if (childMeshRenderer != null)
        {
            bubble.Bounds.bounds.Encapsulate(childMeshRenderer.bounds);
        }
        
        if (this.Parent)
        {
            this.LoadedModel.transform.parent = this.Parent;
        }

        // Resetting the local transform after reparenting puts the model at Parent's origin,
        // aligned with it and at its unscaled size.
        this.LoadedModel.transform.localPosition = Vector3.zero;
        this.LoadedModel.transform.localRotation = Quaternion.identity;
        this.LoadedModel.transform.localScale = Vector3.one;
        
        // Listeners are told only after the model is parented and positioned; the label then shows
        // the name passed with the download.
        SetModelEvent.Invoke(childMeshRenderer);
        label.text = fileName;
    }
}
