/*
 * Acts as a trash volume. A user object whose rigidbody enters the trigger is frozen and moved
 * from the hover and possessed highlights to the trash highlight. A particle burst sized to its
 * renderers then plays, and only the master client asks the spawner to destroy it, so removal
 * happens once while the effect plays wherever the trigger fires.
 */
using Obi;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class TrashObject : MonoBehaviour
{
    private XRUserTransformable obj;

    [SerializeField]
    private ParticleSystem destroyParticle;

    private void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody == null)
            return;

        if (!other.attachedRigidbody.gameObject.TryGetComponent<XRUserTransformable>(out obj))
            return;

        obj.GetBody.isKinematic = true;
        UserObjectSpawner.Instance.possessedHighlight.Remove(obj.gameObject);
        UserObjectSpawner.Instance.hoverHighlight.Remove(obj.gameObject);
        UserObjectSpawner.Instance.trashHighlight.Add(obj.gameObject);

        destroyParticle.transform.position = obj.transform.position;
        destroyParticle.transform.rotation = obj.transform.rotation;

        // The particle module structs write through to the system, so they need no reassignment.
        var shape = destroyParticle.shape;
        var main = destroyParticle.main;

        shape.shapeType = ParticleSystemShapeType.Box;

        var renderers = obj.GetComponentsInChildren<Renderer>();
        var bounds = renderers[0].bounds;

        foreach (var r in renderers)
        {
            bounds = bounds.GrowBounds(r.bounds);
        }

        // For example, bounds of 1×2×2 give an emitter box of 0.75×1.5×1.5 and a particle size of
        // 0.75, a quarter of the diagonal length 3.
        shape.scale = bounds.size * 0.75f;
        main.startSize = new ParticleSystem.MinMaxCurve(bounds.size.magnitude * 0.25f);

        destroyParticle.Play();

        if (PhotonNetwork.IsMasterClient)
        {
            UserObjectSpawner.Instance.DestroySpawned(obj);
        }
    }
}
