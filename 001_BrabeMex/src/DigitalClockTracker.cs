/*
 * Runs a digital clock puzzle in which six arrow handlers step an hour counter through 0 to 23 and
 * two minute digits through 0 to 9. Each counter wraps at both ends, and the handler writes the
 * new value to its TextMeshPro display. After every press EvaluateDigits plays a click and checks
 * for the target time. On a match it plays particles, advances the hint and activates every listed
 * object. The int fields start at 0, so the displays agree with them only if the scene's initial
 * text reads 00, 0 and 0.
 */
using TMPro;
using UnityEngine;
using VXR;


public class DigitalClockTracker : MonoBehaviour
{
    //referring to the 4 digits we are counting
    [SerializeField] TextMeshPro hourDigits;
    [SerializeField] TextMeshPro firstMinuteDigit;
    [SerializeField] TextMeshPro secondMinuteDigit;
    //particles and objects that activate when 19:62
    [SerializeField] ParticleSystem particles;
    [SerializeField] GameObject[] gameObjects;
    [SerializeField] AudioSource audioSource;
    [SerializeField] HintManager hintManager;

    //ints to track the current digit values
    int hourDigitInt;
    int firstMinuteDigitInt;
    int secondMinuteDigitInt;

    //functions for each arrow based on the digit we are using
    public void UpButtonFirstDigit()
    {
        // Going up wraps 23 to 0, so one press from 23 shows "00".
        hourDigitInt += 1;
        if (hourDigitInt > 23)
        {
            hourDigitInt = 0;
        }
        // Hours below 10 get a leading zero so 7 shows as "07"; the minute digits are single
        // characters and need none.
        if (hourDigitInt < 10)
        {
            hourDigits.text = "0" + hourDigitInt;
        }
        else
        {
            hourDigits.text = hourDigitInt.ToString();
        }

        EvaluateDigits();
    }
    public void DownButtonFirstDigit()
    {
        // Going down wraps 0 to 23, so one press from 00 shows "23".
        hourDigitInt -= 1;
        if (hourDigitInt < 0)
        {
            hourDigitInt = 23;
        }
        if (hourDigitInt < 10)
        {
            hourDigits.text = "0" + hourDigitInt;
        }
        else
        {
            hourDigits.text = hourDigitInt.ToString();
        }
        EvaluateDigits();
    }
    public void UpButtonFirstMinuteDigit()
    {
        firstMinuteDigitInt += 1;
        if (firstMinuteDigitInt > 9)
        {
            firstMinuteDigitInt = 0;
        }
        firstMinuteDigit.text = firstMinuteDigitInt.ToString();
        EvaluateDigits();
    }
    public void DownButtonFirstMinuteDigit()
    {
        firstMinuteDigitInt -= 1;
        if (firstMinuteDigitInt < 0)
        {
            firstMinuteDigitInt = 9;
        }
        firstMinuteDigit.text = firstMinuteDigitInt.ToString();
        EvaluateDigits();
    }
    public void UpButtonSecondMinuteDigit()
    {
        secondMinuteDigitInt += 1;
        if (secondMinuteDigitInt > 9)
        {
            secondMinuteDigitInt = 0;
        }
        secondMinuteDigit.text = secondMinuteDigitInt.ToString();
        EvaluateDigits();
    }
    public void DownButtonSecondMinuteDigit()
    {
        secondMinuteDigitInt -= 1;
        if (secondMinuteDigitInt < 0)
        {
            secondMinuteDigitInt = 9;
        }
        secondMinuteDigit.text = secondMinuteDigitInt.ToString();
        EvaluateDigits();
    }

    //when the ints on the 4 digits equal the right values, particles play and the game objects become active
    void EvaluateDigits()
    {
        // The click plays on every press, whether or not the time matches.
        audioSource.Play();

        // The minute digits are checked separately, so 6 and 2 form "62". The check runs on every
        // press, so stepping away and back to the target replays the reward.
        if (hourDigitInt == 19 && firstMinuteDigitInt == 6 && secondMinuteDigitInt == 2)
        {
            particles.Play();
            hintManager.UpdateHint();
            foreach (GameObject gameObject in gameObjects)
            {
                gameObject.SetActive(true);
            }
        }
    }
}
