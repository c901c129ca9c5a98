/*
 * Represents one user file from a Nexus listing and lazily fetches its download URL, contents and
 * last-modified time, caching each on the instance. GetURL calls the Nexus file endpoint and keeps
 * the Location of its 307 reply. GetFile and GetLastModified both go through GetURL and then call
 * that URL, GetFile with a GET for the bytes and GetLastModified with a HEAD. Either request
 * captures the Last-Modified header. Failures come back as an empty string, an empty array or null
 * rather than exceptions, and are not cached, so a later call tries again.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;

[Serializable]
public class VXRUserFile
{
    public VXRUserFile()
    {
        id = "";
        name = "";
        mime_type = "";
        modified = "";
        _url = "";
        // An empty array means not downloaded yet; only a non-empty array counts as cached.
        _data = new byte[0];
    }
    
    public string name;
    public string id;
    public string mime_type;
    public string modified;
    
    public string sourceFolder;

    private string _url;        // Azure file SAS URL(s)
    private byte[] _data;
    /// <summary>
    /// Stays null until a Last-Modified header parses; a later failed parse keeps the earlier
    /// value.
    /// </summary>
    private DateTime? _lastModifiedUtc;

    public DateTime? LastModifiedUtc => _lastModifiedUtc;

    // Make async to not block main thread
    // Gets SAS url from Azure file
    public async Task<string> GetURL()
    {
        if (!VXRAccount.Instance.IsLoggedIn || String.IsNullOrEmpty(id) || string.IsNullOrEmpty(mime_type))
        {
            return "";
        }
        
        // Once set, the URL is returned on every later call without a request.
        if (!string.IsNullOrEmpty(_url))
        {
            return _url;
        }

        // Attempt to get Nexus URL
        string nexusUrl = $"{NorveVikLinks.NexusApiUrl}/files/{id}";
        using UnityWebRequest nexusRequest = UnityWebRequest.Get(nexusUrl);
        nexusRequest.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
        // With redirects off, the 307 reply itself arrives here so its Location header can be read
        // instead of being followed.
        nexusRequest.redirectLimit = 0;
        
        var nexusAsyncOperation = nexusRequest.SendWebRequest();

        while (!nexusAsyncOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }
        
        // Check for the specific redirect response code (307 Temporary Redirect)
        if (nexusRequest.responseCode != 307)
        {
            Debug.Log("Couldn't get Azure URL at all");
            return "";
        }

        // Extract the redirect URL from the response headers
        if (!nexusRequest.GetResponseHeaders().ContainsKey("Location"))
        {
            Debug.LogError($"No 'Location' header found in response for File{name}");
            return "";
        }
        
        var azureUrl = nexusRequest.GetResponseHeaders()["Location"];
        if (string.IsNullOrEmpty(azureUrl))
        {
            Debug.LogError($"Azure URL is empty for File {name}");
            return "";
        }
        
        _url = azureUrl;
        return _url;
    }

    public async Task<DateTime?> GetLastModified()
    {
        // This also returns a time captured earlier by GetFile, with no request.
        if (_lastModifiedUtc.HasValue)
        {
            return _lastModifiedUtc;
        }

        string azureUrl = await GetURL();
        if (string.IsNullOrEmpty(azureUrl))
        {
            return null;
        }

        // HEAD fetches only the headers from the resolved URL, so the body isn't downloaded.
        var headRequest = UnityWebRequest.Head(azureUrl);
        var headAsyncOperation = headRequest.SendWebRequest();

        while (!headAsyncOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }

        if (headRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"Error fetching Last-Modified for File {name}: {headRequest.error}");
            return null;
        }

        TryCaptureLastModified(headRequest.GetResponseHeader("Last-Modified"));
        return _lastModifiedUtc;
    }

    public async Task<byte[]> GetFile()
    {
        if (!VXRAccount.Instance.IsLoggedIn || string.IsNullOrEmpty(id) || string.IsNullOrEmpty(mime_type))
        {
            return new byte[0];
        }
        
        // A file whose download came back empty is requested again on each call.
        if (_data != null && _data.Length >0)
        {
            return _data;
        }
        
        string azureUrl = await GetURL();
        if (string.IsNullOrEmpty(azureUrl))
        {
            return new byte[0];
        }
        
        using UnityWebRequest azureRequest = UnityWebRequest.Get(azureUrl);
        azureRequest.SetRequestHeader("Content-Type", mime_type);
        
        var azureAsyncOperation = azureRequest.SendWebRequest();

        while (!azureAsyncOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }

        if (azureRequest.result == UnityWebRequest.Result.ConnectionError ||
            azureRequest.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError($"Error with Azure request for File {name}: {azureRequest.error}");
            return new byte[0];
        }
        
        // Capturing the date here means a later GetLastModified needs no HEAD request.
        TryCaptureLastModified(azureRequest.GetResponseHeader("Last-Modified"));
        _data = azureRequest.downloadHandler.data;
        
        return _data;
    }

    private void TryCaptureLastModified(string lastModifiedHeader)
    {
        if (string.IsNullOrEmpty(lastModifiedHeader))
            return;

        // The "r" pattern is the RFC 1123 form that HTTP date headers use; AssumeUniversal with
        // AdjustToUniversal keeps the result in UTC.
        if (DateTime.TryParseExact(
            lastModifiedHeader,
            "r",
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out var parsed))
        {
            _lastModifiedUtc = parsed;
            return;
        }

        // A looser fallback for other date shapes; if both parses fail, the field is left as it
        // was.
        if (DateTime.TryParse(
            lastModifiedHeader,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out parsed))
        {
            _lastModifiedUtc = parsed;
        }
    }
}
