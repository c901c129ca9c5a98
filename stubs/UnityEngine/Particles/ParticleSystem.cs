// Stands in for UnityEngine.ParticleSystem: plays, pauses and stops; its modules are handles onto the system's own settings, so what is set through them is kept; no particle is ever simulated, but the particles (and their custom data) set on it are kept and read back.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ParticleSystemCustomData { Custom1, Custom2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, Rectangle = 18, Sprite = 19 }

    // The values a module keeps, by property name.
    [Serializable]
    public class ParticleModuleSettings
    {
        [SerializeField] List<string> names = new List<string>();
        [SerializeField] List<object> values = new List<object>();

        internal T Get<T>(T fallback, [CallerMemberName] string name = null)
        {
            int i = names.IndexOf(name);
            return i >= 0 ? (T)values[i] : fallback;
        }
        internal void Set<T>(T value, [CallerMemberName] string name = null)
        {
            int i = names.IndexOf(name);
            if (i >= 0) values[i] = value; else { names.Add(name); values.Add(value); }
        }
    }

    public partial class ParticleSystem : Component
    {
        [SerializeField] ParticleModuleSettings m_Main = new ParticleModuleSettings();
        [SerializeField] ParticleModuleSettings m_Emission = new ParticleModuleSettings();
        [SerializeField] ParticleModuleSettings m_Shape = new ParticleModuleSettings();
        [SerializeField] ParticleModuleSettings m_Noise = new ParticleModuleSettings();
        [SerializeField] ParticleModuleSettings m_VelocityOverLifetime = new ParticleModuleSettings();
        [SerializeField] ParticleModuleSettings m_Trails = new ParticleModuleSettings();
        bool playing, paused;
        Particle[] kept = new Particle[0];
        readonly List<Vector4>[] keptCustom = { new List<Vector4>(), new List<Vector4>() };

        void Awake() { if (main.playOnAwake) Play(false); }

        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing && !paused; } }
        public int particleCount { get { return kept.Length; } }
        public float time { get; set; }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }
        public void Play() { Play(true); }
        /// <summary>
        /// Play only sets the flags, so unlike Unity it neither emits particles nor moves time
        /// forward.
        /// </summary>
        public void Play(bool withChildren) { foreach (var ps in Systems(withChildren)) { ps.playing = true; ps.paused = false; } }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var ps in Systems(withChildren)) if (ps.playing) { ps.playing = false; ps.paused = true; } }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // StopEmittingAndClear here only sets time to zero and keeps the stored particles, so
            // particleCount stays the same, whereas Unity also removes the particles.
            foreach (var ps in Systems(withChildren)) { ps.playing = false; ps.paused = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.time = 0f; }
        }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var ps in Systems(withChildren)) { ps.kept = new Particle[0]; ps.keptCustom[0].Clear(); ps.keptCustom[1].Clear(); } }
        public bool IsAlive() { return IsAlive(true); }
        /// <summary>
        /// Only the play and pause flags count, so a stopped system that still holds particles
        /// reports not alive, unlike Unity, which also counts living particles.
        /// </summary>
        public bool IsAlive(bool withChildren) { foreach (var ps in Systems(withChildren)) if (ps.playing || ps.paused) return true; return false; }
        /// <summary>
        /// No particle moves; only time changes. It is set to t on restart and advanced by t
        /// otherwise, so with time 1, Simulate(0.5f, true, false) gives 1.5.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { time = restart ? t : time + t; }
        /// <summary>
        /// Empty in this stub: unlike Unity, nothing is emitted and particleCount does not change;
        /// only SetParticles adds particles.
        /// </summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
        public int GetParticles(Particle[] particles) { return GetParticles(particles, particles.Length, 0); }
        public int GetParticles(Particle[] particles, int size) { return GetParticles(particles, size, 0); }
        public int GetParticles(Particle[] particles, int size, int offset)
        {
            int n = Math.Max(0, Math.Min(Math.Min(size, particles.Length), kept.Length - offset));
            Array.Copy(kept, offset, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles) { SetParticles(particles, particles.Length, 0); }
        public void SetParticles(Particle[] particles, int size) { SetParticles(particles, size, 0); }
        public void SetParticles(Particle[] particles, int size, int offset)
        {
            if (offset > 0) { Array.Copy(particles, 0, kept, offset, Math.Min(size, kept.Length - offset)); return; }
            kept = new Particle[Math.Min(size, main.maxParticles)];
            Array.Copy(particles, kept, kept.Length);
            foreach (var custom in keptCustom) if (custom.Count > kept.Length) custom.RemoveRange(kept.Length, custom.Count - kept.Length);
        }
        public int GetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex)
        {
            var custom = keptCustom[(int)streamIndex];
            while (custom.Count < kept.Length) custom.Add(Vector4.zero);
            customData.Clear();
            customData.AddRange(custom);
            return customData.Count;
        }
        public void SetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex)
        {
            var custom = keptCustom[(int)streamIndex];
            custom.Clear();
            custom.AddRange(customData.GetRange(0, Math.Min(customData.Count, kept.Length)));
        }

        public MainModule main { get { return new MainModule(m_Main); } }
        public EmissionModule emission { get { return new EmissionModule(m_Emission); } }
        public ShapeModule shape { get { return new ShapeModule(m_Shape); } }
        public NoiseModule noise { get { return new NoiseModule(m_Noise); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(m_VelocityOverLifetime); } }
        public TrailModule trails { get { return new TrailModule(m_Trails); } }

        public struct MainModule
        {
            readonly ParticleModuleSettings s;
            internal MainModule(ParticleModuleSettings s) { this.s = s; }
            public float duration { get { return s.Get(5f); } set { s.Set(value); } }
            public bool loop { get { return s.Get(true); } set { s.Set(value); } }
            public bool playOnAwake { get { return s.Get(true); } set { s.Set(value); } }
            public MinMaxCurve startLifetime { get { return s.Get(new MinMaxCurve(5f)); } set { s.Set(value); } }
            public float startLifetimeMultiplier { get { return startLifetime.constant; } set { var c = startLifetime; c.constant = value; startLifetime = c; } }
            public MinMaxCurve startSpeed { get { return s.Get(new MinMaxCurve(5f)); } set { s.Set(value); } }
            public MinMaxCurve startSize { get { return s.Get(new MinMaxCurve(1f)); } set { s.Set(value); } }
            public MinMaxGradient startColor { get { return s.Get(new MinMaxGradient(Color.white)); } set { s.Set(value); } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.Get(ParticleSystemSimulationSpace.Local); } set { s.Set(value); } }
            public Transform customSimulationSpace { get { return s.Get<Transform>(null); } set { s.Set(value); } }
            public float simulationSpeed { get { return s.Get(1f); } set { s.Set(value); } }
            public int maxParticles { get { return s.Get(1000); } set { s.Set(value); } }
        }

        public struct EmissionModule
        {
            readonly ParticleModuleSettings s;
            internal EmissionModule(ParticleModuleSettings s) { this.s = s; }
            public bool enabled { get { return s.Get(true); } set { s.Set(value); } }
            public MinMaxCurve rateOverTime { get { return s.Get(new MinMaxCurve(10f)); } set { s.Set(value); } }
        }

        public struct ShapeModule
        {
            readonly ParticleModuleSettings s;
            internal ShapeModule(ParticleModuleSettings s) { this.s = s; }
            public ParticleSystemShapeType shapeType { get { return s.Get(ParticleSystemShapeType.Cone); } set { s.Set(value); } }
            public float radius { get { return s.Get(1f); } set { s.Set(value); } }
            public Vector3 position { get { return s.Get(Vector3.zero); } set { s.Set(value); } }
            public Vector3 scale { get { return s.Get(Vector3.one); } set { s.Set(value); } }
            public Mesh mesh { get { return s.Get<Mesh>(null); } set { s.Set(value); } }
        }

        public struct NoiseModule
        {
            readonly ParticleModuleSettings s;
            internal NoiseModule(ParticleModuleSettings s) { this.s = s; }
            public bool enabled { get { return s.Get(false); } set { s.Set(value); } }
            public MinMaxCurve strength { get { return s.Get(new MinMaxCurve(1f)); } set { s.Set(value); } }
            public float frequency { get { return s.Get(0.5f); } set { s.Set(value); } }
            public MinMaxCurve scrollSpeed { get { return s.Get(new MinMaxCurve(0f)); } set { s.Set(value); } }
            public bool damping { get { return s.Get(true); } set { s.Set(value); } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleModuleSettings s;
            internal VelocityOverLifetimeModule(ParticleModuleSettings s) { this.s = s; }
            public bool enabled { get { return s.Get(false); } set { s.Set(value); } }
            public MinMaxCurve x { get { return s.Get(new MinMaxCurve(0f)); } set { s.Set(value); } }
            public MinMaxCurve y { get { return s.Get(new MinMaxCurve(0f)); } set { s.Set(value); } }
            public MinMaxCurve z { get { return s.Get(new MinMaxCurve(0f)); } set { s.Set(value); } }
            public MinMaxCurve speedModifier { get { return s.Get(new MinMaxCurve(1f)); } set { s.Set(value); } }
        }

        public struct TrailModule
        {
            readonly ParticleModuleSettings s;
            internal TrailModule(ParticleModuleSettings s) { this.s = s; }
            public bool enabled { get { return s.Get(false); } set { s.Set(value); } }
            public MinMaxCurve lifetime { get { return s.Get(new MinMaxCurve(1f)); } set { s.Set(value); } }
            public MinMaxCurve widthOverTrail { get { return s.Get(new MinMaxCurve(1f)); } set { s.Set(value); } }
            public float ratio { get { return s.Get(1f); } set { s.Set(value); } }
            public bool dieWithParticles { get { return s.Get(true); } set { s.Set(value); } }
        }

        // Declared by a part, never obtained (the stand-in system has no colour-over-lifetime settings).
        public struct ColorOverLifetimeModule { }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            /// <summary>
            /// Returns velocity alone, whereas Unity's totalVelocity also adds the velocity that
            /// modules such as velocity over lifetime contribute.
            /// </summary>
            public Vector3 totalVelocity { get { return velocity; } }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float rotation { get; set; }
            /// <summary>
            /// The system argument is ignored and the start size and colour come back unchanged,
            /// whereas Unity applies the size and colour over lifetime settings.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) { return startSize; }
            public Color32 GetCurrentColor(ParticleSystem system) { return startColor; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        [SerializeField] Material m_TrailMaterial;
        public Material trailMaterial { get { return m_TrailMaterial; } set { m_TrailMaterial = value; } }
    }

    public enum ParticleSystemTriggerEventType { Inside, Outside, Enter, Exit }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }
    }

    public static class ParticlePhysicsExtensions
    {
        /// <summary>
        /// These always report no collision events and no trigger particles, and
        /// SetTriggerParticles writes nothing, whereas Unity fills and applies the lists from that
        /// frame's physics events.
        /// </summary>
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents) { collisionEvents.Clear(); return 0; }
        public static int GetTriggerParticles(this ParticleSystem ps, ParticleSystemTriggerEventType type, List<ParticleSystem.Particle> particles) { particles.Clear(); return 0; }
        public static void SetTriggerParticles(this ParticleSystem ps, ParticleSystemTriggerEventType type, List<ParticleSystem.Particle> particles) { }
    }
}
