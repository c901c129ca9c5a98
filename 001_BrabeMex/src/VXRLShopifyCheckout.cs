/*
 * Turns the cart into a Shopify Storefront cart through a GraphQL cartCreate mutation, then loads
 * the returned checkout URL in an embedded Vuplex web view with an in-game keyboard. While the
 * page is open, URL changes are watched. Shop pages outside the checkouts path send the view back
 * to the checkout URL, and a thank-you page marks the order complete. CloseCheckoutWindow blanks
 * and hides the view, raises OnOrderSuccess or OnOrderCancel depending on that flag, and then
 * resets the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NaughtyAttributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Vuplex.WebView;

public class VXRLShopifyCheckout : MonoBehaviour
{
	public UnityEvent OnOrderSuccess;
	public UnityEvent OnOrderCancel;
	/// <summary>
	/// Set by a thank-you URL match or by FakeSuccess, and read once by CloseCheckoutWindow.
	/// </summary>
	private bool orderComplete;
	/// <summary>
	/// The URL the view returns to when it strays; it is empty while the window is closed.
	/// </summary>
	private string checkoutURL = "";
	[SerializeField] private CanvasWebViewPrefab _webViewPrefab;
	[SerializeField] private VXRLKeyboard_WebView _keyboard;
	/// <summary>
	/// Matches any page on the shop domain whose path does not start with "checkouts".
	/// </summary>
	private readonly HashSet<string> badUrls = new HashSet<string>
	{
		@"^.*rennomex\.myshopify\.com\/(?!checkouts).*$"
	};
	/// <summary>
	/// Matches a shop-domain URL under checkouts whose path ends in "/thank_you".
	/// </summary>
	private readonly string successPattern = @"^.*rennomex\.myshopify\.com\/checkouts.*\/thank_you$";
	
	public async void CreateCheckout()
	{
		string url = $"https://{VXRLShopifyPage.shopifyShopName}.myshopify.com/api/2025-04/graphql.json";

		string query = @"
            mutation cartCreate($input: CartInput) {
              cartCreate(input: $input) {
                cart {
                  id
                  checkoutUrl
                }
                userErrors {
                  message
                  field
                }
              }
            }";
		var lineItems = GetLineItems();
		// Each cart line becomes one merchandiseId and quantity pair, using the product's variant
		// ID as the merchandise.
		var lineItemArray = new
		{
			lines = lineItems.Select(item => new
			{
				merchandiseId = item.VariantId,
				quantity = item.Quantity
			}).ToArray()
		};
		
		string payload = JsonConvert.SerializeObject(new
		{
			query = query,
			variables = new
			{
				input = lineItemArray
			}
		});

		UnityWebRequest request = new UnityWebRequest(url, "POST");
		byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
		request.uploadHandler = new UploadHandlerRaw(bodyRaw);
		request.downloadHandler = new DownloadHandlerBuffer();

		request.SetRequestHeader("Content-Type", "application/json");
		request.SetRequestHeader("X-Shopify-Storefront-Access-Token", VXRLShopifyPage.storefrontAccessToken);

		UnityWebRequestAsyncOperation asyncOp = request.SendWebRequest();
		// The request is polled once per frame, so the main thread keeps running while it is in
		// flight.
		while (!asyncOp.isDone)
		{
			await Awaitable.NextFrameAsync();
		}

		if (request.result == UnityWebRequest.Result.Success)
		{
			var json = JObject.Parse(request.downloadHandler.text);
			// The null-conditional lookups turn any missing level into null, so a response that
			// has no cart goes to the error log.
			var checkoutUrl = json["data"]?["cartCreate"]?["cart"]?["checkoutUrl"]?.ToString();

			if (!string.IsNullOrEmpty(checkoutUrl))
			{
				OpenCheckoutWindow(checkoutUrl);
			}
			else
			{
				Debug.LogError("Failed to create checkout: " + request.error);
			}
		}
		else
		{
			Debug.LogError("Failed to create checkout: " + request.error);
		}
	}
	
	private async void OpenCheckoutWindow(string url)
	{
		if (_webViewPrefab == null)
		{
			return;
		}
		
		checkoutURL = url;
		orderComplete = false;

		// The web view's own keyboards are turned off, and the in-game keyboard is shown instead;
		// the window object two levels above the prefab is what gets shown.
		_webViewPrefab.KeyboardEnabled = false;
		_webViewPrefab.NativeOnScreenKeyboardEnabled = false;
		
		_webViewPrefab.transform.parent.parent.gameObject.SetActive(true);
		_keyboard?.SetVisible(true);
		
		await _webViewPrefab.WaitUntilInitialized();
		
		_webViewPrefab.Resolution = 0.6f;
		
		_webViewPrefab.WebView.LoadUrl(checkoutURL);
		// The handler is subscribed on open and removed in CloseCheckoutWindow, which pairs each
		// open with one close.
		_webViewPrefab.WebView.UrlChanged += WebView_UrlChanged;

		_webViewPrefab.WebView.SetFocused(true);
	}

	public async void CloseCheckoutWindow()
	{
		if (_webViewPrefab == null || _webViewPrefab.WebView == null)
		{
			return;
		}
		
		checkoutURL = "";
		_webViewPrefab.WebView.SetFocused(false);
		
		await _webViewPrefab.WaitUntilInitialized();
		_webViewPrefab.Resolution = 0.6f;
		// Loading about:blank clears the checkout page before the window is hidden.
		_webViewPrefab.WebView.LoadUrl("about:blank");
		
		_webViewPrefab.WebView.UrlChanged -= WebView_UrlChanged;
		
		_keyboard?.SetVisible(false);
		_webViewPrefab.transform.parent.parent.gameObject.SetActive(false);

		if (orderComplete)
		{
			OnOrderSuccess?.Invoke();
		}
		else
		{
			OnOrderCancel?.Invoke();
		}
		
		orderComplete = false;
	}

	private void WebView_UrlChanged(object sender, UrlChangedEventArgs e)
	{
		// Check for cancelled purchases first
		string url = e.Url;

		// The redirect patterns are checked first, so a URL that matches one is never tested for
		// success.
		foreach (string pattern in badUrls)
		{
			if (Regex.IsMatch(url, pattern))
			{
				ReturnToCheckout();
				return;
			}
		}
		
		if (Regex.IsMatch(url, successPattern))
		{
			orderComplete = true;
		}
	}
	
	/// <summary>
	/// The NaughtyAttributes Button attribute shows this as an inspector button that sets the flag
	/// without a real order.
	/// </summary>
	[Button()]
	private void FakeSuccess()
	{
		orderComplete = true;
	}

	public void ReturnToCheckout()
	{
		if (_webViewPrefab == null || _webViewPrefab.WebView == null)
		{
			return;
		}
		
		_webViewPrefab.WebView.LoadUrl(checkoutURL);
	}
	
	[Serializable]
	public class ShopifyLineItem
	{
		public string VariantId;
		public int Quantity;
	}

	public List<ShopifyLineItem> GetLineItems()
	{
		List<ShopifyLineItem> lineItems = new List<ShopifyLineItem>();

		// Each cart item gives one line, with the quantity taken directly from the cart item.
		foreach (var cartItem in VXRLMenu.Shop.ShopifyCart.ProductsInCart)
		{
			var item = new ShopifyLineItem()
			{
				VariantId = cartItem.Product.VariantID,
				Quantity = cartItem.Quantity
			};

			lineItems.Add(item);
		}

		return lineItems;
	}
}
