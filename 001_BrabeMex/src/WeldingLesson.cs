/*
 * Asset listing a welding lesson's steps. Weld checks each step's tool and goal, and a point step
 * completes when every entry in points, given in the welded object's local space, has been hit.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "newWeldingLesson", menuName = "CYSAVO/Welding/WeldingLesson")]

public sealed class WeldingLesson : ScriptableObject
{
    public enum Goal
    {
        Line,
        Point,
        Slag,
    }

    [System.Serializable]
    public sealed class WeldingStep
    {
        [TextArea(3, 10)] public string instructions, translationKey;
        public Weld.Tool tool;
        public Goal goal;
        public Vector3[] points;
        public int slagNum;
        public bool ignoreStraightness;
        public string[] stepStartIndicator, stepEndIndicator;
        public string labReportOnSuccess;
    }

    public WeldingStep[] steps;
    public int objectiveIndex;
}
