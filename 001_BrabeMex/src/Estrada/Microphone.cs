using System.Collections;
using UnityEngine;
using UnityEngine.Android;

namespace Estrada
{
    /// <summary>
    /// The microphone permission, on the devices that ask the player for it (Android).
    /// </summary>
    public static class Microphone
    {
        private const string RecordAudio = "android.permission.RECORD_AUDIO";

        public static bool RequiresPermission()
        {
            return Application.platform == RuntimePlatform.Android;
        }

        public static bool HasPermission()
        {
            return !RequiresPermission() || Permission.HasUserAuthorizedPermission(RecordAudio);
        }

        /// <summary>
        /// Asks the player and runs until they have answered (granted, denied or dismissed).
        /// </summary>
        public static IEnumerator RequestPermission()
        {
            bool answered = false;
            PermissionCallbacks callbacks = new PermissionCallbacks();
            callbacks.PermissionGranted += permission => answered = true;
            callbacks.PermissionDenied += permission => answered = true;
            callbacks.PermissionRequestDismissed += permission => answered = true;
            Permission.RequestUserPermission(RecordAudio, callbacks);
            while (!answered)
            {
                yield return null;
            }
        }
    }
}
