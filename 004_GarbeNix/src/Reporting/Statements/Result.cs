/*
 * Holds an activity result as five values, each paired with an include flag. A getter returns null
 * when its flag is off, so the serializer's null handling leaves that member out of the JSON. The
 * fields are Unity-serialized, so a result can also be built in the Inspector by ticking the
 * flags. Setters set the flag from whether the value is null. Duration and score reach JSON only
 * through private properties: an ISO 8601 duration string and a concrete Score.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Inspectable = Unity.VisualScripting.InspectableAttribute;
using System.Xml;

namespace GarbeNix.Reporting.Statements
{
	/// <summary>
	/// Describes results of an activity.
	/// </summary>
	[Serializable, JsonObject(MemberSerialization.OptIn), Inspectable]
	public class Result : IResult
	{
		public Result() { }

		/// <summary>
		/// Each flag records whether the source had that value; values it lacks are stored as
		/// false, 0 or an empty string and stay hidden by their flags.
		/// </summary>
		internal Result(IResult result)
		{
			_includeCompletion = result.Completion.HasValue;
			_includeSuccess = result.Success.HasValue;
			_includeDuration = result.Duration.HasValue;
			_includeScore = result.Score != null;
			_includeResponse = result.Response != null;

			_completion = _includeCompletion && result.Completion.Value;
			_success = _includeSuccess && result.Success.Value;
			_duration = _includeDuration ? result.Duration.Value : 0;
			// The source score's values are copied into a new Score, so later changes to that
			// object do not reach this result.
			_score = _includeScore ? new Score(result.Score) : null;
			_response = _includeResponse ? result.Response : string.Empty;
		}

		[Tooltip("If the completion value should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeCompletion;

		[Tooltip("If the activity was completed.")]
		[SerializeField, Inspectable]
		private bool _completion;

		[Tooltip("If the success value should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeSuccess;

		[Tooltip("If the user was successful in the activity.")]
		[SerializeField, Inspectable]
		private bool _success;


		[Tooltip("If the duration value should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeDuration;

		[Tooltip("How long the activity took to complete (in seconds).")]
		[Min(0)]
		[SerializeField, Inspectable]
		private double _duration;

		[Tooltip("If the score value should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeScore;

		[Tooltip("Score associated with the result.")]
		[SerializeField, Inspectable]
		private Score _score;

		[Tooltip("If the response should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeResponse;

		[Tooltip("Optional response text.")]
		[SerializeField, Inspectable, TextArea]
		private string _response;

		[JsonProperty("completion")]
		public bool? Completion
		{
			get => _includeCompletion ? _completion : null;
			// Assigning null only clears the flag; the previous value stays in the field and shows
			// again if the flag is switched back on in the Inspector.
			set
		{
				_includeCompletion = value.HasValue;
				if (value == null)
				{
					return;
				}

				_completion = value.Value;
			}
		}

		[JsonProperty("success")]

		public bool? Success
		{
			get => _includeSuccess ? _success : null;
			set
		{
				_includeSuccess = value.HasValue;
				if (value == null)
				{
					return;
				}

				_success = value.Value;
			}
		}

		/// <summary>
		/// There is no JsonProperty here; the duration is written and read through DurationString
		/// as an ISO 8601 duration.
		/// </summary>
		public double? Duration
		{
			get => _includeDuration ? _duration : null;
			set
			{
				_includeDuration = value.HasValue;
				if (value == null)
				{
					return;
				}

				_duration = value.Value;
			}
		}

		public IScore Score
		{
			get => _includeScore ? _score : null;
			set
			{
				// Null clears both the flag and the stored score. A Score instance is kept by
				// reference, while any other IScore is copied into a new Score so the field is
				// always the concrete type.
				_includeScore = value != null;

				if (!_includeScore)
				{
					_score = null;
					return;
				}

				if (value is Score score)
				{
					_score = score;
				}
				else
				{
					_score = new Score(value);
				}
			}
		}

		[JsonProperty("response")]
		public string Response
		{
			get => _includeResponse ? _response : null;
			set
			{
				// An empty string still counts as included and is written as ""; only null turns
				// the flag off.
				_includeResponse = value is not null;
				_response = value ?? string.Empty;
			}
		}

		/// <summary>
		/// Lists the included values in a fixed order, e.g. completion true and duration 12.5 give
		/// "Completion: True, Duration: 12.5"; with no flags set it returns "Empty".
		/// </summary>
		public override string ToString()
		{
			var values = new List<string>();
			if (_includeCompletion)
			{
				values.Add($"Completion: {_completion}");
			}

			if (_includeSuccess)
			{
				values.Add($"Success: {_success}");
			}

			if (_includeDuration)
			{
				values.Add($"Duration: {_duration}");
			}

			if (_includeScore)
			{
				values.Add($"Score: ({_score})");
			}

			if (_includeResponse)
			{
				values.Add($"Response: \"{_response}\"");
			}

			return values.Count > 0 ? string.Join(", ", values) : "Empty";
		}


		/// <summary>
		/// When reading JSON, a null score turns the flag off but keeps any existing score object.
		/// </summary>
		[JsonProperty("score")]
		private Score ScoreSerialization
		{
			get => _includeScore ? _score : null;
			set
			{
				_includeScore = value != null;
				if (_includeScore)
				{
					_score = value;
				}
			}
		}

		[JsonProperty("duration")]
		private string DurationString
		{
			// Example: 90 seconds becomes TimeSpan 00:01:30, which XmlConvert writes as "PT1M30S";
			// reading "PT1M30S" gives 90 again. A blank string turns the flag off, and a malformed
			// one makes XmlConvert.ToTimeSpan throw a FormatException.
			get => _includeDuration ? XmlConvert.ToString(TimeSpan.FromSeconds(_duration)) : null;
			set
			{
				_includeDuration = !string.IsNullOrWhiteSpace(value);
				if (_includeDuration)
				{
					_duration = XmlConvert.ToTimeSpan(value).TotalSeconds;
				}
			}
		}
	}
}
