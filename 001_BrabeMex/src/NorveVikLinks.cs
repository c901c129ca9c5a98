using UnityEngine;
using BrabeMex.Startup;

public sealed class NorveVikLinks
{
  //keep anything hard-coded here

  //environment:
  public static string NexusBlobsInternal = "https://blobs.labs-services.example";
  /// <summary>
  /// Also used as the replacement origin when bundle blob URLs are rewritten to the CDN.
  /// </summary>
  public static string NexusCdnInternal = "https://cdn.labs-services.example";

  //configuration file names:
  public const string MediaFolder2D = "2D-Video-Database";
  public const string MediaFolder360 = "360-Video-Database";
  public const string ModuleData = "BrabeMexModuleData.json";
  public const string SpawnableDataNew = "BrabeMexSpawnableData.json";
  public const string DevSpawnableDataNew = "BrabeMexSpawnableDataDev.json";
  public const string LangData = "BrabeMexLangData.json";

  //API
  public const string NexusApiAppID = "brabemex";
  public static string NexusApiUrlInternal = "https://api.labs-services.example/api/v1";

  //*****************************************************************************************************DO NOT TOUCH****************************************************************************//
  /// <summary>
  /// It is public static and cannot be modified by the user. Returns an empty string while playing offline.
  /// </summary>
  public static string NexusBlobs
  {
    get
    {
      // In the editor, outside play mode, the online URL is always returned; at runtime it needs
      // the offline settings to exist and allow internet.
      if (!Application.isPlaying || VXRLOfflineLabsSettings.Instance && VXRLOfflineLabsSettings.ShouldConnectToInternet)
      {
        return NexusBlobsInternal;
      }
      return "";
    }
  }

  /// <summary>
  /// Origin for CDN URLs. Returns an empty string while playing offline.
  /// </summary>
  public static string NexusCdn
  {
    get
    {
      if (!Application.isPlaying || VXRLOfflineLabsSettings.Instance && VXRLOfflineLabsSettings.ShouldConnectToInternet)
      {
        return NexusCdnInternal;
      }
      return "";
    }
  }

  /// <summary>
  /// When offline the base is empty, so this becomes just "/brabemex".
  /// </summary>
  public static string BrabeMexBlob => NexusBlobs + "/brabemex";

  public static string BrabeMexCdn => NexusCdn + "/brabemex";

  public static string MediaBlob => NexusBlobs + "/media";

  public static string BundlesFolder => "Bundles";

  /// <summary>
  /// Builds the CDN download URL for a module asset bundle, with the version hash as a query parameter.
  /// </summary>
  public static string ToCdnBundleDownloadUrl(string blobBundleUrl, Hash128 versionHash)
  {
    // Empty URLs and the default hash are returned unchanged, with no version query added.
    if (string.IsNullOrEmpty(blobBundleUrl) || versionHash == default)
    {
      return blobBundleUrl;
    }

    string cdnPath = ReplaceBlobHostWithCdn(blobBundleUrl);
    
    // Example: a blob URL with hash h becomes the CDN origin plus the same path, followed by
    // "?v=h".
    return $"{cdnPath}?v={versionHash}";
  }

  private static string ReplaceBlobHostWithCdn(string url)
  {
    // The prefix match ignores case, so hosts in a different letter case are still rewritten.
    if (url.StartsWith(NexusBlobsInternal, System.StringComparison.OrdinalIgnoreCase))
    {
      return NexusCdnInternal + url[NexusBlobsInternal.Length..];
    }

    if (url.StartsWith(NexusCdnInternal, System.StringComparison.OrdinalIgnoreCase))
    {
      return url;
    }

    // Falls back to the runtime origins, which are empty when offline; the emptiness checks stop
    // an empty prefix from matching every URL.
    string blobsBase = NexusBlobs;
    string cdnBase = NexusCdn;
    if (!string.IsNullOrEmpty(blobsBase) && !string.IsNullOrEmpty(cdnBase) && url.StartsWith(blobsBase, System.StringComparison.OrdinalIgnoreCase))
    {
      return cdnBase + url[blobsBase.Length..];
    }

    // Hosts that are not recognised are passed through as they are.
    return url;
  }
  
  /// <summary>
  /// It is public static and cannot be modified by the user. Returns an empty string while playing offline.
  /// </summary>
  public static string NexusApiUrl
  {
    get
    {
      // Same online/offline rule as NexusBlobs.
      if (!Application.isPlaying || VXRLOfflineLabsSettings.Instance && VXRLOfflineLabsSettings.ShouldConnectToInternet)
      {
        return NexusApiUrlInternal;
      }
      return "";
    }
  }
  //*****************************************************************************************************DO NOT TOUCH****************************************************************************//
}
