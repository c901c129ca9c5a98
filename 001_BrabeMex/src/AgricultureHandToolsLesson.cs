/*
 * Runs the hand tool placement lesson. Each tool has a placeholder copy that previews where it
 * would sit while hovering a place point and gives the pose it snaps to when placed. Placing sets
 * the tool's MonoFlag true or false depending on whether that point accepts it, and the flag's
 * check events highlight the tool as correct or wrong for five seconds. Start must run before any
 * place point event, since the handlers look tools up in the dictionary it fills.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AgricultureHandToolsLesson : MonoBehaviour
{
    [SerializeField] private List<DalmebexPlacePoint> toolPlaces = new();
    /// <summary>
    /// Maps each placed tool to its placeholder. Every rigidbody that can reach these place points
    /// must be a key, because the indexer throws KeyNotFoundException for others, and
    /// Dictionary.Add throws if a tool is listed twice.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> toolObjects = new();
    
    [SerializeField]
    private HighlightManager correctHighlight;

    [SerializeField]
    private HighlightManager wrongHighlight;
    
    [SerializeField]
    private PlacedAndPlaceholder[] placedAndPlaceholders;

    [System.Serializable]
    public struct PlacedAndPlaceholder
    {
        public GameObject placed;
        public GameObject placeholder;
    }
    
    private void Start()
    {
        foreach (var placedAndPlaceholder in placedAndPlaceholders)
        {
            toolObjects.Add(placedAndPlaceholder.placed, placedAndPlaceholder.placeholder);
            placedAndPlaceholder.placed.GetComponent<MonoFlag>().onCheckTrue.AddListener(()=>StartCoroutine(CheckTool(placedAndPlaceholder.placed, true)));
            placedAndPlaceholder.placed.GetComponent<MonoFlag>().onCheckFalse.AddListener(()=>StartCoroutine(CheckTool(placedAndPlaceholder.placed, false)));
        }
        
        foreach (var jpp in toolPlaces)
        {
            jpp.onPlaceRigidbody += _obj => ToolPlaced(_obj, jpp);
            jpp.onRemoveRigidbody += _obj => ToolRemoved(_obj, jpp);
            jpp.onHighlightRigidbody += _obj => ToolHighlighted(_obj, jpp);
            jpp.onStopHighlightRigidbody += _obj => ToolStopHighlighted(_obj, jpp);
        }
    }

    public void ToolPlaced(Rigidbody objPlaced, DalmebexPlacePoint place)
    {
        var placedToolObject = toolObjects[objPlaced.gameObject];
        // Only z is taken from the place point; the placeholder keeps its own x, y and rotation,
        // and the tool is then snapped to that pose.
        placedToolObject.transform.position = new Vector3(placedToolObject.transform.position.x, placedToolObject.transform.position.y, place.transform.position.z);
        objPlaced.transform.position = placedToolObject.transform.position;
        objPlaced.transform.rotation = placedToolObject.transform.rotation;
        placedToolObject.SetActive(false);
        if (place.GetComponent<DalmebexPlacePointSeek>().acceptedObjects.Contains(objPlaced.gameObject))
        {
            objPlaced.GetComponent<MonoFlag>().Set(true);
            return;
        }
        objPlaced.GetComponent<MonoFlag>().Set(false);
    }

    public void ToolHighlighted(Rigidbody objPlaced, DalmebexPlacePoint place)
    {
        // An occupied point shows no placeholder preview.
        if (place.GetIsPlaced)
        {
            return;
        }
        var placedToolObject = toolObjects[objPlaced.gameObject];
        placedToolObject.transform.position = new Vector3(placedToolObject.transform.position.x, placedToolObject.transform.position.y, place.transform.position.z);
        placedToolObject.SetActive(true);
    }
    
    public void ToolStopHighlighted(Rigidbody objPlaced, DalmebexPlacePoint place)
    {
        var placedToolObject = toolObjects[objPlaced.gameObject];
        placedToolObject.SetActive(false);
    }

    public void ToolRemoved(Rigidbody objPlaced, DalmebexPlacePoint place)
    {
        var placedToolObject = toolObjects[objPlaced.gameObject];
        placedToolObject.SetActive(false);
        // Only a tool the point accepts has its flag reset on removal, so a wrong tool taken away
        // keeps its false flag.
        if (place.GetComponent<DalmebexPlacePointSeek>().acceptedObjects.Contains(objPlaced.gameObject))
        {
            objPlaced.GetComponent<MonoFlag>().Set(false);
        }
    }

    public IEnumerator CheckTool(GameObject placed, bool isCorrect)
    {
        if (isCorrect) correctHighlight.Add(placed);
        else wrongHighlight.Add(placed);
        // Each check starts its own coroutine, so overlapping checks each remove their highlight
        // five seconds after adding it.
        yield return new WaitForSeconds(5);
        if (isCorrect) correctHighlight.Remove(placed);
        else wrongHighlight.Remove(placed);
    }
}
