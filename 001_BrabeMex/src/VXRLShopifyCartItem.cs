/*
 * A product page item extended with a quantity that starts at 1; every change redraws the quantity
 * label and the line price.
 */
using TMPro;
using UnityEngine;

public class VXRLShopifyCartItem : VXRLShopifyProductPageItem
{
    [SerializeField] private TextMeshProUGUI quantityText;
    public int Quantity { get; private set; } = 1;

    public override void Init(VXRLShopifyProduct product)
    {
        base.Init(product);
        SetQuantityUI();
    }

    private void SetQuantityUI()
    {
        if (quantityText)
        {
            quantityText.text = Quantity.ToString();
        }

        if (price && Product != null)
        {
            // Line price is unit price times quantity, e.g. price 12.5 at quantity 3 shows
            // "$37.50" for USD and "37.50 EUR" for EUR.
            price.text = Product.CurrencyCode == "USD"
                ? $"${Product.Price * Quantity:F2}"
                : $"{Product.Price * Quantity:F2} {Product.CurrencyCode}";
        }
    }

    public void IncreaseQuantity()
    {
        Quantity++;
        SetQuantityUI();
    }

    public void DecreaseQuantity()
    {
        // There is no lower bound here; VXRLShopifyCart removes the item once its quantity reaches
        // 0.
        Quantity--;
        SetQuantityUI();
    }
}
