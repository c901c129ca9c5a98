// Stands in for UnityEngine.Android.Permission and PermissionCallbacks: this machine has no runtime permission prompt, so every
// permission is held and a request is answered at once as granted.
using System;

namespace UnityEngine.Android
{
    public class PermissionCallbacks
    {
        public event Action<string> PermissionGranted;
        public event Action<string> PermissionDenied;
        public event Action<string> PermissionRequestDismissed;

        internal void Grant(string permission) { PermissionGranted?.Invoke(permission); }
    }

    public struct Permission
    {
        public static bool HasUserAuthorizedPermission(string permission) { return true; }

        public static void RequestUserPermission(string permission) { }

        public static void RequestUserPermission(string permission, PermissionCallbacks callbacks)
        {
            callbacks?.Grant(permission);
        }
    }
}
