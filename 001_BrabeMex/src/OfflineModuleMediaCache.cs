/*
 * Builds and reads an offline cache of a module's media files, keyed by a module version hash.
 * DownloadAndEncryptModuleMediaAsync canonicalizes each URL, derives a SHA-256 file name from its
 * identity key, downloads to a temp file, encrypts it with AES-CBC into the module's media folder,
 * and records it in a JSON manifest. ResolveOfflineMediaUrl repeats the same canonicalize,
 * identity and hash steps on a runtime URL to find the manifest entry. It then decrypts the blob
 * once into a "decrypted" folder and returns a file URI. Both paths must derive names identically,
 * or lookups miss and the caller falls back to the original URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;
using Object = UnityEngine.Object;

public static class OfflineModuleMediaCache
{
    /// <summary>
    /// Serialized by JsonUtility, so its fields stay public and of serializable types.
    /// </summary>
    [Serializable]
    public class OfflineMediaManifest
    {
        [Serializable]
        public class Entry
        {
            public string url;
            /// <summary>
            /// Uppercase hex SHA-256 of the identity key; it is both the lookup key and the base
            /// name of the ".enc" and decrypted files.
            /// </summary>
            public string urlHash;
            public string extension;
            /// <summary>
            /// Hash of the downloaded plaintext, taken before encryption.
            /// </summary>
            public string sha256Hex;
        }

        public List<Entry> entries = new List<Entry>();
    }

    // Placeholder key; supply the real 32-byte key.
    private static readonly byte[] AesKey = new byte[]
    {
        0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
        0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
        0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
        0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
    };

    private const string ManifestFileName = "manifest.json";
    private const string MediaFolderName = "Media";

    public static string GetModuleMediaDirectory(string moduleVersionHash)
    {
        // Layout is ModuleDirectory/Media/<moduleVersionHash>, so each module version has its own
        // folder for blobs, manifest and decrypted copies.
        return Path.Combine(OfflineModuleDownloadHandler.ModuleDirectory, MediaFolderName, moduleVersionHash);
    }

    public static string GetModuleManifestPath(string moduleVersionHash)
    {
        return Path.Combine(GetModuleMediaDirectory(moduleVersionHash), ManifestFileName);
    }

    /// <summary>
    /// Removes the whole version folder, including the manifest and any decrypted copies; errors
    /// are logged, not thrown.
    /// </summary>
    public static void DeleteModuleMedia(string moduleVersionHash)
    {
        try
        {
            string dir = GetModuleMediaDirectory(moduleVersionHash);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to delete offline media dir for {moduleVersionHash}: {e.Message}");
        }
    }

    private static string Sha256Hex(string input)
    {
        // A null string hashes the same as an empty one.
        if (input == null) input = "";
        return Sha256Hex(System.Text.Encoding.UTF8.GetBytes(input));
    }

    private static string Sha256Hex(byte[] input)
    {
        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(input);
            // BitConverter gives "AB-CD-..." and removing dashes leaves 64 uppercase hex
            // characters.
            return BitConverter.ToString(hash).Replace("-", "");
        }
    }

    private static string GetFileExtensionFromUrl(string url)
    {
        try
        {
            if (string.IsNullOrEmpty(url)) return ".dat";
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                string ext = Path.GetExtension(uri.AbsolutePath);
                return string.IsNullOrEmpty(ext) ? ".dat" : ext;
            }
        }
        catch { }
        return ".dat";
    }

    private static string GetUrlHashFileNameFromIdentity(string identityKey)
    {
        return Sha256Hex(identityKey ?? "");
    }

    /// <summary>
    /// Normalizes URL path segments so <see cref="Uri.AbsoluteUri"/> (UriBuilder) does not
    /// strip "%" encoding or reinterpret it inconsistently between cache and reader.
    /// </summary>
    private static string NormalizePathForIdentity(string path)
    {
        // Each non-empty segment is unescaped, then escaped again, so "b c" and "b%20c" both
        // become "b%20c". Empty segments from doubled or leading slashes are kept as they are.
        if (string.IsNullOrEmpty(path)) return "/";
        string[] segments = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.None);
        for (int i = 0; i < segments.Length; i++)
        {
            string seg = segments[i];
            if (string.IsNullOrEmpty(seg)) continue;
            seg = Uri.UnescapeDataString(seg);
            seg = Uri.EscapeDataString(seg);
            segments[i] = seg;
        }
        string joined = string.Join("/", segments);
        // Guarantees a leading slash so callers can TrimStart it uniformly.
        if (!joined.StartsWith("/", StringComparison.Ordinal))
            joined = "/" + joined;
        return joined;
    }

    /// <summary>
    /// Uniform encoding for http/https URLs using <see cref="Uri.AbsoluteUri"/>, with
    /// escaped path segments to avoid %25 round-tripping issues.
    /// </summary>
    private static string NormalizeAbsoluteHttpUrlForIdentity(string absoluteUrl)
    {
        // Non-absolute or non-http(s) input is returned only trimmed, without further
        // normalization.
        if (!Uri.TryCreate(absoluteUrl, UriKind.Absolute, out var abs))
            return absoluteUrl.Trim();
        if (abs.Scheme != Uri.UriSchemeHttp && abs.Scheme != Uri.UriSchemeHttps)
            return absoluteUrl.Trim();

        // Lowercases scheme and host and re-encodes the path. Query and port are carried over from
        // the parsed URI unchanged.
        var builder = new UriBuilder(abs)
        {
            Scheme = abs.Scheme.ToLowerInvariant(),
            Host = abs.Host.ToLowerInvariant(),
            Path = NormalizePathForIdentity(abs.AbsolutePath)
        };
        return builder.Uri.AbsoluteUri;
    }

    /// <param name="canonicalUrl">Result of <see cref="ToCanonicalMediaUrl"/>.</param>
    private static string IdentityKeyFromCanonicalUrl(string canonicalUrl)
    {
        // Blank input yields an empty key, which still hashes to a fixed file name.
        if (string.IsNullOrWhiteSpace(canonicalUrl)) return "";

        if (Uri.TryCreate(canonicalUrl, UriKind.Absolute, out var uri))
        {
            string normalizedPath = NormalizePathForIdentity(uri.AbsolutePath);
            // Keep only the stable suffix after "/brabemex/" so URLs on different hosts
            // that share the same blob path produce the same identity key.
            int vxrlIndex = normalizedPath.IndexOf(
                "/brabemex/",
                StringComparison.OrdinalIgnoreCase);
            // Only the first "/brabemex/" occurrence counts, matched case-insensitively. For
            // example, ".../brabemex/a/b%20c.mp4" gives the key "a/b%20c.mp4", whatever the host
            // is.
            if (vxrlIndex >= 0)
            {
                string suffix = normalizedPath.Substring(vxrlIndex + "/brabemex/".Length);
                return suffix;
            }
            // Paths without the marker use the whole normalized path minus its leading slash, so
            // the host is still ignored.
            return normalizedPath.TrimStart('/');
        }

        // Reached only when the canonical string is not an absolute URI.
        return canonicalUrl.Trim();
    }

    /// <summary>
    /// Maps the module's media URLs to one storage URL under
    /// <see cref="NorveVikLinks.NexusBlobsInternal"/>. Used to cache the same file once,
    /// even when different hosts or relative URLs refer to the same blob path.
    /// </summary>
    public static string ToCanonicalMediaUrl(string mediaUrlEntry)
    {
        // Returns null for blank input, and the download loop skips such entries.
        if (string.IsNullOrWhiteSpace(mediaUrlEntry)) return null;

        string s = mediaUrlEntry.Trim();

        if (Uri.TryCreate(s, UriKind.Absolute, out Uri abs) &&
            (abs.Scheme == Uri.UriSchemeHttp || abs.Scheme == Uri.UriSchemeHttps))
            return NormalizeAbsoluteHttpUrlForIdentity(s);

        // Leading slashes are stripped so "/a/b.mp4" and "a/b.mp4" produce the same relative part.
        while (s.StartsWith("/", StringComparison.Ordinal))
            s = s.Substring(1);

        string inner = NormalizePathForIdentity(s).TrimStart('/');
        // Relative entries are rooted under the blob base plus "/brabemex/", so "a/b.mp4" and
        // "/a/b.mp4" both become the same absolute URL and then the same identity key.
        string combined = NorveVikLinks.NexusBlobsInternal.TrimEnd('/') + "/brabemex/" + inner;
        // For example, "/a/b c.mp4" becomes "a/b%20c.mp4" and then <blob
        // base>/brabemex/a/b%20c.mp4, whose identity key is "a/b%20c.mp4".
        return NormalizeAbsoluteHttpUrlForIdentity(combined);
    }

    private static async Task<string> DownloadToTempFileAsync(string url, string tempPlainPath)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            // DownloadHandlerFile streams the body straight to disk instead of holding it in
            // memory.
            www.downloadHandler = new DownloadHandlerFile(tempPlainPath);
            var op = www.SendWebRequest();
            await op;

            // Any non-success result becomes an exception, which the per-item catch in the
            // download loop counts as one failure.
            if (www.result != UnityWebRequest.Result.Success)
                throw new Exception("Download failed for " + url + ": " + www.error);

            return tempPlainPath;
        }
    }

    private static string Sha256HexOfFile(string filePath)
    {
        using (FileStream fs = File.OpenRead(filePath))
        using (SHA256 sha = SHA256.Create())
        {
            return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "");
        }
    }

    /// <summary>
    /// Hashing runs on a thread-pool thread so large files don't block the calling frame.
    /// </summary>
    private static Task<string> Sha256HexOfFileAsync(string filePath)
    {
        return Task.Run(() => Sha256HexOfFile(filePath));
    }

    /// <summary>
    /// Output layout is 5 ASCII magic bytes, one byte with the IV length (16), the 16-byte IV, then
    /// the CBC ciphertext with PKCS7 padding. DecryptEncryptedBlobToFile expects exactly this
    /// layout.
    /// </summary>
    private static void EncryptFileToEncryptedBlob(string inputPlainPath, string outputEncryptedPath)
    {
        if (AesKey.Length != 32)
            throw new InvalidOperationException("AesKey must be 32 bytes.");

        using (Aes aes = Aes.Create())
        {
            aes.Key = AesKey;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // A fresh random IV per file is stored in the header, so the same plaintext encrypts
            // differently each time.
            aes.GenerateIV();

            byte[] iv = aes.IV;
            if (iv == null || iv.Length != 16)
                throw new InvalidOperationException("AES IV must be 16 bytes.");

            Directory.CreateDirectory(Path.GetDirectoryName(outputEncryptedPath));
            using (FileStream fsIn = File.OpenRead(inputPlainPath))
            using (FileStream fsOut = File.Create(outputEncryptedPath))
            {
                // Header: ["VXRM1"][1 byte ivLen][ivBytes]
                byte[] magic = System.Text.Encoding.ASCII.GetBytes("VXRM1");
                fsOut.Write(magic, 0, magic.Length);
                fsOut.WriteByte((byte)iv.Length);
                fsOut.Write(iv, 0, iv.Length);
                fsOut.Flush();

                using (CryptoStream cryptoStream = new CryptoStream(
                           fsOut,
                           aes.CreateEncryptor(),
                           CryptoStreamMode.Write))
                {
                    fsIn.CopyTo(cryptoStream);
                    // Writes the last padded block; without it the ciphertext would be truncated
                    // and decryption would fail on padding.
                    cryptoStream.FlushFinalBlock();
                }
            }
        }
    }

    private static Task EncryptFileToEncryptedBlobAsync(string inputPlainPath, string outputEncryptedPath)
    {
        return Task.Run(() =>
        {
            EncryptFileToEncryptedBlob(inputPlainPath, outputEncryptedPath);
        });
    }

    private static void DecryptEncryptedBlobToFile(string inputEncryptedPath, string outputPlainPath)
    {
        if (!File.Exists(inputEncryptedPath))
            throw new FileNotFoundException("Encrypted media not found.", inputEncryptedPath);

        Directory.CreateDirectory(Path.GetDirectoryName(outputPlainPath));
        using (FileStream fsIn = File.OpenRead(inputEncryptedPath))
        using (BinaryReader br = new BinaryReader(fsIn, System.Text.Encoding.UTF8, leaveOpen: true))
        {
            byte[] magic = br.ReadBytes("VXRM1".Length);
            string magicStr = System.Text.Encoding.ASCII.GetString(magic);
            if (magicStr != "VXRM1")
                throw new InvalidDataException("Invalid encrypted media header (magic mismatch).");

            int ivLen = br.ReadByte();
            // A truncated file returns fewer bytes than requested, which the length check below
            // rejects.
            byte[] iv = br.ReadBytes(ivLen);
            if (iv.Length != 16)
                throw new InvalidDataException("Invalid encrypted media header (iv length).");

            using (Aes aes = Aes.Create())
            {
                aes.Key = AesKey;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.IV = iv;

                using (FileStream fsOut = File.Create(outputPlainPath))
                using (CryptoStream cryptoStream = new CryptoStream(
                           fsIn,
                           aes.CreateDecryptor(),
                           CryptoStreamMode.Read))
                {
                    cryptoStream.CopyTo(fsOut);
                }
            }
        }
    }

    /// <summary>
    /// Any read or parse error yields null, which callers treat the same as having no cache.
    /// </summary>
    private static OfflineMediaManifest LoadManifest(string moduleVersionHash)
    {
        try
        {
            string path = GetModuleManifestPath(moduleVersionHash);
            if (!File.Exists(path)) return null;
            string json = File.ReadAllText(path);
            return JsonUtility.FromJson<OfflineMediaManifest>(json);
        }
        catch
        {
            return null;
        }
    }

    private static void SaveManifest(string moduleVersionHash, OfflineMediaManifest manifest)
    {
        Directory.CreateDirectory(GetModuleMediaDirectory(moduleVersionHash));
        string path = GetModuleManifestPath(moduleVersionHash);
        // Overwrites any previous manifest for this version.
        string json = JsonUtility.ToJson(manifest, false);
        File.WriteAllText(path, json);
    }

    /// <summary>
    /// Downloads the provided media URLs, encrypts them, stores them in the module directory,
    /// and writes a manifest so the runtime can map runtime URLs -> decrypted local file URLs.
    /// </summary>
    public static async Task<bool> DownloadAndEncryptModuleMediaAsync(
        string moduleVersionHash,
        IReadOnlyList<string> mediaUrls,
        Action<float, string> onProgress = null)
    {
        // False only for a missing version hash. An empty URL list returns true without touching
        // existing media.
        if (string.IsNullOrEmpty(moduleVersionHash)) return false;
        if (mediaUrls == null || mediaUrls.Count == 0) return true;

        // Each run rebuilds the cache from scratch, so entries from an earlier URL list do not
        // survive.
        DeleteModuleMedia(moduleVersionHash);

        string mediaDir = GetModuleMediaDirectory(moduleVersionHash);
        Directory.CreateDirectory(mediaDir);

        OfflineMediaManifest manifest = new OfflineMediaManifest();

        int successCount = 0;
        int failureCount = 0;
        int total = mediaUrls.Count;

        for (int i = 0; i < mediaUrls.Count; i++)
        {
            string url = ToCanonicalMediaUrl(mediaUrls[i]);
            // Entries that canonicalize to null are skipped without a progress report or frame
            // yield.
            if (!string.IsNullOrEmpty(url))
            {
                // Progress is i/total before each item. For example, with 3 URLs it reports 0,
                // 0.33 and 0.67, then 1 after the loop.
                onProgress?.Invoke(i / (float)total, $"Downloading media {i + 1}/{total}");

                string identityKey = IdentityKeyFromCanonicalUrl(url);
                string urlHash = GetUrlHashFileNameFromIdentity(identityKey);
                string extension = GetFileExtensionFromUrl(url);
                // Duplicate URLs that share an identity map to the same file, so a later download
                // overwrites the blob and the manifest gets another entry with the same hash.
                string encryptedPath = Path.Combine(mediaDir, urlHash + ".enc");

                // Temp files live outside the module folder, under the system temp path per
                // version hash.
                string tempDir = Path.Combine(Path.GetTempPath(), "vxrl_offline_media", moduleVersionHash);
                Directory.CreateDirectory(tempDir);
                string tempPlainPath = Path.Combine(tempDir, urlHash + extension);

                // A leftover temp file from an earlier run is removed so the download starts on an
                // empty path.
                if (File.Exists(tempPlainPath))
                {
                    try { File.Delete(tempPlainPath); } catch { }
                }

                try
                {
                    await DownloadToTempFileAsync(url, tempPlainPath);
                    string sha256Hex = await Sha256HexOfFileAsync(tempPlainPath);
                    await EncryptFileToEncryptedBlobAsync(tempPlainPath, encryptedPath);

                    // Delete temp after encryption
                    try { File.Delete(tempPlainPath); } catch { }

                    // The entry is added only after encryption succeeded, so the manifest never
                    // points at a blob that wasn't written.
                    manifest.entries.Add(new OfflineMediaManifest.Entry
                    {
                        url = url,
                        urlHash = urlHash,
                        extension = extension,
                        sha256Hex = sha256Hex
                    });
                    successCount++;
                }
                catch (Exception e)
                {
                    // If a single media item fails, we still save whatever we already cached.
                    Debug.LogError($"Failed to download/cache offline media url={url}: {e}");
                    failureCount++;
                }
                finally
                {
                    // Cleans up the plaintext even when download, hashing or encryption threw.
                    try
                    {
                        if (File.Exists(tempPlainPath))
                            File.Delete(tempPlainPath);
                    }
                    catch { }
                }

                // Yield one frame to keep UI responsive
                await Awaitable.NextFrameAsync();
            }
        }

        // Saved even if every item failed, leaving an empty manifest that the resolver treats as
        // no cache.
        SaveManifest(moduleVersionHash, manifest);
        onProgress?.Invoke(1f, $"Offline media cached ({successCount} success, {failureCount} failed)");
        if (failureCount > 0)
        {
            Debug.LogWarning($"Offline media caching completed with partial failures. module={moduleVersionHash}, success={successCount}, failed={failureCount}");
        }

        // Always treat media preparation as successful; partial failures are tolerated.
        return true;
    }

    /// <summary>
    /// Resolves a runtime media URL to an offline decrypted local file URL (file:///...)
    /// for the given module version.
    /// </summary>
    public static string ResolveOfflineMediaUrl(string moduleVersionHash, string originalUrl)
    {
        // Every fallback path returns the given URL unchanged, so callers can use the result
        // directly in both modes.
        if (string.IsNullOrEmpty(originalUrl)) return originalUrl;
        // Only offline mode uses the cache.
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet) return originalUrl;
        if (string.IsNullOrEmpty(moduleVersionHash)) return originalUrl;

        OfflineMediaManifest manifest = LoadManifest(moduleVersionHash);
        if (manifest?.entries == null || manifest.entries.Count == 0)
            return originalUrl;

        string canonical = ToCanonicalMediaUrl(originalUrl);
        string identityKey = IdentityKeyFromCanonicalUrl(canonical);
        string urlHash = GetUrlHashFileNameFromIdentity(identityKey);
        // The hash is recomputed with the same canonical, identity and hash steps used at download
        // time; the first matching entry wins.
        var entry = manifest.entries.FirstOrDefault(e => e.urlHash == urlHash);
        if (entry == null)
        {
            Debug.LogWarning(
                $"Offline media cache miss (no manifest entry) module={moduleVersionHash} url={originalUrl} canonical={canonical} identity={identityKey}");
            return originalUrl;
        }

        string mediaDir = GetModuleMediaDirectory(moduleVersionHash);
        string encPath = Path.Combine(mediaDir, urlHash + ".enc");
        if (!File.Exists(encPath))
        {
            Debug.LogWarning(
                $"Offline media cache miss (missing encrypted blob) module={moduleVersionHash} url={originalUrl} encPath={encPath}");
            return originalUrl;
        }

        // Entries without an extension decrypt to ".dat" files.
        string ext = entry.extension ?? ".dat";
        string tempDecryptedDir = Path.Combine(mediaDir, "decrypted");
        string outputPlainPath = Path.Combine(tempDecryptedDir, urlHash + ext);

        // Decryption happens once per file; later calls reuse the plaintext already in "decrypted"
        // until the version folder is deleted.
        if (!File.Exists(outputPlainPath))
        {
            try
            {
                DecryptEncryptedBlobToFile(encPath, outputPlainPath);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to decrypt offline media for {originalUrl}: {e.Message}");
                return originalUrl;
            }
        }

        // Return file URI so UnityWebRequest / VideoPlayer can consume it.
        return new Uri(outputPlainPath).AbsoluteUri;
    }

    /// <summary>
    /// Uses CurrentModule first and CurrentStoredModule as a fallback, and returns the input when
    /// there is no module or its version hash is default.
    /// </summary>
    public static string ResolveOfflineMediaUrlForCurrentModule(string originalUrl)
    {
        if (string.IsNullOrEmpty(originalUrl)) return originalUrl;

        VXRLModuleInfo module = VXRLDownloadState.Instance != null
            ? VXRLDownloadState.Instance.CurrentModule
            : null;

        if (module == null)
            module = VXRLDownloadState.Instance != null ? VXRLDownloadState.Instance.CurrentStoredModule : null;

        if (module == null || module.NexusVersionHash == default)
            return originalUrl;

        string canonical = ToCanonicalMediaUrl(originalUrl);
        // The URL is canonicalized before the call, so on a cache miss the caller gets the
        // canonical form instead of the string it passed in.
        return ResolveOfflineMediaUrl(module.NexusVersionHash.ToString(), canonical);
    }
}
