/*
 * Maps the wheel's local X rotation to one of eight letters, each covering a 45-degree sector
 * centred on a multiple of 45. The sectors on both sides of 0 and 360 give letters[0], so letters
 * needs at least eight entries. Start caches the letter, and each call to returnCurrentLetter
 * recomputes it and stores it again.
 */
using UnityEngine;
using UnityEngine.Events;
using VXR.Event;
using MyBox;


namespace VXR{
public class Codewheel : MonoBehaviour
{
    [SerializeField] string[] letters;

    string currentLetter;
    
    // Start is called before the first frame update
    void Start()
    {
        currentLetter = returnCurrentLetter();
        Debug.Log(returnCurrentLetter());
    }

    public string returnCurrentLetter()
    {
        // The angle is cut to whole degrees before the absolute value is taken: 100.7 becomes 100,
        // which falls in the 67.5 to 112.5 sector and gives letters[2].
        float rotationX = Mathf.Abs((int)this.transform.localEulerAngles.x);

        Debug.Log(rotationX);

        if (rotationX > 360)
            rotationX %= 360;

        // Because rotationX is a whole number, it can never equal a boundary such as 22.5, so any
        // value from 0 to 359 falls into exactly one branch.
        if (rotationX < 22.5)
        {
            currentLetter = letters[0];
        }

        else if (rotationX > 22.5 && rotationX < 67.5)
        {
            currentLetter = letters[1];
        }

        else if (rotationX > 67.5 && rotationX < 112.5)
        {
            currentLetter = letters[2];
        }

        else if (rotationX > 112.5 && rotationX < 157.5)
        {
            currentLetter = letters[3];
        }

        else if (rotationX > 157.5 && rotationX < 202.5)
        {
            currentLetter = letters[4];
        }

        else if (rotationX > 202.5 && rotationX < 247.5)
        {
            currentLetter = letters[5];
        }

        else if (rotationX > 247.5 && rotationX < 292.5)
        {
            currentLetter = letters[6];
        }

        else if (rotationX >292.5 && rotationX < 337.5)
        {
            currentLetter = letters[7];
        }

        else if (rotationX > 337.5 && rotationX < 360)
        {
            currentLetter = letters[0];
        }
            

        Debug.Log(currentLetter);
        return currentLetter;
    }

}
}
