/*
 * Sets up a breed-matching round each time the object is enabled or the inspector button is
 * pressed. It shuffles the breed stations over their starting poses, then for each station either
 * locks the name in place and frees the facts, or locks the facts and frees the name. The freed
 * items are what the player must put back, and only their place points feed the station's
 * condition flags. Placement events on those points drive the three highlight managers, the
 * success and wrong effects, and each point's MonoFlag. breedTransforms is filled in OnEnable and
 * must exist before BeginMatchingGame runs.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Arranges the breed stations so that goats are identified as goats and sheep are identified as sheep.
/// Also collects the facts that remain for the player to distribute.
/// </summary>
public class AgricultureBreedMatching : MonoBehaviour
{
    #region highlight and effects managers

    [SerializeField]
    private HighlightManager successHighlight;
    [SerializeField]
    private HighlightManager failHighlight;
    [SerializeField]
    private HighlightManager defaultHighlight;
    
    [SerializeField]
    private MonoEffect successEffects;
    [SerializeField]
    private MonoEffect wrongEffects;

    #endregion
    
    [SerializeField]
    private List<AgricultureBarnAnimalBreed> breeds;

    [SerializeField]
    private List<BreedStation> breedStations;
    
    /// <summary>
    /// Starting pose of each station, captured by index on enable; slot i is the destination for
    /// the i-th station drawn in the shuffle.
    /// </summary>
    private readonly List<TransformWrapper> breedTransforms = new();
    
    private void OnEnable()
    {
        // Both lists are rebuilt on every enable so poses aren't appended twice, and the poses are
        // read before BeginMatchingGame moves any station.
        breedTransforms.Clear();
        factPile.Clear();
        foreach (var b in breedStations) breedTransforms.Add(new TransformWrapper(b.transform.position, b.transform.rotation));
        BeginMatchingGame();
    }

    /// <summary>
    /// How many stations get their name pre-placed; with fewer stations than this, every station is
    /// revealed.
    /// </summary>
    [SerializeField]
    private int numberOfNamesAlreadyRevealed = 6;
    
    [SerializeField]
    private Transform factPileTransform;
    
    /// <summary>
    /// Fact objects left loose for the player, one entry per fact of each station whose name was
    /// revealed; cleared at the start of each round.
    /// </summary>
    private readonly List<BreedFact> factPile = new();
    
    [Button()]
    public void BeginMatchingGame()
    {
        Debug.Log("begin matching: " + gameObject.name);
        var nNames = numberOfNamesAlreadyRevealed;
        // Pool of stations not yet positioned; each iteration draws one at random and removes it
        // at the end, so every station lands on a distinct stored pose.
        var shuffledBreedLocations = new List<BreedStation>(breedStations);
        factPile.Clear();
        defaultHighlight.Clear();
        successHighlight.Clear();
        failHighlight.Clear(); 
        
        for (var i = 0; i < breedStations.Count; i++)
        {
            var station = shuffledBreedLocations[Random.Range(0, shuffledBreedLocations.Count)];
            var tf = breedTransforms[i];
            station.transform.SetPositionAndRotation(tf.Position, tf.Rotation);
            
            var nameRevealed = 0;
            // The condition's flags are dropped so they can be rebuilt below, and all place points
            // are emptied and unlocked before the chosen ones are locked again.
            station.condition.UnsubscribeFromFlags();
            station.condition.flags.Clear();
            foreach (var ppp in station.factPlacePoints)
            {
                ppp.Remove(true);
                ppp.SetRemoveable(true);
            }
            station.namePlacePoint.Remove(true);
            station.namePlacePoint.SetRemoveable(true);
            if (nNames > 0)
            {
                // Forces a reveal once the stations left, including this one, are no more than the
                // names still owed. Example: with 8 stations and 6 names, if the first two draws
                // are both 0, six stations remain at i = 2 and every one is revealed, so exactly 6
                // names end up placed.
                if (breedTransforms.Count - i <= nNames) nameRevealed = 1;
                else nameRevealed = Random.Range(0, 2);
            }
            // Revealed name: it is locked onto its place point and highlighted as given, and the
            // facts become the task.
            if (nameRevealed == 1)
            {
                nNames--;
                station.namePlacePoint.SetRemoveable(false);
                station.namePlacePoint.Place(station.nameObject.GetComponent<Autohand.Grabbable>());
                defaultHighlight.Add(station.nameObject.gameObject);
            }
            if (nameRevealed == 0)
            {
                // Unrevealed name: every fact is locked in place and highlighted, and the name
                // object is handed to physics so the player can carry it to the name point.
                for (var j = 0; j < station.factObjects.Length; j++)
                {
                    station.factPlacePoints[j].SetRemoveable(false);
                    station.factPlacePoints[j].Place(station.factObjects[j].GetComponent<Autohand.Grabbable>());
                    defaultHighlight.Add(station.factObjects[j].gameObject);
                }
                station.nameObject.GetComponent<Rigidbody>().isKinematic = false;
                var placePoint = station.namePlacePoint.GetComponent<DalmebexPlacePointSeek>();
                var placeFlag = placePoint.GetComponent<MonoFlag>();
                // Old listeners are removed first because rounds restart on every enable or button
                // press; without this, each restart would stack another set of callbacks.
                placePoint.onGoodPlace.RemoveAllListeners();
                placePoint.onBadPlace.RemoveAllListeners();
                placePoint.onRemoveGood.RemoveAllListeners();
                placePoint.onRemoveBad.RemoveAllListeners();
                placePoint.onGoodPlace.AddListener((_obj) => { successHighlight.Add(_obj); });
                placePoint.onGoodPlace.AddListener((_obj) => { successEffects.Trigger(); });
                // ReSharper disable once AccessToDisposedClosure
                placePoint.onGoodPlace.AddListener((_obj) => { placeFlag.Set(true); });
                placePoint.onBadPlace.AddListener((_obj) => { failHighlight.Add(_obj); });
                placePoint.onBadPlace.AddListener((_obj) => { wrongEffects.Trigger(); });
                // ReSharper disable once AccessToDisposedClosure
                placePoint.onBadPlace.AddListener((_obj) => { placeFlag.Set(false); });
                placePoint.onRemoveGood.AddListener((_obj) => { successHighlight.Remove(_obj); });
                // Taking a correctly placed item off again counts as a wrong step: it plays the
                // wrong effects and clears the flag.
                placePoint.onRemoveGood.AddListener((_obj) => { wrongEffects.Trigger(); });
                // ReSharper disable once AccessToDisposedClosure
                placePoint.onRemoveGood.AddListener((_obj) => { placeFlag.Set(false); });
                placePoint.onRemoveBad.AddListener((_obj) => { failHighlight.Remove(_obj); });
            }
            else
            {
                for (var j = 0; j < station.factObjects.Length; j++)
                {
                    var fact = station.factObjects[j];
                    // Each fact of a revealed station goes on the pile and is made non-kinematic
                    // so it can be picked up.
                    factPile.Add(station.factObjects[j]);
                    fact.GetComponent<Rigidbody>().isKinematic = false;
                    var placePoint = station.factPlacePoints[j].GetComponent<DalmebexPlacePointSeek>();
                    var placeFlag = placePoint.GetComponent<MonoFlag>();
                    placePoint.onGoodPlace.RemoveAllListeners();
                    placePoint.onBadPlace.RemoveAllListeners();
                    placePoint.onRemoveGood.RemoveAllListeners();
                    placePoint.onRemoveBad.RemoveAllListeners();
                    placePoint.onGoodPlace.AddListener((_obj) => { successHighlight.Add(_obj); });
                    placePoint.onGoodPlace.AddListener((_obj) => { successEffects.Trigger(); });
                    // ReSharper disable once AccessToDisposedClosure
                    placePoint.onGoodPlace.AddListener((_obj) => { placeFlag.Set(true); });
                    placePoint.onBadPlace.AddListener((_obj) => { failHighlight.Add(_obj); });
                    placePoint.onBadPlace.AddListener((_obj) => { wrongEffects.Trigger(); });
                    // ReSharper disable once AccessToDisposedClosure
                    placePoint.onBadPlace.AddListener((_obj) => { placeFlag.Set(false); });
                    placePoint.onRemoveGood.AddListener((_obj) => { successHighlight.Remove(_obj); });
                    placePoint.onRemoveGood.AddListener((_obj) => { wrongEffects.Trigger(); });
                    // ReSharper disable once AccessToDisposedClosure
                    placePoint.onRemoveGood.AddListener((_obj) => { placeFlag.Set(false); });
                    placePoint.onRemoveBad.AddListener((_obj) => { failHighlight.Remove(_obj); });
                }
            }
            // Only place points still removable, the ones the player must fill, become flags of
            // the station's condition, so locked points cannot hold the condition open.
            var allPlacePoints = new List<DalmebexPlacePoint>(station.factPlacePoints) {station.namePlacePoint};
            foreach (var placePoint in allPlacePoints)
            {
                if(placePoint.IsRemovable)  station.condition.flags.Add(placePoint.GetComponent<MonoFlag>());
            }
            station.condition.SubscribeToFlags();
            station.nameObject.Translate(station.breed.nameTranslation);
            shuffledBreedLocations.Remove(station);
        }
    }
    
    /// <summary>
    /// Clears all three highlight sets when the object is disabled; the next enable starts a fresh
    /// round.
    /// </summary>
    private void OnDisable()
    {
        failHighlight.Clear();
        defaultHighlight.Clear();
        successHighlight.Clear();
    }
}
