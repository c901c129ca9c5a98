using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Has no behaviour; the input field draws its own caret.
/// </summary>
public class VXRLInputFieldCaret : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    
}
