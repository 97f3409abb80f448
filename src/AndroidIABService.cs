/*
 * Relays in-app billing results to four public callback delegates, each invoked only when it has
 * been set. The private handlers take the raw result strings, and the product-info handler first
 * splits its single string into id, title, price and description before passing them on.
 * BusinessManager attaches its own handlers to these delegates.
 */
using UnityEngine;
using ZYAdAggregate;

public class AndroidIABService : MonoBehaviour
{
    public string licenseKey;

    public delegate void PaymentPurchasedCallback(string productId);
    public PaymentPurchasedCallback kPaymentPurchasedCallback;

    public delegate void PaymentFailCallback(string errorMessage);
    public PaymentFailCallback kPaymentFailCallback;

    public delegate void ProductInfoReceivedCallback(string productId, string productTitle, string productDescription, string price);
    public ProductInfoReceivedCallback kProductInfoReceivedCallback;

    public delegate void ProductInfoFailCallback(string productId);
    public ProductInfoFailCallback kProductInfoFailCallback;

    public void Init()
    {

    }

    public void Pay(string productId)
    {

    }

    public void RequestProductInfo(string productId)
    {

    }

    private void OnPaymentPurchased(string productId)
    {
        if (kPaymentPurchasedCallback != null)
        {
            kPaymentPurchasedCallback(productId);
        }
    }

    private void OnPaymentFailed(string errorMessage)
    {
        if (kPaymentFailCallback != null)
        {
            kPaymentFailCallback(errorMessage);
        }
    }

    private void OnProductInfoReceived(string productInfo)
    {
        // StringSplitOptions.None keeps empty pieces, so each field stays at its position even
        // when it is blank. Fewer than four pieces makes the indexing below throw
        // IndexOutOfRangeException.
        string[] strs = productInfo.Split(new string[]{"#&$&#"}, System.StringSplitOptions.None);

        // The string's order is id, title, price, description, but the callback takes price last.
        // "a#&$&#T#&$&#1.99#&$&#D" gives id a, title T, price 1.99 and description D.
        string productId = strs[0];
        string price = strs[2];
        string productTitle = strs[1];
        string productDescription = strs[3];

        if (kProductInfoReceivedCallback != null)
        {
            kProductInfoReceivedCallback(productId, productTitle, productDescription, price);
        }
    }

    private void OnProductInfoFail(string productId)
    {
        if (kProductInfoFailCallback != null)
        {
            kProductInfoFailCallback(productId);
        }
    }
}
