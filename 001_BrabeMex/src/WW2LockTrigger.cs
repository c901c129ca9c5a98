/*
 * Acts as a combination lock button: a collider tagged Hand entering the trigger plays the press
 * animation and reads one letter from each of four code wheels.
 */
using UnityEngine;
using VXR;

public class WW2LockTrigger : MonoBehaviour
{
    [SerializeField] private GameObject[] codeWheels;
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject smallLock;
    [SerializeField] private AudioSource lockAudio;
    private string code;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Hand")
        {
            animator.SetTrigger("press");
            CheckCodeWheels();
        }
    }

    private void CheckCodeWheels()
    {
        // The code is rebuilt from empty on each press, and the wheels are read in array order, so
        // wheel 0 supplies the first letter.
        code = "";
        code += codeWheels[0].GetComponent<Codewheel>().returnCurrentLetter();
        code += codeWheels[1].GetComponent<Codewheel>().returnCurrentLetter();
        code += codeWheels[2].GetComponent<Codewheel>().returnCurrentLetter();
        code += codeWheels[3].GetComponent<Codewheel>().returnCurrentLetter();

        // Only an exact, case-sensitive match opens the lock, hides the small lock and plays the
        // unlock sound.
        if (code == "LIFE")
        {
            Debug.Log("unlocked!");
            animator.SetTrigger("UnlockLock");
            smallLock.SetActive(false);
            lockAudio.Play();
        }
        else
        {
            Debug.Log("Locked!");
        }
    }
}
