/*
 * Renders plot data as bars: one scaled prefab instance for each valid point whose y is not zero,
 * stored in a point-to-bar lookup so later moves and removals find the right bar. BuildPlot
 * creates the bars and their descriptions. ArrangeBars then, for 2D data only, spaces the bars
 * evenly along x in x order and moves the matching networked point handles to the same x.
 * AddPoint, RemovePoint and UpdatePointPosition change the data through the base plot first and
 * then keep the bars in step; add and remove also re-run ArrangeBars.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using BrabeMex.Misc;

namespace Utilities.Plotting
{
    public class BarPlot : AbstractPlot
    {
        [Header("Bar Plot Settings")]
        [SerializeField] GameObject barPrefab;
        public float barWidthBeforeScaling = 1f;
        private float _lastBarWidthBeforeScaling = 1f;

        /// <summary>
        /// Bars are keyed by their data point. Add throws if an equal point already has a bar, so
        /// each key value must be distinct.
        /// </summary>
        private Dictionary<PlotData.DataPoint, BarPlotBar> bars = new Dictionary<PlotData.DataPoint, BarPlotBar>();

        protected override void Reset()
        {
            base.Reset();
            bars.Clear();
        }
        protected override void BuildPlot()
        {
            base.BuildPlot();

            //track valid index, to correctly set ID for description billboards
            var validIndex = 0;

            foreach (var point in Data.Points)
            {
                //cache struct to deal with arrays not able to modify individual elements
                var pointStruct = point;
                if (!pointStruct.Valid)
                    continue;

                // Counted before the zero-height check, so a description ID stays the point's
                // position among all valid points even when that point gets no bar.
                validIndex++;

                if (pointStruct.Point.y == 0)
                    continue;

                CreateNewBar(pointStruct);

                if (pointStruct.HasDesc)
                    CreateDesc(pointStruct, pointStruct.Point.y > 0 ? pointStruct.Point : new Vector3(pointStruct.Point.x, 0f, pointStruct.Point.z), validIndex - 1);
            }

            ArrangeBars();
        }
        private void CreateNewBar(PlotData.DataPoint point)
        {
            GameObject barInstance = Instantiate(barPrefab, transform);
            bars.Add(point, barInstance.GetComponent<BarPlotBar>());

            SpawnedObjects.Add(barInstance);

            //position the bar at the x & z of the point
            //y should be  0 so the bars "grow up" from the base of the attachment point
            barInstance.transform.localPosition = new Vector3(point.Point.x * Data.XScale, 0, point.Point.z * Data.ZScale);
            // Height is y × YScale × 20, so y 0.5 with YScale 0.1 gives a scale of 1. A negative y
            // gives a negative scale, so the bar extends below the base.
            barInstance.transform.localScale = new Vector3(1 * barWidthBeforeScaling, point.Point.y * Data.YScale * 20, 1 * barWidthBeforeScaling);


            if (barInstance.IsTaggedAs("colorable"))
                barInstance.GetComponentInChildren<MeshRenderer>().material.color = point.hasColor ? point.Color : color;
        }
        public void ArrangeBars()
        {
            // Skipped for empty data and for data with any positive z extent. LimZ stays at or
            // below 0 when no z values were read.
            if (Data.LimZ > 0 || Data.Points.Length == 0)
                return;

            var biggestInMagnitude = Mathf.Max(Data.LimX, Data.LimY, Data.LimZ);

            //track valid index, to correctly set ID for description billboards
            var validIndex = 0;
            Dictionary<PlotData.DataPoint, int> validIndices = new Dictionary<PlotData.DataPoint, int>();

            List<PlotData.DataPoint> validNonZeroPoints = new List<PlotData.DataPoint>();

            foreach (var point in Data.Points)
            {
                var valid = point;
                if (!valid.Valid)
                    continue;

                validIndices[valid] = validIndex;

                validIndex++;
                if (valid.Point.y == 0)
                    continue;

                validNonZeroPoints.Add(valid);
            }

            validNonZeroPoints.Sort((a, b) => a.Point.x.CompareTo(b.Point.x));

            // The slots are spread over the largest limit. With LimX 10, LimY 4 and three bars,
            // width is 3.33 and the x positions are 3.33, 6.67 and 10. With negatives the slots
            // double and start at -LimX, giving -3.33, 3.33 and 10.
            var width = biggestInMagnitude / validNonZeroPoints.Count;

            if (usingNegative)
                width *= 2;

            var lastAddedX = usingNegative ? -Data.LimX : 0;

            foreach (var valid in validNonZeroPoints)
            {
                var barTransform = bars[valid].transform;
                var newPos = lastAddedX + width;
                barTransform.localPosition = new Vector3(newPos, barTransform.localPosition.y, barTransform.localPosition.z);

                // Handles are indexed by a point's position among valid points, which is why
                // validIndices also counts zero-height points.
                var pointHandleIndex = validIndices[valid];

                var oldPointHandlePos = pointHandles[pointHandleIndex].transform.localPosition;
                var newPointHandlePos = new Vector3(newPos, oldPointHandlePos.y, oldPointHandlePos.z);
                // Ownership of the handle's PhotonView is requested before its position is
                // changed.
                pointHandles[pointHandleIndex].GetComponent<PhotonView>().RequestOwnership();
                pointHandles[pointHandleIndex].GetComponent<LocalPositionConstraint>().SetNewPos(newPointHandlePos);
                pointHandles[pointHandleIndex].transform.localPosition = newPointHandlePos;
                lastAddedX = newPos;
            }
        }

        public override void UpdatePointPosition(PlotData.DataPoint point, Vector3 newPosition)
        {
            base.UpdatePointPosition(point, newPosition);
            if (bars.ContainsKey(point))
            {
                var bar = bars[point];
                bar.transform.localPosition = new Vector3(newPosition.x, 0f, newPosition.z);
                bar.transform.localScale = new Vector3(1 * barWidthBeforeScaling, newPosition.y * Data.YScale * 20, 1 * barWidthBeforeScaling);
                _lastBarWidthBeforeScaling = barWidthBeforeScaling;

                // The entry is removed and re-added because the point's value changes. Leaving the
                // old key would make later lookups with the moved point miss this bar.
                bars.Remove(point);
                point.Point = newPosition;
                bars.Add(point, bar);
            }
        }

        public override void RemovePoint(PlotData.DataPoint point)
        {
            // The bar is destroyed before the base removal, and the remaining bars are respaced
            // afterwards.
            if (bars.TryGetValue(point, out var oldBar))
            {
                bars.Remove(point);
                Destroy(oldBar.gameObject);
            }

            base.RemovePoint(point);

            ArrangeBars();
        }
        public override void AddPoint(Vector3 position, Color color, string desc, bool assignID)
        {
            base.AddPoint(position, color, desc, assignID);
            // The new point is taken as the last element of Data.Points.
            CreateNewBar(Data.Points[Data.Points.Length - 1]);
            ArrangeBars();
        }
    }
}
