/*
 * Draws a pour stream as a two-point LineRenderer that grows downward from the object's local
 * origin each tick. Once a downward raycast hits something, the stream's end is pinned to the hit.
 * Each hit raises onPourHit and calls StartFill on a newly reached Fillable. EndFill is sent when
 * the stream leaves that Fillable or the pour ends. BeginPour and EndPour start and stop the
 * routine. Enabling the object with pourOnAwake set starts it, and disabling ends it. A finite
 * pour drains amountLeft each tick and stops itself at zero.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;

namespace BrabeMex
{
    [RequireComponent(typeof(LineRenderer))]
    public class Pourable : MonoBehaviour
    {
        [SerializeField] private GameObject startPoint, endPoint;

        private LineRenderer lineRenderer;

        [SerializeField] protected float timeTick = 0.02f;
        [SerializeField] protected float pourSpeed = 0.1f;
        [SerializeField] private bool infinitePour = true;
        [SerializeField] [NaughtyAttributes.DisableIfAttribute("true")] private bool isPouring;

        [SerializeField] private bool createSpill;
        [SerializeField] [ShowIf("createSpill")] private GameObject spillPrefab;

        public bool createSplash;
        [SerializeField] [ShowIf("createSplash")] private GameObject splashPrefab;

        private IEnumerator pourRoutine;
        [SerializeField] private bool pourOnAwake;
        [SerializeField] [NaughtyAttributes.HideIf("infinitePour")]
        protected float amountLeft = 1f;

        public UnityEvent<Collider> onPourHit;

        private RaycastHit hit;
        [NaughtyAttributes.ShowNonSerializedField]
        private Fillable fillable;
        [NaughtyAttributes.ShowNonSerializedField]
        private Fillable lastFillable;


        public void BeginPour()
        {
            // A second BeginPour while pouring is ignored, and an emptied finite pour cannot
            // restart. The exact zero test works because the routine clamps amountLeft to 0.
            if(isPouring)
                return;

            if(amountLeft == 0f && !infinitePour)
                return;

            pourRoutine = PourRoutine();
            StartCoroutine(pourRoutine);
        }

        public void EndPour()
        {
            if (!isPouring)
                return;

            StopCoroutine(pourRoutine);
            isPouring = false;
            if (lastFillable != null)
                lastFillable.EndFill();
            lastFillable = null;
            // Setting both points to zero collapses the stream onto the local origin, hiding it
            // and making the next pour grow from nothing.
            lineRenderer.SetPositions(new Vector3[2]);
        }

        protected void OnEnable()
        {
            lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.positionCount = 2;
            lineRenderer.SetPositions(new Vector3[2]);
            if(pourOnAwake)
                BeginPour();
        }

        private void OnDisable()
        {
            EndPour();
            lineRenderer.SetPositions(new Vector3[2]);
        }

        private void PourCollide(Collider col)
        {
            onPourHit?.Invoke(col);
            // StartFill is sent only when the hit Fillable differs from the one hit on the last
            // tick, so holding the stream on one target starts it once.
            if (hit.collider.gameObject.TryGetComponent<Fillable>(out fillable) && fillable != lastFillable)
                fillable.StartFill();
        }

        protected IEnumerator PourRoutine()
        {
            isPouring = true;

            while (true)
            {
                Vector3 origin = lineRenderer.GetPosition(0);
                Vector3 last = lineRenderer.GetPosition(lineRenderer.positionCount - 1);

                // The ray starts at point 0 in world space and reaches only as far as the stream
                // is currently long, so it finds only surfaces the stream has grown to.
                if (Physics.Raycast(transform.TransformPoint(origin), Vector3.down, out hit, Vector3.Distance(origin, last)))
                {
                    lineRenderer.SetPosition(lineRenderer.positionCount - 1, transform.InverseTransformPoint(hit.point));
                    PourCollide(hit.collider);
                }
                else
                {
                    // A miss extends the end by pourSpeed straight down. With 0.1 and a timeTick
                    // of 0.02, the stream grows about 5 units per second.
                    lineRenderer.SetPosition(lineRenderer.positionCount - 1, last + transform.InverseTransformDirection(Vector3.down * pourSpeed));
                    fillable = null;
                }

                // EndFill is sent once the stream stops landing on the previous Fillable.
                if(lastFillable != null && fillable != lastFillable)
                    lastFillable.EndFill();

                lastFillable = fillable;
                endPoint.transform.localPosition = lineRenderer.GetPosition(lineRenderer.positionCount - 1);

                if(!infinitePour)
                {
                    // The drain is pourSpeed per tick, whatever timeTick is. With 0.1, a full
                    // amount of 1 empties after 10 ticks.
                    amountLeft = Mathf.Clamp(amountLeft - pourSpeed * 1f, 0f, 1f);
                    if(amountLeft == 0f)
                    {
                        if(lastFillable != null)
                            lastFillable.EndFill();
                        lastFillable = null;
                        lineRenderer.SetPositions(new Vector3[2]);
                        isPouring = false;
                        yield break;
                    }
                }

                //Wait Tick
                yield return new WaitForSeconds(timeTick);
            }
        }
    }
}
