using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GarbeNix.Authentication;
using GarbeNix.Reporting.Statements;
using GarbeNix.WebRequests;
using UnityEngine;
using Verb = GarbeNix.Reporting.Statements.Verb;

namespace GarbeNix.Reporting
{
	/// <summary>
	/// Record and send reporting events to the Portico platform.
	/// </summary>
	public static class PorticoReporting
	{
		/// <summary>
		/// Sent nowhere in this class; only the endpoint's own version segment is part of the
		/// request path.
		/// </summary>
		private const string ReportingVersion = "1.0.0";
		/// <summary>
		/// Shared by GetStatements and Send, so reading and writing statements always hit the same
		/// session endpoint under the session host.
		/// </summary>
		private const string CommonEndPoint = "/v3/session/xapi/1.0.0/statements";

		/// <summary>
		/// Guards SendTerminationAsync so the session-ended statement goes out at most once until
		/// Reset clears it.
		/// </summary>
		private static bool _terminationSent;

		internal static event Action OnInitializationBegin;

		/// <summary>
		/// Deprecated. Use <see cref="Portico.IsInitialized"/> instead.
		/// </summary>
		[Obsolete("Use Portico.IsInitialized instead.")]
		public static bool IsInitialized => Portico.IsInitialized;

		/// <summary>
		/// The amount of time elapsed (in seconds) since initialization (occurs during the Awake() call before Start() is called). Returns 0 if the Portico SDK hasn't been initialized yet.
		/// </summary>
		public static double SessionDuration => InitializedAt < 0
			? 0
			: Time.realtimeSinceStartup - InitializedAt;

		/// <summary>
		/// Portico learning module representing your experience.
		/// </summary>
		public static IModule Module { get; internal set; }

		/// <summary>
		/// The time (in seconds) when initialization occurred (occurs during the Awake() call before Start() is called). Returns -1 if the Portico SDK hasn't been initialized yet.
		/// </summary>
		public static double InitializedAt { get; private set; } = -1;


		/// <summary>
		/// Order matters: listeners run first, a default module is filled in if none was set, and
		/// InitializedAt is stamped only once the app event reporter succeeds, so SessionDuration
		/// stays 0 after a failed start.
		/// </summary>
		internal static async Task<bool> Initialize()
		{
			try
			{
				// A throwing listener is logged and swallowed so it cannot stop reporting from
				// initializing.
				OnInitializationBegin?.Invoke();
			}
			catch (Exception e)
			{
				Log.ErrorFormat("An exception occurred while initializing reporting. [{0}] {1}", e.GetType(), e.Message);
			}

			// A module assigned before this call is kept; DefaultModule is only the fallback.
			if (Module == null)
			{
				Module = new DefaultModule();
			}

			if (await AppEventReporter.Initialize(Module) is false)
			{
				Log.Error("Failed to initialize reporting.");
				return false;
			}

			Log.MessageFormat("Reporting initialized. Module: '{0}'", Module.Name);

			// Set last, so InitializedAt stays -1 after a failed initialization.
			InitializedAt = Time.realtimeSinceStartup;
			return true;
		}

		/// <summary>
		/// Retrieves all statements associated with the user's session.
		/// </summary>
		public static async Task<IReadOnlyCollection<Statement>> GetStatements()
		{
			var session = Portico.Session;

			// Returns null rather than an empty collection when there is no host or token, so
			// callers must check for null.
			if (string.IsNullOrEmpty(session.Host) || string.IsNullOrEmpty(session.Token))
			{
				Log.Error("Failed to retrieve session statements. Session is not initialized.");
				return null;
			}

			// The session token goes with the request; the host comes from the session rather than
			// a fixed address.
			var response = await PlatformRequest.Get(session.Host + CommonEndPoint, session.Token);
			if (response.IsSuccessStatusCode)
			{
				// Also yields null if the body cannot be parsed, since Serialization.GetStatements
				// logs and swallows that error.
				return Serialization.GetStatements(response.Content);
			}

			Log.ErrorFormat("Failed to retrieve session statements. [{0}] {1} {2}", (int)response.StatusCode, response.Error, response.GetRequestId());
			return null;
		}

		/// <summary>
		/// Send statements to the Portico platform.
		/// <para>This method initiates the process of sending statements asynchronously without awaiting the response, and should only be used for fire-and-forget operations.
		/// Use <see cref="SendAsync">SendAsync</see> to access the result.</para>
		/// </summary>
		public static void Send(params Statement[] statements)
		{
			// Fire-and-forget
			_ = SendAsync(statements);
		}

		/// <summary>
		/// Send statements to the Portico platform.
		/// </summary>
		public static async Task<bool> SendAsync(params Statement[] statements)
		{
			var session = Portico.Session;

			// Sending before a session exists is a quiet false with nothing logged, unlike
			// GetStatements which logs an error.
			if (session == null || string.IsNullOrEmpty(session.Host) || string.IsNullOrEmpty(session.Token))
			{
				return false;
			}

			return await Send(session.Host, session.Token, statements);
		}

		/// <summary>
		/// Posts every statement as one bundle in a single request, so the platform validates them
		/// together.
		/// </summary>
		internal static async Task<bool> Send(string host, string sessionToken, params Statement[] statements)
		{
			var body = Serialization.ToJson(statements);
			var response = await PlatformRequest.Post(host + CommonEndPoint, body, sessionToken);

			const long httpTimeout = 408;
			// A 408 timeout is not logged as a failure here; the body is still checked and passes
			// only if it holds statement entries with no validation errors.
			if (!response.IsSuccessStatusCode && (long)response.StatusCode != httpTimeout)
			{
				Log.ErrorFormat("Failed to send report. [{0}] {1} {2}", (int)response.StatusCode, response.Error, response.GetRequestId());
				return false;
			}

			// On a 2xx the result depends on the body: true only if it parses as an array of
			// statements and none carries a non-empty error message.
			return StatementResponse.IsValid(response.Content);
		}

		/// <summary>
		/// Send a completion statement with <see cref="SessionDuration">session duration</see>.
		/// <para>This method initiates the process of sending statements asynchronously without awaiting the response, and should only be used for fire-and-forget operations.
		/// Use <see cref="SendCompletionAsync(bool,bool)">SendCompletionAsync</see> to access the result.</para>
		/// </summary>
		public static void SendCompletion(bool complete, bool success)
		{
			// Fire-and-forget
			_ = SendCompletionAsync(complete, success);
		}

		/// <summary>
		/// Send a completion statement with <see cref="SessionDuration">session duration</see>.
		/// <para>This method initiates the process of sending statements asynchronously without awaiting the response, and should only be used for fire-and-forget operations.
		/// Use <see cref="SendCompletionAsync(bool,bool,float)">SendCompletionAsync</see> to access the result.</para>
		/// </summary>
		public static void SendCompletion(bool complete, bool success, float score)
		{
			// Fire-and-forget
			_ = SendCompletionAsync(complete, success, score);
		}

		/// <summary>
		/// Send a completion statement with the module specified by <see cref="PorticoReporting.Module"/>.
		/// <para>This method initiates the process of sending statements asynchronously without awaiting the response, and should only be used for fire-and-forget operations.
		/// Use <see cref="SendCompletionAsync(IResult)">SendCompletionAsync</see> to access the result.</para>
		/// </summary>
		public static void SendCompletion(IResult result)
		{
			// Fire-and-forget
			_ = SendCompletionAsync(result);
		}

		/// <summary>
		/// Send a completion statements with <see cref="SessionDuration">session duration</see>.
		/// </summary>
		public static async Task<bool> SendCompletionAsync(bool complete, bool success)
		{
			return await SendCompletionAsync(
				new Result
				{
					Completion = complete,
					Success = success,
					Duration = SessionDuration
				}
			);
		}

		/// <summary>
		/// Send a completion statements with <see cref="SessionDuration">session duration</see>.
		/// </summary>
		public static async Task<bool> SendCompletionAsync(bool complete, bool success, float score)
		{
			// The score is clamped to 0..1 before sending, so 1.4 is sent as 1 and -0.2 as 0.
			return await SendCompletionAsync(
				new Result
				{
					Completion = complete,
					Success = success,
					Duration = SessionDuration,
					Score = new Score { Scaled = Mathf.Clamp01(score) }
				}
			);
		}

		/// <summary>
		/// Send a completion statement with the module specified by <see cref="PorticoReporting.Module"/>.
		/// </summary>
		public static async Task<bool> SendCompletionAsync(IResult result)
		{
			// ReSharper disable once ConvertIfStatementToReturnStatement
			if (Module == null)
			{
				Debug.LogError("Failed to send completion statement. Module has not been set. " +
				               "Ensure that you have initialized the Portico SDK before sending completion statements.");
				return false;
			}

			if (result == null)
			{
				Debug.LogError("Failed to send completion statement. No result was provided.");
				return false;
			}

			// The statement is built against the current Module, so changing Module between calls
			// changes which activity the result is reported for.
			var statement = Statement.CreateForActivity(Module, result);
			if (await SendAsync(statement) is false)
			{
				return false;
			}

			Log.Message("Completion statement sent.");

			return true;
		}

		internal static async Task SendTerminationAsync()
		{
			// Silently skipped when already sent, not initialized, or no module is set; none of
			// these is logged.
			if (_terminationSent || !Portico.IsInitialized || Module == null)
			{
				return;
			}

			// Marked before the await, so a second call made while the first is still sending
			// returns at once instead of sending twice; a failed send is not retried.
			_terminationSent = true;
			var statement = Statement.CreateAction(Module, Verb.Terminated.ToObject(), Module.Name);
			await SendAsync(statement);
		}

		/// <summary>
		/// Returns reporting to its pre-initialization state so a later Initialize starts a fresh
		/// session timer and can send a new termination.
		/// </summary>
		internal static void Reset()
		{
			_terminationSent = false;
			InitializedAt = -1;
			Module = null;
		}

		private class StatementResponse
		{
			[JsonProperty("id")]
			public readonly string Id;

			[JsonProperty("validation")]
			public readonly ValidationData Validation;

			/// <summary>
			/// Static buffer shared by every call and cleared at the start of each, so overlapping
			/// validations would mix their messages.
			/// </summary>
			private static readonly List<string> _messages = new List<string>();

			public static bool IsValid(string responseBody)
			{
				StatementResponse[] data;
				try
				{
					data = JsonConvert.DeserializeObject<StatementResponse[]>(responseBody);
				}
				catch (Exception e)
				{
					Log.WarningFormat("Failed to read response from report statement request. {0}", e.Message);
					return false;
				}

				if (data == null)
				{
					Log.Warning("Failed to read response from report statement request. The response was empty.");
					return false;
				}

				_messages.Clear();
				foreach (var statement in data)
				{
					// Entries with no validation block or an empty error list count as valid.
					if (statement.Validation is not { Errors: { Length: > 0 } })
					{
						continue;
					}
					foreach (var error in statement.Validation.Errors)
					{
						// Errors with blank messages are ignored, so an entry holding only blank
						// errors still passes.
						if (string.IsNullOrWhiteSpace(error.Message))
						{
							continue;
						}
						// Path segments are joined with dots, so ["result","score"] shows as
						// result.score.
						_messages.Add($" • {statement.Id} {error.Message}. Path: {string.Join(".", error.Path)}");
					}
				}

				if (_messages.Count <= 0)
				{
					return true;
				}

				Log.Warning("One or more statements failed validation.\n" + string.Join("\n", _messages));
				return false;
			}

			public class ValidationData
			{
				[JsonProperty("errors")]
				public readonly Error[] Errors;
			}

			public class Error
			{
				[JsonProperty("message")]
				public readonly string Message;

				[JsonProperty("path")]
				public readonly string[] Path;
			}
		}
	}
}
