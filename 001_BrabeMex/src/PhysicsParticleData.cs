/*
 * Asset holding one particle's fixed data, created from the asset menu: identity, family, display
 * and description text with their keys and indexes, prefab and color. Mass, charge and spin are
 * strings shown as-is.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PhysicsParticle", menuName = "ScriptableObjects/ParticleData")]
public class PhysicsParticleData : ScriptableObject
{
    public ParticleIdentity particleID;
    public string displayName;
    public int displayNameIndex;
    public string displayNameKey;
    public string mass;
    public string charge;
    public string spin;
    public ParticleFamily family;
    [TextArea]
    public string description;
    public int descriptionIndex;
    public string descriptionKey;
    public GameObject prefab;
    public Color particleColor;
}
