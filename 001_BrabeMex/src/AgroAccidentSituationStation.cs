/*
 * Holds one station's person model, tip and place point. Awake caches the person's animator and
 * skinned renderers. Subscribe routes the place point's highlight start and stop to the owning
 * AgroAccident, and SetMaterial recolours every cached renderer.
 */
using UnityEngine;
using UnityEngine.Events;

public class AgroAccidentSituationStation : MonoBehaviour
{
    public string internalName;
    public GameObject person;
    public GameObject tip;


    public DalmebexPlacePoint placePoint;

    [HideInInspector]
    public Animator animator;

    private SkinnedMeshRenderer[] renderers;

    /// <summary>
    /// Needs person assigned; AgroAccident reads the animator and calls SetMaterial only after this
    /// has run.
    /// </summary>
    void Awake() {
        animator = person.GetComponent<Animator>();
        renderers = person.GetComponentsInChildren<SkinnedMeshRenderer>();
    }

    public void Subscribe(AgroAccident accident) {
        placePoint.onHighlight.AddListener(() =>
        {
            accident.Highlight(this);
        });

        placePoint.onStopHighlight.AddListener(() =>
        {
            accident.StopHighlight(this);
        });
    }

    public void SetMaterial(Material mat) {
        foreach (var renderer in renderers) {
            renderer.sharedMaterial = mat;
        }
    }
}
