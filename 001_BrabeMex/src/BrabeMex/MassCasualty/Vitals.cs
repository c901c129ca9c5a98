/*
 * Defines the vital-sign record a victim carries, plus an asset wrapper so a preset set of vitals
 * can be created and shared as a ScriptableObject.
 */
using System;
using UnityEngine;

namespace BrabeMex.MassCasualty
{

	[CreateAssetMenu(fileName = "Vitals", menuName = "BrabeMex/Mass Casualty/Vitals")]
	public class VitalsRef : ScriptableObject
	{
		public Vitals vitals;
	}
	[Serializable]
	public class Vitals
	{
		public int respiratoryRate = 16;
		public int pulse = 110;
		public float bloodPressureOver = 130f;
		public float bloodPressureUnder = 90f;
		public bool radialPulseDetectionTimeUnderTwoSeconds = true;
		public bool cranialNervesNormal = true;
		public float bloodSugarLevel = 5f;
	}
}
