/*
 * Swaps a single UI Image's sprite among four background sprites assigned in the Inspector, picked
 * by number.
 */
using UnityEngine;
using UnityEngine.UI;

public class VXRLMenuBGManager : MonoBehaviour
{
    [SerializeField] private Image background;
   
    [Header("Backgrounds")]
    [SerializeField] private Sprite homeImage;
    [SerializeField] private Sprite storeImage;
    [SerializeField] private Sprite subjectImage;
    [SerializeField] private Sprite plainImage;

    /// <summary>
    /// Accepts 1 to 4 (1 home, 2 store, 3 subject, 4 plain); any other number leaves the current
    /// sprite unchanged.
    /// </summary>
    public void ActivateBackground(int num)
    {
        switch (num)
        {
            case 1:
                background.sprite = homeImage;
                break;
            case 2:
                background.sprite = storeImage;
                break;
            case 3:
                background.sprite = subjectImage;
                break;
            case 4:
                background.sprite = plainImage;
                break;
        }
    }
}
