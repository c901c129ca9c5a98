/*
 * Central string constants for preference keys, launch-parameter keys, menu and visual-scripting
 * paths, and web addresses. Most values are joined from a shared prefix or root at compile time,
 * so changing a root changes every value built from it.
 */
namespace GarbeNix
{
    internal static class Constants
    {
        public const string LogTag = "GarbeNix";
        public const string Menu = "GarbeNix/";


        internal static class PrefKeys
        {
            private const string Prefix = "GarbeNix.";


            /// <summary>
            /// Each key here is the prefix plus its name, e.g. DeveloperKey becomes
            /// GarbeNix.DeveloperKey.
            /// </summary>
            public const string DeveloperKey = Prefix + "DeveloperKey";
            public const string LaunchSimulation = Prefix + "LaunchSimulation";
            public const string SelectedModule = Prefix + "SelectedModule";
            public const string ShowLogin = Prefix + "ShowLogin";


            // Editor Only
            internal const string EditorCredentialsKey = "GarbeNix.EditorCredentials";
            /// <summary>
            /// This key and the credentials key above spell out the prefix literally, so editing
            /// Prefix does not change them.
            /// </summary>
            internal const string VersionIdKey = "GarbeNix.Project.VersionId";
            internal const string LaunchAfterBuildEnabled = Prefix + "BuildAndLaunch.Enabled";
            internal const string LaunchAfterBuildQueued = Prefix + "BuildAndLaunch.Queued";
        }


        internal static class LaunchParamKeys
        {
            /// <summary>
            /// These two keys use a different prefix from the Module key below, so each must be
            /// used exactly as written.
            /// </summary>
            public const string Host = "Immerse.Host";
            public const string SessionToken = "Immerse.SessionToken";
            public const string LauncherPackageName = "Immerse.Launcher";
            public const string Module = "com.garbenix.app.Module";
        }


        internal static class ReturnToLauncher
        {
            public const string CommandKey = "com.garbenix.app.Command";
            public const string LaunchParamsKey = "com.garbenix.app.LaunchParams";


            public static class Commands
            {
                /// <summary>
                /// nameof yields the literal text Relaunch, so renaming the constant changes the
                /// command value.
                /// </summary>
                public const string Relaunch = nameof(Relaunch);
            }
        }


        internal static class Components
        {
            private const string Root = Menu;
            private const string Reporting = Root + "Reporting/";


            /// <summary>
            /// Component menu paths: ActionHelper resolves to GarbeNix/Reporting/Action Helper, one
            /// level below PorticoHelper.
            /// </summary>
            public const string PorticoHelper = Root + "Portico Helper";
            public const string ActionHelper = Reporting + "Action Helper";
            public const string ActivityHelper = Reporting + "Activity Helper";
        }

        internal static class VisualScripting
        {
            public static class Categories
            {
                public const string Root = "GarbeNix";
                public const string Control = Root + "/Control";
                /// <summary>
                /// Unlike its siblings, this category is not built on Root, so its value is the
                /// bare word Events.
                /// </summary>
                public const string Events = "Events";
                public const string Reporting = Root + "/Reporting";
            }


            public static class Events
            {
                public const string OnInitialized = "GarbeNix.Portico.OnInitialized";
            }
        }
        
        internal static class Paths
        {
            public const string Host = "https://api.vendor.example";
            public const string PINService = "https://pin.vendor.example";
            /// <summary>
            /// Statement and StatementUtility hold their own copy of this address, so changing it
            /// here does not change the IDs they build.
            /// </summary>
            public const string Reporting = "https://xapi.vendor.example/";
            
            public static class Documentation
            {
                public const string Home = "https://docs.vendor.example/";
                public const string LaunchOnDevice = Home + "launch-on-device/";
                public const string Modules = Home + "modules/";
                public const string Publishing = Home + "publishing/";
                public const string Reporting = Home + "reporting/";
                public const string Hierarchy = Home + "packages/reporting/modules/";
            }
        }
    }
}
