/*
 * In Awake, registers enter and exit callbacks with the required TriggerHandler under a configured
 * tag, routing colliders with that tag to the highlight handlers.
 */
using UnityEngine;
using MelsaTo.UIUtils;

[RequireComponent(typeof(TriggerHandler))]
public class FakePlacePointHighlight : MonoBehaviour
{
    public GameObject fakeObject;
    TriggerHandler triggerHandler;  

    [SerializeField] string objectTag;
    [SerializeField] HighlightManager highlightToUse;

    void Awake(){

        // RequireComponent guarantees this lookup finds a TriggerHandler on the same object.
        triggerHandler = GetComponent<TriggerHandler>();
        triggerHandler.SetCheckByCaltavelTag(true);

        var wrapper = new TriggerHandler.TriggerEventWrapper();

        wrapper.onTriggerEnter.AddListener(OnHighlight);

        wrapper.onTriggerExit.AddListener(OnStopHighlight);

        // The wrapper is stored in the handler's tags collection, keyed by objectTag.
        triggerHandler.tags.Add(objectTag, wrapper);
    }

    void OnHighlight(Collider col){
        
    }

    void OnStopHighlight(Collider col){
      
    }

    void OnFakePlace(){
    }

    void HasTag(){
    }
  
}
