/*
 * Holds a casualty's ailments and current vital signs, and judges hemodynamic stability from fixed
 * vital-sign bands. Awake builds a lookup of the serialized ailments keyed by lower-cased label,
 * and Treat uses it so callers can name an ailment in any case. AddAilment and RemoveAilment keep
 * the list and the lookup in step. The heart and respiratory rate setters also pass the value to
 * the sibling Victim component, while the blood pressure and sugar setters change only the Vitals
 * data.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.MassCasualty
{
	[Serializable]
	public class Ailment
	{
		/// <summary>
		/// Lower-cased, this becomes the lookup key, so labels must be unique ignoring case.
		/// </summary>
		public string label;
		public string description;

		[DisableIf("true")]
		public bool diagnosed;
		public bool isADiagnosis;

		[DisableIf("true")]
		public bool treated;
		public UnityEvent onTreat;

		[HideInInspector]
		public TMPro.TextMeshProUGUI tmpTreatment;

		[HideInInspector]
		public TMPro.TextMeshProUGUI tmpDiagnosed;

		/// <summary>
		/// Sets treated before invoking listeners, so a listener that reads treated already sees
		/// true.
		/// </summary>
		public void Treat()
		{
			treated = true;
			onTreat?.Invoke();
		}
		public bool treatableNow = true;
	}

	public class VictimStatus : MonoBehaviour
	{
		[SerializeField]
		private List<Ailment> ailments = new List<Ailment>();
		public Dictionary<string, Ailment> ailmentMap = new Dictionary<string, Ailment>();

		private Victim victimRef; 

		public Vitals vitals;

		[Range(0,10)]
		private int painLevel;
		[SerializeField][MinMaxSlider(0,10)]
		private Vector2Int painRange;

		public bool isConscious = true;
		public bool canBeStabilizedNow = true;

		public UnityEvent onAnyTreat;
		/// <summary>
		/// All five checks are combined with AND. With the Vitals defaults the pulse is 110, which
		/// fails the pulse band, so a new victim starts unstable.
		/// </summary>
		public bool IsStable()//hemodynamically
		{
			bool res = true;
			res &= IsPulseStable;
			res &= IsBloodSugarStable;
			res &= IsBloodPressureStable;
			res &= AreCranialNervesStable;
			res &= IsRespiratoryRateStable;
			return res;
		}

		public bool IsPulseStable => (vitals.pulse <= 100 && vitals.pulse > 60);
		public bool IsBloodSugarStable => vitals.bloodSugarLevel < 7 && vitals.bloodSugarLevel > 4;
		public bool IsBloodPressureStable => vitals.bloodPressureOver < 180 && vitals.bloodPressureUnder < 120;
		public bool IsRespiratoryRateStable => vitals.respiratoryRate < 20 && vitals.respiratoryRate > 12;
		public bool AreCranialNervesStable => true;
		public void SetBloodSugar(float val)
		{
			vitals.bloodSugarLevel = val;
		}

		private void Awake()
		{
			// Dictionary.Add throws on a repeated key, so two ailments whose labels differ only in
			// case stop this loop.
			foreach (var v in ailments)
				ailmentMap.Add(v.label.ToLower(), v);

			victimRef = GetComponent<Victim>();
		}

		public void ActivateObservation()
		{
		}
		public void DeactiveObservation()
		{
		}

		public void SetHeartRate(int newVal)
		{
			vitals.pulse = newVal;
			victimRef.SetHeartRate(newVal);
		}
		public void SetRespiratoryRate(int newVal)
		{
			vitals.respiratoryRate = newVal;
			victimRef.SetRespiratoryRate(newVal);
		}
		public void SetBloodPressureOver(int newVal)
		{
			vitals.bloodPressureOver = newVal;
		}
		public void SetBloodPressureUnder(int newVal)
		{
			vitals.bloodPressureUnder = newVal;
		}
		public void AddAilment(Ailment toAdd)
		{
			// The Contains guard stops a second add of the same instance, which would otherwise
			// throw when it reaches the map.
			if (ailments.Contains(toAdd)) return;
			ailments.Add(toAdd);
			ailmentMap.Add(toAdd.label.ToLower(), toAdd);
		}
		public void RemoveAilment(Ailment toRemove)
		{
			if (!ailments.Contains(toRemove)) return;
			ailments.Remove(toRemove);
			ailmentMap.Remove(toRemove.label.ToLower());
		}
		public void Treat(string key)
		{
			key = key.ToLower();
			// if key isn't valid, return
			if (!ailmentMap.ContainsKey(key)) return;
			Ailment curAilment = ailmentMap[key];
			
			// if the ailment hasn't been treated, set it to treated and call its onTreat event
			if (curAilment.treated) return;
			// onAnyTreat fires only on the first treatment of a known ailment, and it fires before
			// that ailment's own onTreat.
			onAnyTreat?.Invoke();
			curAilment.Treat();
			
		}

		public void AlleviatePain(int amount)
		{
			// Pain never drops below zero; for example, 3 minus 5 ends at 0.
			painLevel -= amount;
			if (painLevel < 0)
				painLevel = 0;
		}
	}
}
