using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GarbeNix
{
	/// <summary>
	/// Portico SDK.
	/// </summary>
	public static class Portico
	{
		private static Task<bool> _initializeTask;
		private static CancellationTokenSource _initializeCts;

		/// <summary>
		/// The name of this Portico module.
		/// </summary>
		[Obsolete("Use ModuleName instead")]
		public static string Module => ModuleName;

		/// <summary>
		/// Indicates whether the Portico SDK is available to the application.
		/// </summary>
		public static bool IsAvailable => LaunchParameters.HasLaunchParameters();

		/// <summary>
		/// Indicates whether the Portico SDK has been initialized.
		/// </summary>
		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// The name of this Portico module.
		/// </summary>
		public static string ModuleName => LaunchParameters.GetModule();

		/// <summary>
		/// Callback fired upon initialization of the Portico SDK,
		/// passing a boolean which indicates whether or not
		/// initialization succeeded.
		/// </summary>
		public static event InitializeResultHandler OnInitialized;

		/// <summary>
		/// Callback fired upon initialization of the Portico SDK,
		/// passing a boolean which indicates whether or not
		/// initialization succeeded.
		/// </summary>
		[Obsolete("Use OnInitialized instead")]
		public static event SessionJoinResultHandler OnSessionJoin;

		/// <summary>
		/// The session data, which becomes available after the Portico SDK is initialized.
		/// </summary>
		public static Authentication.SessionData Session { get; private set; }

		/// <summary>
		/// Initializes the Portico SDK asynchronously.
		/// </summary>
		public static void Initialize()
		{
			// The returned task is discarded, so callers learn the outcome only through
			// OnInitialized and its companions.
			InitializeAsync();
		}

		/// <summary>
		/// Initializes the Portico SDK asynchronously.
		/// </summary>
		public static async Task<bool> InitializeAsync()
		{
			if (!IsAvailable)
			{
				// Yielding first makes the failure callbacks fire after the caller has returned,
				// as on the normal path.
				await Task.Yield();

				if (!Application.isEditor)
				{
					Log.Warning("Failed to initialize the Portico SDK. App was not launched via the Portico App.");
				}

				// IsInitialized may still be true from an earlier run here; the event reports that
				// value, not a plain false.
				TriggerOnInitialized(IsInitialized);
				return false;
			}

			WebRequests.PlatformRequest.InitializeCommonHeaders();

			// A second call cancels the earlier source before replacing it, so only the newest
			// attempt's token stays live.
			_initializeCts?.Cancel();
			_initializeCts = new CancellationTokenSource();
			_initializeTask = InitializeInternalAsync();

			return await _initializeTask;
		}

		/// <summary>
		/// Send termination statement.
		/// </summary>
		private static void SendTermination()
		{
			Reporting.PorticoReporting.SendTerminationAsync();
		}

		private static void CancelInitialization()
		{
			_initializeCts?.Cancel();
			_initializeTask = null;
			_initializeCts = null;
		}

		/// <summary>
		/// Return to the Portico App.
		/// </summary>
		/// <returns>True if the Portico App is available, otherwise false.</returns>
		public static bool ReturnToLauncher()
		{
			var isAvailable = PorticoApp.IsAvailable();
			// The availability result is read before the launcher hand-off starts, since quitting
			// may follow.
			PorticoApp.ReturnToLauncher();
			return isAvailable;
		}

		private static void TriggerOnInitialized(bool isInitialized)
		{
			OnInitialized?.Invoke(isInitialized);
			OnSessionJoin?.Invoke(isInitialized);
			Unity.VisualScripting.EventBus.Trigger(VisualScripting.OnPorticoInitializedEvent.EventName, isInitialized);
		}

		internal static async Task<bool> InitializeInternalAsync()
		{
			Session = null;
			IsInitialized = false;
			// Removing SendTermination first keeps a repeated initialization from adding it twice.
			Application.quitting -= SendTermination;
			// Quitting during the credential request clears the pending task and token source.
			Application.quitting += CancelInitialization;

			try
			{
				Session = await Authentication.PorticoSession.GetCredentials(default);

				// Reporting is initialized only when the credentials came back without an error.
				if (Session.HasError || !await Reporting.PorticoReporting.Initialize())
				{
					return false;
				}

				var output = new StringBuilder("Ready");

				if (!string.IsNullOrWhiteSpace(ModuleName))
				{
					output.Append("\nModule: ").Append(ModuleName);
				}

				// Termination is reported on quit only after a fully successful initialization.
				Application.quitting += SendTermination;
				IsInitialized = true;
				Log.Message(Reporting.PorticoReporting.Module as UnityEngine.Object, output.ToString());
				return true;
			}
			catch (OperationCanceledException)
			{
				return false;
			}
			finally
			{
				// The finally block runs on success, failure and cancellation, so listeners always
				// get exactly one callback per attempt.
				Application.quitting -= CancelInitialization;
				TriggerOnInitialized(IsInitialized);
			}
		}

		/// <summary>
		/// The result handler callback, which is passed a boolean indicating success.
		/// </summary>
		/// <param name="success">Whether or not a result (such as authentication) succeeded.</param>
		public delegate void InitializeResultHandler(bool success);

		/// <summary>
		/// Legacy name for 'InitializeResultHandler'.
		/// <seealso cref="InitializeResultHandler"/>
		/// </summary>
		[Obsolete("Use InitializeResultHandler with OnInitialized instead.")]
		public delegate void SessionJoinResultHandler(bool success);
	}
}
