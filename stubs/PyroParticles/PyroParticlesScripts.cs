// Stands in for the Pyro Particles asset's effect scripts (DigitalRuby.PyroParticles) that 001's PyroParticlesTypes names: plain.
using UnityEngine;

namespace DigitalRuby.PyroParticles
{
    public class FireProjectileScript : MonoBehaviour { }

    public class MeteorSwarmScript : MonoBehaviour { }
}
