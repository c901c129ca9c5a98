/*
 * On enable, hooks the sibling Button so each click plays buttonClick once through the shared
 * AudioManager source.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarpentryDefaultButtonBehavior : MonoBehaviour
{
    [SerializeField] private AudioClip buttonClick;
    private Button button;
    
    private void OnEnable()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            AudioManager.instance.audioSource.PlayOneShot(buttonClick);
        });
    }
}
