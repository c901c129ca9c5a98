/*
 * Returns the user to the Portico launcher. On each application quit where launch parameters
 * exist, it sends a termination statement and, outside the editor, starts an Android intent aimed
 * at the launcher package. If LaunchParameters.RelaunchRequired is set, the intent also carries a
 * relaunch command and a JSON of the current host, token, bundle id and module. ReturnToLauncher
 * awaits the termination statement and then quits, which runs that same quitting handler.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace GarbeNix
{
	internal static class PorticoApp
	{
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		private static void RegisterQuittingListener()
		{
			Application.quitting += LaunchPorticoApp;
		}

		internal static async Task ReturnToLauncher()
		{
			await Reporting.PorticoReporting.SendTerminationAsync();
			Application.Quit();
		}

		/// <summary>
		/// Needs both host and token first. On Android a launcher package name is also needed, the
		/// three editors always count as available, and any other platform does not.
		/// </summary>
		internal static bool IsAvailable()
		{
			if (!Portico.IsAvailable) return false;

			switch (Application.platform)
			{
				// Android
				case RuntimePlatform.Android:
					return !string.IsNullOrWhiteSpace(LaunchParameters.GetLauncherPackageName());

				// Editor platforms.
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.LinuxEditor:
					return true;

				// Unsupported platforms.
				default:
					return false;
			}
		}

		private static void LaunchPorticoApp()
		{
			if (!Portico.IsAvailable) return;
			// Started without awaiting, so quitting continues while the statement is in flight.
			Reporting.PorticoReporting.SendTerminationAsync();
			if (Application.isEditor) return;

			var packageName = LaunchParameters.GetLauncherPackageName();

			try
			{
				using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				using (var intent = new AndroidJavaObject("android.content.Intent"))
				{
					intent.Call<AndroidJavaObject>("setAction", "android.intent.action.MAIN");
					intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.LAUNCHER");
					// The component pairs the launcher package with the UnityPlayerActivity class,
					// so the intent targets that app directly.
					var componentName = new AndroidJavaObject("android.content.ComponentName",
						packageName, "com.unity3d.player.UnityPlayerActivity");
					intent.Call<AndroidJavaObject>("setComponent", componentName);

					void PutExtra(AndroidJavaObject intent, string key, string value)
					{
						intent.Call<AndroidJavaObject>("putExtra", key, value);
					}

					if (LaunchParameters.RelaunchRequired)
					{
						PutExtra(intent, "com.garbenix.app.Command", "Relaunch");
						PutExtra(intent, "com.garbenix.app.LaunchParams", new RelaunchParams().ToJson());
					}

					Log.MessageFormat("Starting intent to return to the Portico App ({0})", packageName);
					currentActivity.Call("startActivity", intent);
				}
			}
			catch (Exception error)
			{
				Log.ErrorFormat("Failed to launch the Portico App: {0}", error.Message);
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		private sealed class RelaunchParams
		{
			[JsonProperty("host")]
			public readonly string Host;

			[JsonProperty("token")]
			public readonly string Token;

			[JsonProperty("bundleId")]
			public readonly string BundleId;

			[JsonProperty("module")]
			public readonly string Module;

			internal RelaunchParams()
			{
				LaunchParameters.GetCredentials(out Host, out Token);
				BundleId = Application.identifier;
				Module = LaunchParameters.GetModule();
			}

			public string ToJson()
			{
				// Null fields are left out; with a null module, for example, the JSON has no
				// "module" key.
				var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
				return JsonConvert.SerializeObject(this, settings);
			}
		}
	}
}
