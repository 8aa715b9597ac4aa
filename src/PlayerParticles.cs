using System;
using UnityEngine;

/// <summary>
/// Particle systems a player plays on its own events.
/// </summary>
[Serializable]
public class PlayerParticles
{
    public ParticleSystem death;
    public ParticleSystem spawn;
    public ParticleSystem deflect;
    public ParticleSystem dashForward;
    public ParticleSystem activeReady;
    public ParticleSystem healthPickUp;
    public ParticleSystem orbPickUp;
}
