/*
 * Fires the "moveFlyer" animator trigger on the assigned flyer object.
 */
using UnityEngine;

public class JapaneseAudio : MonoBehaviour
{
    [SerializeField] private GameObject nonGrabFlyer;
    public void MoveFlyer()
    {
        nonGrabFlyer.GetComponent<Animator>().SetTrigger("moveFlyer");
    }
}
