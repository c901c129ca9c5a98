/*
 * Plays feedback for a MonoCondition on the same object. On enable, each of its flags triggers
 * stepComplete when set true and stepWrong when set false, and meeting the condition triggers
 * sectionComplete and switches the listed objects on or off.
 */
using UnityEngine;

public class AgriculturePlaceEffects : MonoBehaviour
{
    private MonoCondition condition;

    [SerializeField]
    private MonoEffect stepComplete;
    
    [SerializeField]
    private MonoEffect stepWrong;
    
    [SerializeField]
    private MonoEffect sectionComplete;

    [SerializeField]
    private GameObject[] enableTheseOnComplete;
    
    [SerializeField]
    private GameObject[] disableTheseOnComplete;
    
    private void Awake()
    {
        condition = GetComponent<MonoCondition>();
    }

    private void OnEnable()
    {
        // Only flags already in the list at enable time are hooked up.
        foreach (var f in condition.flags)
        {
            f.onSetTrue.AddListener(()=>stepComplete.Trigger());
            f.onSetFalse.AddListener(()=>stepWrong.Trigger());
        }
        condition.onCondition.AddListener(()=>sectionComplete.Trigger());
        foreach (var obj in enableTheseOnComplete)
            condition.onCondition.AddListener(()=>obj.SetActive(true));
        foreach (var obj in disableTheseOnComplete)
            condition.onCondition.AddListener(()=>obj.SetActive(false));
    }
    
    
}
