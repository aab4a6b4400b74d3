// Stand-in for UnityEngine.ParticleSystem: its modules keep the values set on them; no particle is simulated or drawn.
// As in Unity, a module is a struct that reads and writes its particle system, so a copy still sets the system.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemEmitterVelocityMode { Transform, Rigidbody, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12 }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; this.constant = constant; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            // the multiplier of a curve, the value of a constant
            internal float multiplier { get => mode == ParticleSystemCurveMode.Constant ? constant : curveMultiplier; set { if (mode == ParticleSystemCurveMode.Constant) constant = value; else curveMultiplier = value; } }
        }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Color32 startColor { get; set; }
            public Vector3 startSize3D { get; set; }
        }

        class MainData : ModuleData
        {
            public float duration = 5f, startSpeed = 5f;
            public bool loop = true, playOnAwake = true, startSize3D;
            public int maxParticles = 1000;
            public ParticleSystemEmitterVelocityMode emitterVelocityMode = ParticleSystemEmitterVelocityMode.Rigidbody;
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public MinMaxCurve startLifetime = 5f, startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f;
        }
        public struct MainModule
        {
            readonly MainData d;
            internal MainModule(ParticleSystem ps) { d = ps.maindata; }
            public float duration { get => d.duration; set => d.duration = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public int maxParticles { get => d.maxParticles; set => d.maxParticles = Math.Max(0, value); }
            public ParticleSystemEmitterVelocityMode emitterVelocityMode { get => d.emitterVelocityMode; set => d.emitterVelocityMode = value; }
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public float startLifetimeMultiplier { get => d.startLifetime.multiplier; set => d.startLifetime.multiplier = value; }
            public float startSpeedMultiplier { get => d.startSpeed; set => d.startSpeed = value; }
            public bool startSize3D { get => d.startSize3D; set => d.startSize3D = value; }
            // as in Unity, startSize is the X size
            public MinMaxCurve startSize { get => d.startSizeX; set => d.startSizeX = value; }
            public float startSizeMultiplier { get => d.startSizeX.multiplier; set => d.startSizeX.multiplier = value; }
            public MinMaxCurve startSizeX { get => d.startSizeX; set => d.startSizeX = value; }
            public float startSizeXMultiplier { get => d.startSizeX.multiplier; set => d.startSizeX.multiplier = value; }
            public MinMaxCurve startSizeY { get => d.startSizeY; set => d.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => d.startSizeZ; set => d.startSizeZ = value; }
        }

        class ShapeData : ModuleData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public Vector3 rotation, scale = Vector3.one;
        }
        public struct ShapeModule
        {
            readonly ShapeData d;
            internal ShapeModule(ParticleSystem ps) { d = ps.shapedata; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public ParticleSystemShapeType shapeType { get => d.shapeType; set => d.shapeType = value; }
            public float radius { get => d.radius; set => d.radius = value; }
            public Vector3 rotation { get => d.rotation; set => d.rotation = value; }
            public Vector3 scale { get => d.scale; set => d.scale = value; }
        }

        class EmissionData : ModuleData { public MinMaxCurve rateOverTime = 10f; }
        public struct EmissionModule
        {
            readonly EmissionData d;
            internal EmissionModule(ParticleSystem ps) { d = ps.emissiondata; }
            public float rateOverTimeMultiplier { get => d.rateOverTime.multiplier; set => d.rateOverTime.multiplier = value; }
        }

        class ColorData : ModuleData { public bool enabled; public MinMaxGradient color = new MinMaxGradient(Color.white); }
        public struct ColorOverLifetimeModule
        {
            readonly ColorData d;
            internal ColorOverLifetimeModule(ParticleSystem ps) { d = ps.colordata; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxGradient color { get => d.color; set => d.color = value; }
        }

        class SizeData : ModuleData { public bool enabled; public MinMaxCurve size = 1f; }
        public struct SizeOverLifetimeModule
        {
            readonly SizeData d;
            internal SizeOverLifetimeModule(ParticleSystem ps) { d = ps.sizedata; }
            public bool enabled { get => d.enabled; set => d.enabled = value; }
            public MinMaxCurve size { get => d.size; set => d.size = value; }
        }

        MainData maindata = new MainData();
        ShapeData shapedata = new ShapeData();
        EmissionData emissiondata = new EmissionData();
        ColorData colordata = new ColorData();
        SizeData sizedata = new SizeData();
        Particle[] particles = new Particle[0];

        // a copy gets its own module values
        internal override Object clone(Dictionary<object, object> map)
        {
            var c = (ParticleSystem)base.clone(map);
            c.maindata = (MainData)c.maindata.copy(); c.shapedata = (ShapeData)c.shapedata.copy(); c.emissiondata = (EmissionData)c.emissiondata.copy();
            c.colordata = (ColorData)c.colordata.copy(); c.sizedata = (SizeData)c.sizedata.copy();
            c.particles = (Particle[])particles.Clone();
            return c;
        }
        class ModuleData { public object copy() => MemberwiseClone(); }

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public void SetParticles(Particle[] particles, int size)
        {
            int n = Math.Max(0, Math.Min(size, particles?.Length ?? 0));
            this.particles = new Particle[Math.Min(n, maindata.maxParticles)];
            Array.Copy(particles ?? new Particle[0], this.particles, this.particles.Length);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderSpace alignment { get; set; }
    }
}
