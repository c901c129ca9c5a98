/*
 * Describes a score as four optional numbers (scaled, raw, min, max), using the same include-flag
 * pattern as Result. A getter returns null when its flag is off, so that member is left out of the
 * JSON. The copy constructor turns any IScore into this concrete type, which is what Result
 * stores. Setters store values as given; nothing in this class clamps or orders them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Inspectable = Unity.VisualScripting.InspectableAttribute;

namespace GarbeNix.Reporting.Statements
{
	/// <summary>
	/// Describes a score that results from an interaction or activity.
	/// </summary>
	[Serializable, JsonObject(MemberSerialization.OptIn), Inspectable]
	public class Score : IScore
	{
		public Score() { }

		internal Score(IScore score)
		{
			// A flag is set only where the source has a value; the other numbers are stored as 0
			// and stay hidden behind their flags.
			_includeScaled = score.Scaled.HasValue;
			_includeRaw = score.Raw.HasValue;
			_includeMin = score.Min.HasValue;
			_includeMax = score.Max.HasValue;

			_scaled = _includeScaled ? score.Scaled.Value : 0;
			_raw = _includeRaw ? score.Raw.Value : 0;
			_min = _includeMin ? score.Min.Value : 0;
			_max = _includeMax ? score.Max.Value : 0;
		}

		[Tooltip("If the scaled value should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeScaled;

		/// <summary>
		/// Range limits only editing in the Inspector; the Scaled setter accepts any float, which
		/// is why PorticoReporting clamps with Mathf.Clamp01 before building a Score.
		/// </summary>
		[Tooltip("Scaled score value (0-1).")]
		[Range(0, 1)]
		[SerializeField, Inspectable]
		private float _scaled;


		[Tooltip("If the raw value should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeRaw;

		[Tooltip("Raw score value. This can be any value, typically between Min and Max when used.")]
		[SerializeField, Inspectable]
		private float _raw;


		[Tooltip("If the min value should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeMin;

		[Tooltip("Minimum score possible.")]
		[SerializeField, Inspectable]
		private float _min;


		[Tooltip("If the max value should be included in the result.")]
		[SerializeField, Inspectable]
		private bool _includeMax;

		[Tooltip("Maximum score possible.")]
		[SerializeField, Inspectable]
		private float _max;

		[JsonProperty("scaled")]
		public float? Scaled
		{
			get => _includeScaled ? _scaled : null;
			set
			{
				// Assigning null clears only the flag; the old number remains in _scaled and
				// reappears if the flag is switched on again in the Inspector.
				_includeScaled = value.HasValue;
				if (value == null)
				{
					return;
				}

				_scaled = value.Value;
			}
		}

		[JsonProperty("raw")]
		public float? Raw
		{
			get => _includeRaw ? _raw : null;
			set
			{
				_includeRaw = value.HasValue;
				if (value == null)
				{
					return;
				}

				_raw = value.Value;
			}
		}

		[JsonProperty("min")]
		public float? Min
		{
			get => _includeMin ? _min : null;
			set
			{
				_includeMin = value.HasValue;
				if (value == null)
				{
					return;
				}

				_min = value.Value;
			}
		}

		[JsonProperty("max")]
		public float? Max
		{
			get => _includeMax ? _max : null;
			set
			{
				_includeMax = value.HasValue;
				if (value == null)
				{
					return;
				}

				_max = value.Value;
			}
		}

		/// <summary>
		/// Lists the included values in the fixed order scaled, raw, min, max, joined by ", ", and
		/// returns "Empty" when no flag is set.
		/// </summary>
		public override string ToString()
		{
			var values = new List<string>();
			if (_includeScaled)
			{
				values.Add($"Scaled: {_scaled}");
			}

			if (_includeRaw)
			{
				values.Add($"Raw: {_raw}");
			}

			if (_includeMin)
			{
				values.Add($"Min: {_min}");
			}

			if (_includeMax)
			{
				values.Add($"Max: {_max}");
			}

			return values.Count > 0 ? string.Join(", ", values) : "Empty";
		}
	}
}
