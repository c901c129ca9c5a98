/*
 * Forwards abort and clear-cache requests from UI buttons to VXRLDownloadState.Instance, passing
 * cacheBackButtonHack along to ClearCache.
 */
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class VXRLDownloadHandler : MonoBehaviour
{
  [SerializeField]
  private Button cacheButton;

  [SerializeField]
  private UnityEvent cacheBackButtonHack;

  private void Start()
  {
  }

  public void AbortDownload()
  {
    // The string identifies this caller to AbortCurrentDownload.
    VXRLDownloadState.Instance.AbortCurrentDownload("VXRLDownloadHandler.AbortDownload()");
  }

  public void ClearCache()
  {
    VXRLDownloadState.Instance.ClearCache(cacheBackButtonHack);
  }

  public void ToggleCacheButton(bool val)
  {
  }
}
