/*
 * Acts as a combination lock button: when a Hand-tagged collider enters, it plays the press
 * animation, reads five code wheels into a word and, if the word matches, plays the unlock
 * animation and sound and hides the small lock.
 */
using UnityEngine;
using VXR;

public class LockTrigger : MonoBehaviour
{
    [SerializeField]
    private GameObject[] codeWheels;

    [SerializeField]    
    private Animator animator;

    [SerializeField]
    private GameObject smallLock;

    [SerializeField]
    private Animator book;

    [SerializeField]
    private AudioSource lockAudio;

    string code;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Hand")
        {
            animator.SetTrigger("press");
            CheckCodeWheels();
        }
    }

    void CheckCodeWheels()
    {
        // The code is rebuilt from empty on each press; wheel 0 supplies the first letter, wheel 4
        // the last.
        code = "";
        code += codeWheels[0].GetComponent<Codewheel>().returnCurrentLetter();
        code += codeWheels[1].GetComponent<Codewheel>().returnCurrentLetter();
        code += codeWheels[2].GetComponent<Codewheel>().returnCurrentLetter();
        code += codeWheels[3].GetComponent<Codewheel>().returnCurrentLetter();
        code += codeWheels[4].GetComponent<Codewheel>().returnCurrentLetter();

        if(code == "DAISY")
        {
            Debug.Log("unlocked!");
            animator.SetTrigger("unlock");
            smallLock.SetActive(false);
            lockAudio.Play();
        } else
        {
            Debug.Log("Locked!");
        }
    }
}
