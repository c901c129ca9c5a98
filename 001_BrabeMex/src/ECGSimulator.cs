/*
 * Holds a serialized list that pairs each heart condition with an AnimationCurve of waveform
 * points and a noise amplitude.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ECGSimulator : MonoBehaviour
{
    [SerializeField] private List<HeartConditionData> conditions;
    // Start is called before the first frame update
    void Start()
    {
    }

    [System.Serializable]
    public class HeartConditionData
    {
        public ECGSimulator.HeartCondition condition;
        public AnimationCurve points;
        public float noiseAmplitude;
    }

    /// <summary>
    /// The nine conditions have explicit integer values, so serialized data that stores these
    /// numbers keeps its meaning if the entries are reordered.
    /// </summary>
    public enum HeartCondition
    {
        NormalSinusRhythm = 0,
        Bradycardia = 1,
        VentricularFibrillation = 2,
        VentricularTachycardia = 3,
        AtrialFibrillation = 4,
        AtrialFlutter = 5,
        SupraventricularTachycardia = 6,
        TorsadesDePointes = 7,
        Asystole = 8,
    }
}
