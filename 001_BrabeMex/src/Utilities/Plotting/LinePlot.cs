/*
 * Draws a plot's valid points as one LineRenderer path ordered by x. The path is coloured with a
 * gradient texture whose keys come from coloured points, each placed at its fraction of the path
 * length. BuildPlot does the first pass, which also creates description labels. Later adds, moves
 * and removals go through the base plot and then redraw the whole line via ReorderLineByX without
 * recreating labels. Update keeps the line width proportional to the object's world scale.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Misc;

namespace Utilities.Plotting
{
    public class LinePlot : AbstractPlot
    {
        [Header("Line Plot Settings")]
        [SerializeField] private LineRenderer line;
        [SerializeField] private GameObject pointHandle;
        [SerializeField] private TMPro.TextMeshPro tmpPoints;
        public float lineWidthBeforeScale = 0.125f;
        private float _lineWidthAfterScale;
        private Material _gradientMaterial;
        private Texture _gradientTexture;
        List<PlotData.DataPoint> dataPoints = new List<PlotData.DataPoint>();

        /// <summary>
        /// True until the first line build; Reset turns it back on so a rebuild recreates the
        /// labels.
        /// </summary>
        private bool buildLabels = true;

        protected override void Reset()
        {
            line.positionCount = 0;
            buildLabels = true;
            dataPoints.Clear();
            base.Reset();
        }

        void Update()
        {
            // A width of 0.125 at a world x-scale of 2 gives 0.25.
            _lineWidthAfterScale = lineWidthBeforeScale * transform.lossyScale.x;
            line.startWidth = _lineWidthAfterScale;
            line.endWidth = _lineWidthAfterScale;
        }

        protected override void BuildPlot()
        {
            base.BuildPlot();
            if (!Data.IsValid)
                return;

            var validPoints = Data.Points.Where(p => p.Valid).OrderBy(point => point.Point.x).ToArray();

            SetLinePositionsAndGradient(validPoints);
        }

        public void SetLinePositionsAndGradient(PlotData.DataPoint[] validPoints)
        {
            // Set before the empty check, so an empty point set clears the line.
            line.positionCount = validPoints.Length;

            //early exit if there are no points
            if (validPoints.Length == 0)
                return;

            //updates line visual positions
            line.SetPositions(validPoints.Select(p =>
            {
                // Points are scaled per axis into local line positions; the gradient below uses
                // the unscaled values.
                var x = p.Point.x * Data.XScale;
                var y = p.Point.y * Data.YScale;
                var z = p.Point.z * Data.ZScale;
                
                return new Vector3(x, y, z);
            }).ToArray());

            //list of gradient keys as (color, distance along the line)
            var gradientKeys = new List<(Color, float)>();

            var totalDistance = 0f;
            var lastPos = validPoints[0].Point;

            // Maps each valid point to its position among valid points in data order, not x order,
            // for label IDs. ToDictionary throws if two points are equal.
            var validIndices = Data.Points.Where(p => p.Valid).Select((point, index) => new { point, index })
                .ToDictionary(p => p.point, p => p.index);

            //iterate over each valid point, to set data values and positions for each handle
            for (var validIndex = 0; validIndex < validPoints.Length; validIndex++)
            {
                var point = validPoints[validIndex];
                dataPoints.Add(point);

                if (point.HasDesc && buildLabels)
                    CreateDesc(point, point.Point, validIndices[point]);

                // Running path length in data units; the first point adds 0. Points (0,0), (3,4)
                // and (3,10) give 0, 5 and 11, so their keys land at 0, 0.45 and 1.
                totalDistance += Vector3.Distance(point.Point, lastPos);

                if (point.HasColor)
                    gradientKeys.Add((point.Color, totalDistance));

                lastPos = point.Point;
            }

            //set gradient keys relative to the total distance (i.e 0.1, 0.2, 0.3 etc)
            var gradient = new CustomGradient();
            gradient.blendMode = CustomGradient.BlendMode.Linear;
            foreach (var key in gradientKeys)
            {
                gradient.AddKey(key.Item1, key.Item2 / totalDistance);
            }

            // updates visual representation of gradient & outputs it into a texture
            // texture gets applied to line renderer visual
            if (_gradientMaterial != null) Destroy(_gradientMaterial);
            if (_gradientTexture != null) Destroy(_gradientTexture);
            // A 256-pixel gradient strip, used as the line's main texture.
            var tex = gradient.GetTexture(256);
            _gradientTexture = tex;
            var mat = new Material(Shader.Find("Universal Render Pipeline/Simple Lit"));
            mat.mainTexture = tex;
            line.material = mat;
            _gradientMaterial = mat;

            // Later redraws skip label creation, so moving or adding points doesn't duplicate
            // labels.
            buildLabels = false;
        }

        /// <summary>
        /// Redraws from the current data, with the valid points sorted again by x.
        /// </summary>
        public void ReorderLineByX()
        {
            var validPoints = Data.Points.Where(p => p.Valid).OrderBy(point => point.Point.x).ToArray();
            SetLinePositionsAndGradient(validPoints);
        }

        public override void UpdatePointPosition(PlotData.DataPoint point, Vector3 newPosition)
        {
            base.UpdatePointPosition(point, newPosition);
            ReorderLineByX();
        }
        public override void AddPoint(Vector3 position, Color color, string desc, bool assignID)
        {
            base.AddPoint(position, color, desc, assignID);

            // add point to list
            var addedPoint = Data.Points[Data.Points.Length - 1];
            dataPoints.Add(addedPoint);

            line.positionCount++;
            ReorderLineByX();
        }
        public override void RemovePoint(PlotData.DataPoint point)
        {
            base.RemovePoint(point);
            dataPoints.Remove(point);
            line.positionCount--;
            ReorderLineByX();
        }

        private void GenerateColliders()
        {
            // One capsule per segment, centred at the segment's midpoint and aimed along it.
            // Direction 2 is the Z axis, which matches the forward set below.
            for (int i = 1; i < line.positionCount; i++)
            {
                GameObject obj = new GameObject();
                var coll = obj.AddComponent<CapsuleCollider>();
                obj.transform.parent = transform;
                coll.transform.localPosition = line.GetPosition(i - 1) + (line.GetPosition(i) - line.GetPosition(i - 1)) * .5f;
                coll.radius = 0.05f;
                coll.direction = 2;
                coll.gameObject.layer = LayerMask.NameToLayer("NoCollideWithPlayerOrHand");
                var dir = (line.GetPosition(i) - line.GetPosition(i - 1)).normalized;

                obj.transform.forward = dir;

                // The capsule's height is a tenth of the segment's length.
                coll.height = Vector3.Distance(line.GetPosition(i), line.GetPosition(i-1)) * 0.1f;
            }
        }
    }
}
