/*
 * Builds activity and action IDs from the reporting base path and the current project's ID.
 */
using System;
using System.Text;
using GarbeNix.Project;
using UnityEngine.Networking;

namespace GarbeNix.Reporting.Statements
{
    internal static class StatementUtility
    {
        private const string Path = "https://xapi.vendor.example/";


        private static string ProjectId => PorticoSettings.Get<ProjectInfo>().ProjectId;


        internal static string GetActivityId(this IActivity activity)
        {
            return $"{Path}activity/{ProjectId}/{WebSafe(activity.Name)}";
        }


        internal static string GetActionId(this IActivity activity)
        {
            // Fresh GUID, so each call gives a new action ID.
            var id = Guid.NewGuid().ToString();
            return $"{Path}activity/{ProjectId}/{id}";
        }


        private static string WebSafe(string value)
        {
            // For example, "Fire Drill" becomes fire-drill; a null or empty name returns null,
            // which leaves the activity ID ending in a slash.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return UnityWebRequest.EscapeURL(value.ToLower().Replace(" ", "-"), Encoding.UTF8);
        }
    }
}
