/*
 * Keeps a month/day/year counter and writes it to the Text component on its first child.
 */
using UnityEngine;
using UnityEngine.UI;

public class Date : MonoBehaviour
{
    Text date;

    public int day = 1;
    public int month = 3;
    public int year = 2024;
    // Start is called before the first frame update
    void Start()
    {
        date = this.gameObject.transform.GetChild(0).GetComponent<Text>();
    }

    public void updateDate() {

        // The date Text is only set in Start, so calling this earlier throws.
        date.text = formatDate();
    }

    public string formatDate(){
        // No padding is added, so month 3, day 1, year 2024 gives "3/1/2024".
        return month.ToString() + "/" + day.ToString() + "/" + year.ToString();
    }

    /// <summary>
    /// Each increment changes only its own field and returns the new value; no value carries into
    /// another field here.
    /// </summary>
    public int incrementDay(){
        day += 1;
        return day;
    }

    public int incrementMonth(){
        month += 1;
        return month;
    }

    public int incrementYear(){
        year += 1;
        return year;
    }
}
