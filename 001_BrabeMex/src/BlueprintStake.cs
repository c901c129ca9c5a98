/*
 * A piece that is also a node in the blueprint's circular stake ring. It registers as a piece and
 * joins the ring in Awake. After each move it refreshes its own labels and both neighbours', since
 * the previous stake's distance and the next stake's angle depend on its position.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class BlueprintStake : BlueprintPiece
{
    public float nextDistance = 0;

    public BlueprintStake prevStake;
    public BlueprintStake nextStake;

    [SerializeField] private TextMeshPro distanceMeasurement;
    [SerializeField] private TextMeshPro angleMeasurement;

    protected override void Start()
    {
        base.Start();
        onMove += (a, b, c) =>
        {
            GlobalUpdate();
        };
    }

    protected override void Awake()
    {
        base.Awake();

        blueprint.AddStake(this, prevStake, nextStake);
    }

    void GlobalUpdate()
    {
        UpdateMeasurement();
        nextStake.UpdateMeasurement();
        prevStake.UpdateMeasurement();
    }

    public void UpdateMeasurement()
    {
        var distance = Vector3.Distance(this.transform.localPosition, nextStake.transform.localPosition);

        distanceMeasurement.transform.position =
            this.transform.parent.TransformPoint(Vector3.Lerp(this.transform.localPosition
            , nextStake.transform.localPosition, 0.5f))
            + new Vector3(0, 1, 0);

        // The factor turns metres into feet, so 2 units print as 6.56 ft.
        distanceMeasurement.text = string.Format("{0:0.##} ft", 3.28084f * distance);

        angleMeasurement.transform.position = this.transform.position + new Vector3(0, 1, 0);

        // The angle between the lines to the next and previous stakes, from 0 to 180 degrees; a
        // square's corners read 90°.
        angleMeasurement.text = string.Format("{0:0.#}°", Vector3.Angle(nextStake.transform.position - this.transform.position,
            prevStake.transform.position - this.transform.position));
    }
}
