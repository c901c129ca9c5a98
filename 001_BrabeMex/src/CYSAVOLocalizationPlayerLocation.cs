/*
 * On start, hands this transform to the localization player singleton when one exists.
 */
using UnityEngine;

public class CYSAVOLocalizationPlayerLocation : MonoBehaviour
{
    
    void Start()
    {
        if(CYSAVOLocalizationPlayer.Instance != null)
        {
          CYSAVOLocalizationPlayer.Instance.UpdateLocation(transform);
        }
      
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
