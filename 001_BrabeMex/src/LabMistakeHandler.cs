/*
 * Adds mistake messages to a text box and can merge repeated messages into one line with a count.
 * It plays a sound at most once per cooldown and can also log each mistake with a timestamp to the
 * lab report. ResetMistakes empties the text.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class LabMistakeHandler : MonoBehaviour
{
    [SerializeField] private bool shouldCollapseSameMistakes;
    [SerializeField] private bool sendLabReportToo;
    [SerializeField] private float soundCooldown;

    [SerializeField] private TextMeshProUGUI contentText;
    [SerializeField] private AudioSource mistakeSound;

    /// <summary>
    /// Seconds left before the sound may play again; Update counts it down and AddMistake refills
    /// it.
    /// </summary>
    private float soundCooldownCount;

    private void Update()
    {
        if (soundCooldownCount > 0)
        {
            soundCooldownCount -= Time.deltaTime;
        }
    }

    public void AddMistake(string newText)
    {
        // The first message goes in without a leading newline.
        if (string.IsNullOrEmpty(contentText.text))
        {
            contentText.text = newText;
        }
        else if (shouldCollapseSameMistakes)
        {
            Collapse(newText);
        }
        else
        {
            contentText.text += "\n" + newText;
        }

        if (mistakeSound && soundCooldownCount <= 0)
        {
            mistakeSound.Play();
            soundCooldownCount = soundCooldown;
        }

        if (sendLabReportToo)
        {
            LabReport.Instance.AddWithTimeStamp("Mistake - " + newText);
        }
    }

    public void ResetMistakes()
    {
        contentText.text = "";
    }

    private void Collapse(string toAdd)
    {
        // Finds the first line that starts with the new text. If that line has a "(n)" count it
        // becomes "(n+1)", otherwise "(2)": "Spill (3)" plus "Spill" gives "Spill (4)".
        var counter = 1;
        var lines = contentText.text.Split('\n');

        for (var i = 0; i < lines.Length; i++)
        {
            var ln = lines[i];
            if (ln.StartsWith(toAdd))
            {
                var m = Regex.Match(ln, @"\((\d+)\)");
                if (m.Success)
                {
                    counter = int.Parse(m.Groups[1].Value);
                }

                counter++;
                lines[i] = toAdd + string.Format(" ({0})", counter);
                break;
            }
        }

        contentText.text = string.Join("\n", lines);
        // Counter is still 1 only when no line matched, so the text is appended as a new line.
        if (counter == 1)
            contentText.text += "\n" + toAdd;
    }
}
