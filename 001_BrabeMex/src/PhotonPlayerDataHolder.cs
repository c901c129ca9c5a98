/*
 * Keeps a static cache of the local player's session data and mirrors it into Photon custom player
 * properties so other clients can read it. ResetPlayerData rebuilds the cache from the VXRAccount
 * login state, and GetFullPlayerData turns the cache into a Hashtable of every key. SetPlayerData
 * pushes a single key to Photon once MayWritePlayerProperty approves it, then updates the cache
 * through InternalSetLocal when the target is the local player. Readers use GetLocalPlayerData or
 * GetLocalPlayerBoolData, which take IsMuted and IsCoHost from live Photon properties when present
 * and every other key from the cache. The string keys must match across the read switch, the write
 * switch and the Hashtable, or that key is skipped without any error.
 */
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using BrabeMex.Startup;

/// <summary>
/// This class is responsible for holding all data for the local player which should be broadcast to other players in the session.
///
/// This class also holds our player's Photon properites
/// </summary>
public static class PhotonPlayerDataHolder
{
    // Example Player Custom Property Value and key, initialized here when local player is created
    private static PhotonPlayerData _playerData = new();
    
    /// <summary>
    /// Returns the cached value for a key, typed as T. An empty or null key, an unknown key, or a
    /// stored value of another type all yield defaultValue. For example,
    /// GetLocalPlayerData&lt;string&gt;("Can3DPen") returns defaultValue because the stored bool is
    /// not a string, while GetLocalPlayerData&lt;bool&gt;("Can3DPen") returns the cached flag.
    /// </summary>
    public static T GetLocalPlayerData<T>(string property, T defaultValue = default)
    {
        if (string.IsNullOrEmpty(property))
        {
            return defaultValue;
        }

        // Stays null for keys with no case below, such as the ForcedPose keys, and a null never
        // passes the type test at the end, so those keys return defaultValue.
        object o = null;

        // easily add new variables to PhotonPlayerData and just retrieve it here
        // if we want to store much more data later, we can create another class to store it
        switch (property)
        {
            case PlayerProperty.NexusID: o = _playerData.NexusID; break;
            case PlayerProperty.Username: o = _playerData.Username; break;
            case PlayerProperty.ProfilePicture: o = _playerData.ProfilePicture; break;
            case PlayerProperty.Role: o = _playerData.Role; break;
            case PlayerProperty.RoleKey: o = _playerData.RoleKey; break;
            case PlayerProperty.Organization: o = _playerData.Organization; break;
            // IsCoHost and IsMuted go through the live-first getters rather than the cache, so
            // they report what Photon currently holds for the local player.
            case PlayerProperty.IsCoHost: o = GetLocalIsCoHost(); break;
            case PlayerProperty.IsMuted: o = GetLocalIsMuted(); break;
            case "Can3DPen": o = _playerData.Can3DPen; break;
            case "CanSpawnableSpawn": o = _playerData.CanSpawnableSpawn; break;
            case "CanSpawnableUse": o = _playerData.CanSpawnableUse; break;
            case "CanUnmute": o = _playerData.CanUnmute; break;
            case "Is3DVoice": o = _playerData.Is3DVoice; break;
            case "IsMovementFrozen": o = _playerData.IsMovementFrozen; break;
        }

        // we can handle when the object dosen't match our type
        return o is T typedValue ? typedValue : defaultValue;
    }

    /// <summary>
    /// Builds a new Hashtable on every call, so callers can change it without touching the cache.
    /// It holds every cached value plus the four pose keys set to null. IsCoHost and IsMuted are
    /// taken straight from the cache here, not from the live getters.
    /// </summary>
    public static Hashtable GetFullPlayerData()
    {
        Hashtable data = new()
        {
            { PlayerProperty.NexusID, _playerData.NexusID },
            { PlayerProperty.Username, _playerData.Username },
            { PlayerProperty.ProfilePicture, _playerData.ProfilePicture },
            { PlayerProperty.Role, _playerData.Role },
            { PlayerProperty.RoleKey, _playerData.RoleKey },
            { PlayerProperty.Organization, _playerData.Organization },
            { PlayerProperty.IsCoHost, _playerData.IsCoHost },
            { PlayerProperty.IsMuted, _playerData.IsMuted },
            { "Can3DPen", _playerData.Can3DPen },
            { "CanSpawnableSpawn", _playerData.CanSpawnableSpawn},
            { "CanSpawnableUse", _playerData.CanSpawnableUse },
            { "CanUnmute", _playerData.CanUnmute },
            { "Is3DVoice", _playerData.Is3DVoice },
            { "IsMovementFrozen", _playerData.IsMovementFrozen },
            // These keys are not directly set by the player and should not be included in the declaration of _playerData
            { "ForcedPosePos", null },
            { "ForcedPoseRot", null },
            { "ForcedPoseSeq", null },
            { "IgnorePoseStreamUntil", null }
        };
        return data;
    }

    /// <summary>
    /// <para>
    /// Sets a Photon Custom Player Property on <paramref name="targetPlayer"/>.
    /// By default this method sets the property on the local player, but if another player needs to update (IsMuted, IsCoHost, etc.) this can be used
    /// </para>
    /// </summary>
    /// <param name="targetPlayer">Player to set the property on, default is the local player</param>
    /// <param name="property">A const string, use one defined in PlayerProperty class</param>
    /// <param name="value">The value we want to upload onto the server, make sure it's the correct type!</param>
    public static void SetPlayerData(Photon.Realtime.Player targetPlayer, string property, object value)
    {
        // A null target is ignored without logging.
        if (targetPlayer == null)
        {
            return;
        }

        // Permission is checked before anything is sent, so a refused write changes neither Photon
        // nor the local cache.
        if (!MayWritePlayerProperty(targetPlayer, property))
        {
            Debug.LogWarning($"[PhotonPlayerDataHolder] Blocked unauthorized write of \"{property}\" on actor {targetPlayer.ActorNumber}.");
            return;
        }

        // Only this one key is sent; other custom properties already on the player are left in
        // place.
        Hashtable photonData = new()
        {
            { property, value }
        };

        // Send the change to ALL other clients
        targetPlayer.SetCustomProperties(photonData);

        // Sync our local cache if we changed our own properties
        if (targetPlayer.IsLocal)
        {
            // Runs after the send. InternalSetLocal drops a value whose type does not match the
            // field, so the string "true" for Can3DPen reaches Photon but leaves the cached bool
            // unchanged. Keys without a cache field, such as the ForcedPose keys, are only sent.
            InternalSetLocal(property, value);
        }
    }

    /// <summary>
    /// MasterClient, host (IsCoHost), or own player object may write standard custom properties.
    /// Only the MasterClient may change IsCoHost.
    /// Enforcement is skipped when not in a room or offline.
    /// </summary>
    public static bool MayWritePlayerProperty(Photon.Realtime.Player targetPlayer, string property)
    {
        // The checks run in order and the first match decides. Example, in a room as a client that
        // is neither master nor co-host: writing "CanUnmute" on yourself passes at the last step,
        // and writing it on another player fails. Writing "IsCoHost" fails at the co-host-key
        // check, even on yourself.
        if (targetPlayer == null || string.IsNullOrEmpty(property))
        {
            return false;
        }

        // Outside a room or in offline mode there is no shared session, so every write is allowed.
        if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
        {
            return true;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            return true;
        }

        // This is checked before the co-host test, so a co-host cannot grant or revoke co-host
        // status. Only the master client, handled above, reaches true for this key.
        if (property == PlayerProperty.IsCoHost)
        {
            return false;
        }

        // A local co-host may write any other key on any player, including the pose keys below.
        if (GetLocalIsCoHost())
        {
            return true;
        }

        // Only the host or a co-host may write ForcedPose* and IgnorePoseStreamUntil.
        if (property == "ForcedPosePos" ||
            property == "ForcedPoseRot" ||
            property == "ForcedPoseSeq" ||
            property == "IgnorePoseStreamUntil")
        {
            return false;
        }

        // Everyone else may write only their own properties.
        return targetPlayer.IsLocal;
    }

    /// <summary>
    /// True when the local player is the master client or a co-host.
    /// </summary>
    public static bool IsLocalHostOrCoHost()
    {
        return PhotonNetwork.IsMasterClient || GetLocalIsCoHost();
    }

    /// <summary>
    /// True only when the player's properties hold IsCoHost as a boxed true. A missing key, a
    /// non-bool value or a null player all give false, and the local cache is never consulted, even
    /// for the local player.
    /// </summary>
    public static bool IsPlayerCoHost(Photon.Realtime.Player player)
    {
        return player != null &&
               player.CustomProperties != null &&
               player.CustomProperties.TryGetValue(PlayerProperty.IsCoHost, out object v) &&
               v is bool b &&
               b;
    }

    /// <summary>
    /// The master client counts as host whether or not it carries the IsCoHost property.
    /// </summary>
    public static bool IsPlayerHostOrCoHost(Photon.Realtime.Player player)
    {
        return player != null && (player.IsMasterClient || IsPlayerCoHost(player));
    }

    /// <summary>
    /// Writes one value into the cache by key. The key is read as a string, so a non-string key or
    /// an unknown one changes nothing.
    /// </summary>
    public static void InternalSetLocal(object key, object value)
    {
        // easily add new variables to PhotonPlayerData and just change it here
        switch (key as string)
        {
            case PlayerProperty.NexusID: SetLocalPlayerData(value, ref _playerData.NexusID); break;
            case PlayerProperty.Username: SetLocalPlayerData(value, ref _playerData.Username); break;
            case PlayerProperty.ProfilePicture: SetLocalPlayerData(value, ref _playerData.ProfilePicture); break;
            case PlayerProperty.Role: SetLocalPlayerData(value, ref _playerData.Role); break;
            case PlayerProperty.RoleKey: SetLocalPlayerData(value, ref _playerData.RoleKey); break;
            case PlayerProperty.Organization: SetLocalPlayerData(value, ref _playerData.Organization); break;
            case PlayerProperty.IsCoHost: SetLocalPlayerData(value, ref _playerData.IsCoHost); break;
            case PlayerProperty.IsMuted: SetLocalPlayerData(value, ref _playerData.IsMuted); break;
            case "Can3DPen": SetLocalPlayerData(value, ref _playerData.Can3DPen); break;
            case "CanSpawnableSpawn": SetLocalPlayerData(value, ref _playerData.CanSpawnableSpawn); break;
            case "CanSpawnableUse": SetLocalPlayerData(value, ref _playerData.CanSpawnableUse); break;
            case "CanUnmute": SetLocalPlayerData(value, ref _playerData.CanUnmute); break;
            case "Is3DVoice": SetLocalPlayerData(value, ref _playerData.Is3DVoice); break;
            case "IsMovementFrozen": SetLocalPlayerData(value, ref _playerData.IsMovementFrozen); break;
        }
    }

    /// <summary>
    /// Replaces the whole cache with values derived from the current VXRAccount state and default
    /// permission flags. It then pushes IsCoHost false to Photon so the live property matches the
    /// fresh cache. IsMuted is not set in the initializer, so it takes the class default of false.
    /// </summary>
    public static void ResetPlayerData()
    {
        // initialize to default or null values
        var nexusID = VXRAccount.NexusUserId;
        // Username is the part of the account email before the first '@'. An email without '@' is
        // used whole, and a logged-out player gets an empty name.
        string username = VXRAccount.Instance.IsLoggedIn ? VXRAccount.Instance.accountInfo.email.Split('@')[0] : "";
        var profilePicture = VXRAccount.Instance.IsLoggedIn ? VXRAccount.Instance.accountInfo.pfp : "";
        string role;
        string roleKey;

        // Role text is built only for a logged-in, non-demo account with a non-empty role; the
        // non-empty check keeps accRole[0] below in range.
        if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount &&
            VXRAccount.Instance.accountInfo != null && !string.IsNullOrEmpty(VXRAccount.Instance.accountInfo.role))
        {
            string accRole = VXRAccount.Instance.accountInfo.role;
            // Example: role "site-admin" gives roleKey "vxrlmenu_nexusrole_site_admin" and Role
            // "Site-admin". Only the first character is upper-cased; the rest is kept as given.
            roleKey = "vxrlmenu_nexusrole_" + accRole.Replace('-', '_').ToLower();
            role = char.ToUpper(accRole[0]) + accRole.Substring(1);
        }
        else if (VXRAccount.Instance.IsLoggedInDemoAccount)
        {
            // The demo check comes after the real-account case, so a demo account lands here
            // whether or not it carries a role.
            role = "Demo";
            roleKey = "common_demo";
        }
        else
        {
            // Logged-out players, and logged-in non-demo accounts with no role, fall back to
            // Guest.
            role = "Guest";
            roleKey = "common_guest";
        }
        // Logged-in players with no current group show "N/A"; logged-out players get an empty
        // string.
        var organization = VXRAccount.Instance.IsLoggedIn ? (VXRAccount.Instance.accountInfo.current_group != null ? VXRAccount.Instance.accountInfo.current_group.name : "N/A") : "";
        // Permission flags start open (pen, spawning and unmuting allowed), while co-host, 3D
        // voice and movement freeze start off.
        bool isCoHost = false;
        bool can3DPen = true;
        bool canSpawnableSpawn = true;
        bool canSpawnableUse = true;
        bool canUnmute = true;
        bool is3DVoice = false;
        bool isMovementFrozen = false;
        
        _playerData = new PhotonPlayerData()
        {
            NexusID = nexusID,
            Username = username,
            ProfilePicture = profilePicture,
            Role = role,
            RoleKey = roleKey,
            Organization = organization,
            IsCoHost = isCoHost,
            Can3DPen = can3DPen,
            CanSpawnableSpawn = canSpawnableSpawn,
            CanSpawnableUse = canSpawnableUse,
            CanUnmute = canUnmute,
            Is3DVoice = is3DVoice,
            IsMovementFrozen = isMovementFrozen
        };
        ClearLocalCoHostCustomProperty();
    }

    /// <summary>
    /// Its field defaults match what ResetPlayerData assigns, so a cache that is never reset still
    /// reports open permissions and empty strings. These are fields rather than properties because
    /// InternalSetLocal passes them by ref.
    /// </summary>
    public class PhotonPlayerData
    {
        public string NexusID = "";
        public string Username = "";
        public string ProfilePicture = "";
        public string Role = "";
        public string RoleKey = "";
        public string Organization = "";
        public bool IsCoHost;
        public bool Can3DPen = true;
        public bool CanSpawnableSpawn = true;
        public bool CanSpawnableUse = true;
        public bool CanUnmute = true;
        public bool Is3DVoice;
        public bool IsMuted;
        public bool IsMovementFrozen;
    }

    /// <summary>
    /// Called when this client has left a co-host room and is back in LobbyMenu before LoadLobbyAsync.
    /// The next room must grant IsCoHost again; do not carry it across the lobby cycle.
    /// </summary>
    public static void ClearCoHostOnReturnToLobby()
    {
        // Clears both the cache and the live property, so GetLocalIsCoHost reports false whether
        // or not a room is joined.
        _playerData.IsCoHost = false;
        ClearLocalCoHostCustomProperty();
    }

    private static void ClearLocalCoHostCustomProperty()
    {
        // With no local player object nothing is sent, and only the cache carries the false value.
        Photon.Realtime.Player lp = PhotonNetwork.LocalPlayer;
        if (lp == null)
        {
            return;
        }
        lp.SetCustomProperties(new Hashtable { { PlayerProperty.IsCoHost, false } });
    }

    /// <summary>
    /// Assigns value only when it already has type T, with no conversion and no error. A mismatched
    /// value leaves the field unchanged, and so does null, because null never matches the type
    /// pattern; a string field therefore cannot be cleared to null this way.
    /// </summary>
    internal static void SetLocalPlayerData<T>(object value, ref T dataField)
    {
        // we can handle when the object dosen't match our type
        if (value is T property)
        {
            dataField = property;
        }
    }
    
    /// <summary>Prefer live Photon state; falls back to cache when not available.</summary>
    public static bool GetLocalIsMuted()
    {
        // Reads the live IsMuted property even outside a room. The cache is used only when the key
        // is missing or is not a bool.
        Photon.Realtime.Player lp = PhotonNetwork.LocalPlayer;
        if (lp != null && lp.CustomProperties != null && lp.CustomProperties.TryGetValue(PlayerProperty.IsMuted, out object v) && v is bool b)
        {
            return b;
        }

        return _playerData.IsMuted;
    }

    /// <summary>Prefer live Photon state; falls back to cache when not in a room.</summary>
    public static bool GetLocalIsCoHost()
    {
        // Unlike GetLocalIsMuted, this also requires being in a room. Outside a room the cache
        // always answers, even if the local player still holds an IsCoHost property.
        Photon.Realtime.Player lp = PhotonNetwork.LocalPlayer;
        if (PhotonNetwork.InRoom && lp != null && lp.CustomProperties != null &&
            lp.CustomProperties.TryGetValue(PlayerProperty.IsCoHost, out object v) && v is bool b)
        {
            return b;
        }

        return _playerData.IsCoHost;
    }

    /// <summary>
    /// Bool-only counterpart of GetLocalPlayerData, with the same live-first rule for IsMuted and
    /// IsCoHost. String keys such as Role, and any unknown key, return defaultValue.
    /// </summary>
    public static bool GetLocalPlayerBoolData(string property, bool defaultValue = false)
    {
        switch (property)
        {
            case PlayerProperty.IsMuted: return GetLocalIsMuted();
            case PlayerProperty.IsCoHost: return GetLocalIsCoHost();
            case "Can3DPen": return _playerData.Can3DPen;
            case "CanSpawnableSpawn": return _playerData.CanSpawnableSpawn;
            case "CanSpawnableUse": return _playerData.CanSpawnableUse;
            case "CanUnmute": return _playerData.CanUnmute;
            case "Is3DVoice": return _playerData.Is3DVoice;
            case "IsMovementFrozen": return _playerData.IsMovementFrozen;
            default: return defaultValue;
        }
    }
}

/// <summary>
/// Holds Player Property keys used for storing or retreiving extra data about this player
/// </summary>
public class PlayerProperty
{
    // Player's nexus ID (empty if not logged in)
    public const string NexusID = "NexusID";
    // Player's account's username/email/display name
    public const string Username = "Username";
    // Player's profile pic
    public const string ProfilePicture = "ProfilePicture";
    // Player's account's role in nexus
    public const string Role = "Role";
    // Player's account's role in nexus using the role name as a key in the Startup/LocalizationCode dict
    public const string RoleKey = "RoleKey";
    // Player's group/organization they are part of (if any)
    public const string Organization = "Organization";
    // Player's CoHost bool
    public const string IsCoHost = "IsCoHost";
    // Player's IsMuted bool
    public const string IsMuted = "IsMuted";
}
