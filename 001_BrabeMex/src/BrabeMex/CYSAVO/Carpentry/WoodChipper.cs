/*
 * Feeds a plank into a chipper. TakeWood frees the plank from any hands, freezes it, snaps it to
 * plankTransformRef and starts a coroutine. The coroutine plays sound and particles and pushes the
 * plank along its negative local right axis by eatSpeed each frame, until the plank has moved as
 * far as its largest mesh dimension. It then stops the effects and hides the plank. The trigger
 * collider stays switched off for that whole run. DestroyWood instead destroys the object of the
 * collider's rigidbody outright.
 */
using Autohand;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class WoodChipper : MonoBehaviour
    {
        [SerializeField] AudioSource woodDestroyLoopSource;
        [SerializeField] ParticleSystem ps;
        [SerializeField] Transform plankTransformRef;
        [SerializeField] Collider trigger;
        [SerializeField] float eatSpeed;

        Grabbable grab;
        WoodenPlank plank;

        public UnityEvent onWoodChipperStart;
        public UnityEvent onWoodChipperEnd;

        public void DestroyWood(Collider col)
        {
            Destroy(col.attachedRigidbody.gameObject);
        }

        public void TakeWood(Collider col)
        {
            // plank and grab are stored in fields so that the coroutine can read them.
            if (!col.attachedRigidbody.TryGetComponent(out plank)) { return; }
            if (!plank.TryGetComponent(out grab)) { return; }

            grab.ForceHandsRelease();
            grab.enabled = false;
            grab.body.isKinematic = true;

            plank.transform.position = plankTransformRef.position;
            plank.transform.rotation = plankTransformRef.rotation;

            StartCoroutine(TakeWoodRoutine());
        }

        IEnumerator TakeWoodRoutine()
        {
            woodDestroyLoopSource.Play();

            ps.Play();
            trigger.enabled = false;
            Vector3 plankMeshBounds = plank.meshFilter.mesh.bounds.size;

            float maxDimension = Mathf.Max(plankMeshBounds.x, plankMeshBounds.y, plankMeshBounds.z);

            float distAte = 0;
            onWoodChipperStart?.Invoke();
            // eatSpeed must be positive for this loop to end. Example: a mesh 3.66 long with
            // eatSpeed 0.05 takes 74 frames.
            while (distAte < maxDimension)
            {
                plank.transform.position -= plank.transform.right * eatSpeed;
                distAte += eatSpeed;
                yield return new WaitForEndOfFrame();
            }
            ps.Stop();
            woodDestroyLoopSource.Stop();
            onWoodChipperEnd?.Invoke();
            plank.gameObject.SetActive(false);
            trigger.enabled = true;
        }
    }
}
