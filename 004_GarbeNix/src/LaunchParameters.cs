using UnityEngine;

namespace GarbeNix
{
	internal static class LaunchParameters
	{
		private static bool _loaded;
		private static string _host;
		private static string _token;
		private static string _launcherPackageName;
		private static string _module;

		public static bool RelaunchRequired { get; private set; }

		[RuntimeInitializeOnLoadMethod]
		private static void Initialize()
		{
			Application.focusChanged += applicationFocusChanged;

			void applicationFocusChanged(bool hasFocus)
			{
				// Reloads only when focus returns after parameters were first loaded.
				if (!hasFocus || !_loaded) return;

				var token = _token;

				Load();

				// A relaunch is forced only when a non-empty token has changed; a first-time token
				// does not trigger it.
				if (string.IsNullOrEmpty(token) || _token == token) return;
				
				Relaunch();
			}
		}

		internal static void Relaunch()
		{
			// Set before quitting so the quit handler in PorticoApp adds relaunch extras to the
			// intent.
			RelaunchRequired = true;
			Application.Quit();
		}

		public static void GetCredentials(out string host, out string token)
		{
			if (!_loaded) Load();
			host = _host;
			token = _token;
		}

		public static bool HasLaunchParameters()
		{
			GetCredentials(out var host, out var token);
			// Both host and token must be non-empty; either missing means the app was not launched
			// with credentials.
			return !string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(token);
		}

		public static string GetLauncherPackageName()
		{
			if (!_loaded) Load();
			return _launcherPackageName;
		}

		public static string GetModule()
		{
			if (!_loaded) Load();
			return _module;
		}

		private static void Load()
		{

		}

		internal static void Reset()
		{
			_host = null;
			_token = null;
			_launcherPackageName = null;
			_module = null;
			_loaded = false;
			RelaunchRequired = false;
		}
	}
}
