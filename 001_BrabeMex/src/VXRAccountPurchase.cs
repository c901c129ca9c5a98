using System;
using UnityEngine;

/// <summary>
/// Describes a purchase the currently logged in user has made.
/// </summary>
[System.Serializable]
public class VXRAccountPurchase
{
    /// <summary>
    /// The ID of the Product that was purchased.
    /// </summary>
    public string productID;

    /// <summary>
    /// When the Purchase expires. Only applies to Subscription products.
    /// </summary>
    public string expires;

    /// <summary>
    /// When the Purchase expires. Only applies to Subscription products.
    /// </summary>
    public DateTime expirationDate;


    /// <summary>
    /// Will this purchase expire. Only applies to Subscription products.
    /// </summary>
    public bool willExpire;

    /// <summary>
    /// Until Deserialize parses expires, expirationDate is the creation time and willExpire is
    /// false.
    /// </summary>
    public VXRAccountPurchase()
    {
        productID = "";
        expires = "";
        expirationDate = DateTime.Now;
        willExpire = false;
    }

    /// <summary>
    /// Fills expirationDate and willExpire from the expires string; an empty or unparsable value
    /// leaves willExpire false.
    /// </summary>
    public void Deserialize()
    {
        try
        {
            if (!string.IsNullOrEmpty(expires))
            {
                // TryParse uses the current culture, and on failure it writes DateTime.MinValue
                // into expirationDate.
                if (DateTime.TryParse(expires, out expirationDate))
                {
                    willExpire = true;
                }
            }
        } catch (Exception ex)
        {
            Debug.Log("Error for " + productID + ": " + ex.Message);
        }
    }

    public override string ToString()
    {
        return productID;
    }
}
