/*
 * Takes a random object from a pool at spawnTransform and throws it with a random impulse and
 * spin. SpawnObject is an inspector button that subclasses can override while reusing
 * ApplySpawnImpulse.
 */
using UnityEngine;
using NaughtyAttributes;

public class GenericSpawner : MonoBehaviour
{

    [SerializeField]
    protected Transform spawnTransform;

    [SerializeField]
    protected Collider[] wallColliders;
    [SerializeField] 
    protected ObjPool objectPool;

    [Header("Spawn Force (Impulse)")]
    [SerializeField] 
    protected Vector2 forceX = new Vector2(-0.4f, 0.4f);
    [SerializeField] 
    protected Vector2 forceY = new Vector2(-1.2f, -0.4f);
    [SerializeField] 
    protected Vector2 forceZ = new Vector2(-0.4f, 0.4f);

    [Header("Spawn Torque (Optional)")]
    [SerializeField] 
    protected Vector2 torqueMinMax = new Vector2(-2.5f, 2.5f);

    [Button]
    public virtual void SpawnObject() // Note: Virtual because I want to press the button in the inspector, still
    { 
      // Spawned with identity rotation; a null result from the pool ends the spawn without error.
      GameObject obj = objectPool.GetRandomObj(spawnTransform.position, Quaternion.identity);
      if (obj == null)
          return;

      Rigidbody rb = obj.GetComponent<Rigidbody>();
      ApplySpawnImpulse(rb);
    }

    protected void ApplySpawnImpulse(Rigidbody rb)
    {
        // Objects without a Rigidbody stay where the pool placed them.
        if (!rb) return;

        // Each axis is drawn on its own between its range's x and y; the default forceY range is
        // all negative, so objects are pushed downward.
        Vector3 impulse = new Vector3(
            Random.Range(forceX.x, forceX.y),
            Random.Range(forceY.x, forceY.y),
            Random.Range(forceZ.x, forceZ.y)
        );
        rb.AddForce(impulse, ForceMode.Impulse);

        // optional tumble
        Vector3 torque = Random.insideUnitSphere * Random.Range(torqueMinMax.x, torqueMinMax.y);
        // Torque is a random vector inside the unit sphere times a magnitude from torqueMinMax,
        // which can be negative and so flip the spin.
        rb.AddTorque(torque, ForceMode.Impulse);
    }
}
