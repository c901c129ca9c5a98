/*
 * Drives a placement exercise in which a station name chosen at runtime selects an animator
 * trigger, a tip and material feedback on that station's person model. Start hands each station
 * this object so its place point's highlight events call Highlight and StopHighlight, and indexes
 * the stations by internalName. Trigger hides grabbablePerson until EndAttempt shows it again and
 * resets the current station to the placeholder look. FailureAnimation and the SetPerson methods
 * colour the stations and raise onCorrect or onWrong. Subclasses override the virtual members to
 * add effects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AgroAccident : MonoBehaviour
{
    [SerializeField]
    protected GameObject grabbablePerson;
    protected Animator animator;
    [SerializeField]
    protected AgroAccidentSituationStation correctStation;
    protected AgroAccidentSituationStation currentStation;

    [SerializeField]
    private Material placeholderMat;
    [SerializeField]
    private Material normalMat;
    [SerializeField]
    private Material wrongMat;
    [SerializeField]
    private Material correctMat;
    [SerializeField]
    private Material highlightMat;

    [SerializeField]
    protected List<AgroAccidentSituationStation> stations = new List<AgroAccidentSituationStation>();
    private Dictionary<string, AgroAccidentSituationStation> mapStationsByName = new Dictionary<string, AgroAccidentSituationStation>();

    public UnityEvent onCorrect;
    public UnityEvent onWrong;

    protected void Awake() {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Runs after every station's Awake, so each station's animator and renderers are cached before
    /// anything here uses them; a repeated internalName makes Dictionary.Add throw.
    /// </summary>
    protected void Start() {
        foreach (AgroAccidentSituationStation station in stations) {
            station.Subscribe(this);
            mapStationsByName.Add(station.internalName, station);
        }
    }
    /// <summary>
    /// Unknown names return at once, before any state changes. A known name becomes currentStation
    /// and is also the animator trigger name, so the animator needs a trigger with the same name.
    /// </summary>
    public void Trigger(string str) {
        if (!mapStationsByName.ContainsKey(str)) {
            return;
        }

        currentStation = mapStationsByName[str];
        SetPersonNormal();
        animator.SetTrigger(str);

        // This branch is reachable only when a station named "correct" is in the map; it then
        // switches to the inspector's correctStation, which may be a different object.
        if (str == "correct") {
            currentStation = correctStation;
            SetPersonCorrect();
        } else {
            SetPersonNormal();
        }
    
        if (currentStation.tip != null) {
            currentStation.tip?.gameObject.SetActive(true);
        }

        grabbablePerson.SetActive(false);
    }

    /// <summary>
    /// The "fail" trigger goes to the named station's own animator, but SetPersonWrong colours
    /// currentStation, the one last set by Trigger.
    /// </summary>
    public void FailureAnimation(string str) {
        if (!mapStationsByName.ContainsKey(str)) {
            return;
        }

        mapStationsByName[str].animator.SetTrigger("fail");
        SetPersonWrong();
    }
    public virtual void EndAttempt() {
        SetPersonPlaceholder();
        currentStation= null;
        grabbablePerson.SetActive(true);
    }

    public virtual void SetPersonNormal() {
        currentStation.SetMaterial(normalMat);
    }

    public virtual void SetPersonPlaceholder() {
        currentStation.SetMaterial(placeholderMat);
    }

    public virtual void SetPersonWrong() {
        currentStation.SetMaterial(wrongMat);
        onWrong?.Invoke();
    }

    public virtual void SetPersonCorrect() {
        correctStation.SetMaterial(correctMat);
        onCorrect?.Invoke();
        // Every listed station except correctStation is deactivated, leaving only the correct
        // setup visible.
        foreach (AgroAccidentSituationStation station in stations) {
            if (station != correctStation) {
                station.gameObject.SetActive(false);
            }
        }
    }

    public void Highlight(AgroAccidentSituationStation station) {
        station.SetMaterial(highlightMat);
    }

    public virtual void StopHighlight(AgroAccidentSituationStation station) {
        station.SetMaterial(placeholderMat);
    }
}
