/*
 * Reads the launch host, session token, launcher package name and module from Android intent
 * extras, or from "-key value" command-line pairs, and caches them in static fields until Reset
 * clears them. Each getter loads on first use, so the first call decides when the platform is
 * read. After a load, regaining application focus re-reads the values. A changed token makes
 * Relaunch set RelaunchRequired and quit, and PorticoApp's quitting handler reads that flag when
 * it starts the launcher again.
 */
using System;
using Newtonsoft.Json.Linq;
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

		/// <summary>
		/// The command line read off this host; null reads the process's own.
		/// </summary>
		internal static string[] CommandLineArgs;

		/// <summary>
		/// Runs at startup. The focus handler reloads only once some getter has already loaded. It
		/// relaunches only when a non-empty earlier token differs from the freshly read one, for
		/// example "a" then "b", or "a" then null.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void Initialize()
		{
			Application.focusChanged += applicationFocusChanged;

			void applicationFocusChanged(bool hasFocus)
			{
				if (!hasFocus || !_loaded) return;

				var token = _token;

				Load();

				if (string.IsNullOrEmpty(token) || _token == token) return;
				
				Relaunch();
			}
		}

		internal static void Relaunch()
		{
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

		/// <summary>
		/// Values from a relaunch JSON replace host, token and module. The launcher package name is
		/// taken only from the direct read.
		/// </summary>
		private static void Load()
		{
			// On Android the launcher passes the parameters as the intent's extras; elsewhere they are
			// "-key value" pairs on the command line.
			var read = Application.platform == RuntimePlatform.Android ? ReadIntentExtras() : ReadCommandLine();

			_host = read(Constants.LaunchParamKeys.Host);
			_token = read(Constants.LaunchParamKeys.SessionToken);
			_launcherPackageName = read(Constants.LaunchParamKeys.LauncherPackageName);
			_module = read(Constants.LaunchParamKeys.Module);

			// A relaunch carries the parameters as one JSON, as PorticoApp.RelaunchParams writes it.
			var launchParams = read(Constants.ReturnToLauncher.LaunchParamsKey);
			if (read(Constants.ReturnToLauncher.CommandKey) == Constants.ReturnToLauncher.Commands.Relaunch &&
			    !string.IsNullOrEmpty(launchParams))
			{
				var json = JObject.Parse(launchParams);
				_host = (string)json["host"];
				_token = (string)json["token"];
				_module = (string)json["module"];
			}

			_loaded = true;
		}

		private static Func<string, string> ReadCommandLine()
		{
			var args = CommandLineArgs ?? Environment.GetCommandLineArgs();
			return key =>
			{
				var index = Array.IndexOf(args, "-" + key);
				// Array.IndexOf takes the first match. With args {"app", "-k", "v"}, key "k" gives
				// "v", while a trailing "-k" with nothing after it gives null.
				return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
			};
		}

		private static Func<string, string> ReadIntentExtras()
		{
			using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				var intent = currentActivity.Call<AndroidJavaObject>("getIntent");
				return key => intent.Call<string>("getStringExtra", key);
			}
		}

		/// <summary>
		/// Clears the cache so the next getter loads again. CommandLineArgs and the focus handler
		/// are left as they are.
		/// </summary>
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
