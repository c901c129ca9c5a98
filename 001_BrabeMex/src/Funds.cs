/*
 * Keeps an integer balance and shows it as "$" plus the number in the Text component on its first
 * child.
 */
using UnityEngine;
using UnityEngine.UI;

public class Funds : MonoBehaviour
{
    public int balance;
    Text funds;

    /// <summary>
    /// No lower limit is checked, so the balance can go negative. The display only changes after
    /// updateBalance is called.
    /// </summary>
    public void purchase(int cost){
        balance -= cost;
    }

    public void deposit(int amount){
        balance += amount;
    }

    public void updateBalance(){
        funds.text = "$" + balance.ToString();
    }

    // Start is called before the first frame update
    void Start()
    {
        funds = this.gameObject.transform.GetChild(0).GetComponent<Text>();
    }

}
