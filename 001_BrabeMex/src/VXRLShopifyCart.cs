/*
 * Keeps the store cart as one cart item per product ID; adding a product again raises that item's
 * quantity instead of adding another row. Every add, remove or clear ends in CartUpdated, which
 * toggles the empty-cart view and the checkout button and rewrites the button text with the total.
 * Cart items are instantiated beside the cartItemPrefab template and destroyed when removed.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VXRLShopifyCart : MonoBehaviour
{
    [SerializeField] private VXRLShopifyCartItem cartItemPrefab;
    [SerializeField] private GameObject emptyCart;
    [SerializeField] private Button checkoutButton;
    [SerializeField] private TextMeshProUGUI checkoutButtonText;
    /// <summary>
    /// Keyed by product ID; each value is the on-screen row and carries that product's quantity.
    /// </summary>
    private readonly Dictionary<string, VXRLShopifyCartItem> products = new Dictionary<string, VXRLShopifyCartItem>();

    public List<VXRLShopifyCartItem> ProductsInCart => products.Values.ToList();

    /// <summary>
    /// This sums quantities, not distinct products: two of one product and one of another gives 3.
    /// </summary>
    public int Count
    {
        get
        {
            int count = 0;

            foreach (VXRLShopifyCartItem item in products.Values)
            {
                count += item.Quantity;
            }

            return count;
        }
    }

    /// <summary>
    /// Example: price 10 at quantity 2 plus price 5.5 at quantity 1 gives 25.5.
    /// </summary>
    private double TotalPrice
    {
        get
        {
            double totalPrice = 0;

            foreach (VXRLShopifyCartItem item in products.Values)
            {
                totalPrice += item.Product.Price * item.Quantity;
            }

            return totalPrice;
        }
    }

    public void AddToCart(VXRLShopifyProductPageItem pageItem)
    {
        if (products.TryGetValue(pageItem.Product.ProductId, out VXRLShopifyCartItem existingItem))
        {
            existingItem.IncreaseQuantity();
        }
        else
        {
            // A new row starts at the cart item's default quantity of 1.
            VXRLShopifyCartItem item =
                Instantiate(cartItemPrefab, cartItemPrefab.transform.parent);
            item.gameObject.SetActive(true);
            item.Init(pageItem.Product);

            products.Add(pageItem.Product.ProductId, item);
        }

        CartUpdated();
    }

    public void RemoveFromCart(VXRLShopifyCartItem cartItem)
    {
        if (products.TryGetValue(cartItem.Product.ProductId, out VXRLShopifyCartItem existingItem))
        {
            existingItem.DecreaseQuantity();

            // At zero the item is handed to RemoveAllFromCart, which refreshes on its own, so the
            // early return avoids a second refresh. A product that is not in the cart only
            // triggers the refresh.
            if (existingItem.Quantity <= 0)
            {
                RemoveAllFromCart(existingItem);
                return;
            }
        }

        CartUpdated();
    }

    public void RemoveAllFromCart(VXRLShopifyCartItem cartItem)
    {
        products.Remove(cartItem.Product.ProductId);
        Destroy(cartItem.gameObject);
        CartUpdated();
    }

    public void EmptyCartCompletely()
    {
        // Items are destroyed during the loop and the dictionary is cleared only afterwards, since
        // removing entries while enumerating would break the loop.
        foreach (VXRLShopifyCartItem item in products.Values)
        {
            Destroy(item.gameObject);
        }

        products.Clear();
        CartUpdated();
    }

    private void CartUpdated()
    {
        bool empty = Count <= 0;
        emptyCart.SetActive(empty);
        checkoutButton.interactable = !empty;

        if (empty)
        {
            VXRLTranslationHandler.TranslateImmediate(checkoutButtonText, "vxrlmenu_store_checkout");
        }
        else
        {
            // Example: a total of 25.5 formats as "25.50", so the button shows the checkout label
            // and then, on a smaller line, "($25.50 + " with the tax label and ")".
            VXRLTranslationHandler.TranslateFormattedImmediate(checkoutButtonText,
                "{0}<br><size=75%>(${1}<size=50%> + {2}</size>)</size>", new VXRLTranslation("vxrlmenu_store_checkout"),
                TotalPrice.ToString("F2"), new VXRLTranslation("vxrlmenu_store_checkout_tax"));
        }

        FirstTimeBadges.UpdateBadge("shopify_cart");
    }

    private void OnEnable()
    {
        // Refreshing on enable brings the button and the empty view in line with the cart each
        // time the cart is shown.
        CartUpdated();
    }
}
