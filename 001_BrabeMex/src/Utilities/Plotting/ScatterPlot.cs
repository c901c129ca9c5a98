/*
 * Draws plot data as particles, one for each valid data point, each with infinite lifetime so it
 * stays visible. BuildPlot fills a dictionary from data points to particles. The add, move and
 * remove overrides edit that dictionary and then push every value to the particle system again, so
 * the dictionary holds exactly what is drawn.
 */
using System.Linq;
using UnityEngine;

namespace Utilities.Plotting
{
    public class ScatterPlot : AbstractPlot
    {
        [Header("Scatter Plot Settings")]
        [SerializeField]
        private ParticleSystem particles;
        [SerializeField]
        private float pointSize = 0.25f;

        /// <summary>
        /// Keyed by data point, so any change to a point's particle goes through this map.
        /// </summary>
        private System.Collections.Generic.Dictionary<PlotData.DataPoint, ParticleSystem.Particle> particleDict = new System.Collections.Generic.Dictionary<PlotData.DataPoint, ParticleSystem.Particle>();

        protected override void Reset()
        {
            // Stops emission and wipes both the drawn particles and the map before the base reset.
            particles.Stop();
            particles.Clear();
            particleDict.Clear();
            base.Reset();
        }

        protected override void BuildPlot()
        {
            base.BuildPlot();

            if (!Data.IsValid)
            {
                return;
            }

            // Capacity matches the valid points: for 10 points with 3 invalid, maxParticles
            // becomes 7. With 0 valid points it becomes 0 before the early return.
            var validPoints = Data.Points.Where(p => p.Valid).ToArray();
            var mainModule = particles.main;
            mainModule.maxParticles = validPoints.Length;

            if (validPoints.Length == 0)
            {
                return;
            }

            for (int i = 0; i < validPoints.Length; i++)
            {
                var point = validPoints[i];
                // Each axis is scaled on its own: (2, 3, 0) with XScale 0.5 and the other scales 1
                // gives (1, 3, 0).
                var scaledPoint = new Vector3(point.Point.x * Data.XScale, point.Point.y * Data.YScale, point.Point.z * Data.ZScale);
                // Add throws on a point that is already a key, so the map must not already hold
                // these points.
                particleDict.Add(point, new ParticleSystem.Particle
                {
                    startLifetime = float.PositiveInfinity,
                    startColor = point.HasColor ? point.Color : color,
                    position = scaledPoint,
                    startSize = pointSize
                });

                if (point.HasDesc)
                {
                    // Receives the unscaled position and the index within the valid points, not
                    // within Data.Points.
                    CreateDesc(point, point.Point, i);
                }
            }

            particles.SetParticles(particleDict.Values.ToArray());
        }

        public override void UpdatePointPosition(PlotData.DataPoint point, Vector3 newPosition)
        {
            base.UpdatePointPosition(point, newPosition);
            var particle = particleDict[point];
            // newPosition is used as given, with no axis scales applied.
            particle.position = newPosition;
            // The key is removed before its Point changes and re-added afterwards, so a key whose
            // hash depends on its position is never left under an old hash.
            particleDict.Remove(point);
            point.Point = newPosition;
            particleDict.Add(point, particle);
            particles.SetParticles(particleDict.Values.ToArray());
        }

        public override void AddPoint(Vector3 position, Color color, string desc, bool assignID)
        {
            base.AddPoint(position, color, desc, assignID);
            var particle = new ParticleSystem.Particle
            {
                startLifetime = float.PositiveInfinity,
                startColor = color,
                position = Vector3.Scale(position, new Vector3(Data.XScale, Data.YScale, Data.ZScale)),
                startSize = pointSize
            };
            // The key is the last entry of Data.Points, taken as the point that base.AddPoint just
            // added.
            particleDict.Add(Data.Points[Data.Points.Length - 1], particle);
            var mainModule = particles.main;
            // Capacity only grows here, never below what it was.
            mainModule.maxParticles = Mathf.Max(mainModule.maxParticles, particleDict.Count);
            particles.SetParticles(particleDict.Values.ToArray());
        }

        public override void RemovePoint(PlotData.DataPoint point)
        {
            // Removing a point that is not in the map does nothing, and the remaining particles
            // are redrawn before the base removal.
            particleDict.Remove(point);
            particles.SetParticles(particleDict.Values.ToArray());
            base.RemovePoint(point);
        }
    }
}
