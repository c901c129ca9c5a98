/*
 * Activates the target object when the slider passed in is within 2 units of its maximum value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivateGameObjectUponVideoComplete : MonoBehaviour
{
    [SerializeField] GameObject gameObject;

    public void CheckVideoForCompletion(Slider slider)
    {
        if(slider.value >= (slider.maxValue - 2)){
            gameObject.SetActive(true);
        }
    }

}
