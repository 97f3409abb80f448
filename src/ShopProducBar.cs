/*
 * Drives one gem product row in the shop. Refresh shows the icon, localized description and
 * fallback price, then requests live product info, and the info callback overwrites the title and
 * price. A click sets the shop-wide isPaying flag and starts payment, and a payment callback
 * clears the flag. On success for this row's id ("gem_product_" plus gemProductId), DoBuy credits
 * the gems. Handlers are attached only while the row is enabled.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class ShopProducBar : MonoBehaviour
{
    /// <summary>
    /// Indexes ProductMeta.gemProducts and builds ids such as gem_product_3. With zero, Refresh and
    /// the info handler do nothing.
    /// </summary>
    public int gemProductId;

    public Image productIcon;
    public Text productDescriptionText;
    public Button buyButton;
    public Text priceText;

    public void OnBuyButtonClicked()
    {
        // The flag lives on the shared Shop, so while a payment is pending, a click on any row is
        // ignored.
        if (Singleton<Shop>.Instance.isPaying)
        {
            return;
        }

        Singleton<Shop>.Instance.isPaying = (true);

        BusinessManager.Pay("gem_product_" + gemProductId);
        Debug.Log(gemProductId);

        // Each id from 1 to 5 passes its own fixed number and code string to DoPay. Any other id
        // reaches default, which makes no DoPay call and leaves isPaying set.
        switch (gemProductId)
        {
            case 1:
                Pay.Instance.DoPay(1, "gem_product_" + gemProductId, "ppmn");

                break;

            case 2:
                Pay.Instance.DoPay(3, "gem_product_" + gemProductId, "ppmn01");

                break;

            case 3:
                Pay.Instance.DoPay(10, "gem_product_" + gemProductId, "ppmn02");

                break;

            case 4:
                Pay.Instance.DoPay(20, "gem_product_" + gemProductId, "ppmn03");

                break;

            case 5:
                Pay.Instance.DoPay(55, "gem_product_" + gemProductId, "ppmn04");


                break;

            default:
                break;
        }
    }

    protected virtual void DoBuy()
    {
        ProductMeta.GemProduct productMeta = ProductMeta.gemProducts[gemProductId];

        Debug.Log("productMeta.gemCount = " + productMeta.gemCount);

        LocalUser.Instance.ChangeGem((int)productMeta.gemCount, true);
    }

    /// <summary>
    /// Subscribes before Refresh, because Refresh requests product info and the success handler
    /// must already be attached to receive the reply.
    /// </summary>
    protected virtual void OnEnable()
    {
        BusinessManager.kOnPaymentSuccessCallback += OnPaymentSuccess;
        BusinessManager.kOnPaymentFailCallback += OnPaymentError;
        BusinessManager.kOnRequestProductInfoSuccessCallback += OnRequestProductInfoSuccess;

        Refresh();
    }


    protected virtual void OnDisable()
    {
        BusinessManager.kOnPaymentSuccessCallback -= OnPaymentSuccess;
        BusinessManager.kOnPaymentFailCallback -= OnPaymentError;
        BusinessManager.kOnRequestProductInfoSuccessCallback -= OnRequestProductInfoSuccess;
    }

    /// <summary>
    /// The events are shared by all rows, so replies for other ids are ignored. The live title
    /// replaces the description text and the live price replaces the fallback.
    /// </summary>
    void OnRequestProductInfoSuccess(string productId, string productTitle, string productDescription, string price)
    {
        if (productId != "gem_product_" + gemProductId)
        {
            return;
        }

        if (gemProductId == 0)
        {
            return;
        }

        ProductMeta.GemProduct productMeta = ProductMeta.gemProducts[gemProductId];

        if (productDescriptionText != null)
        {
            productDescriptionText.text = productTitle;
        }
        priceText.text = price;
    }

    /// <summary>
    /// Checks no product id, so a failure resets the shared flag and shows the shop error view.
    /// </summary>
    void OnPaymentError(string error)
    {
        Singleton<Shop>.Instance.isPaying = (false);

        Singleton<Shop>.Instance.ShowErrorView();
    }

    void OnPaymentSuccess(string productId)
    {
        if (productId != "gem_product_" + gemProductId)
        {
            return;
        }

        Singleton<Shop>.Instance.isPaying = (false);

        DoBuy();
    }

    /// <summary>
    /// The description template receives the gem count, and the icon name is built from the id, for
    /// example id 2 gives shop_dia02. The closing info request may later overwrite the texts.
    /// </summary>
    public virtual void Refresh()
    {
        if (gemProductId == 0)
        {
            return;
        }
        ProductMeta.GemProduct productMeta = ProductMeta.gemProducts[gemProductId];

        productIcon.sprite = ResourceCarrier.GetSpriteByName("shop_dia0" + gemProductId);
        productIcon.SetNativeSize();

        if (productDescriptionText != null)
        {
            productDescriptionText.text = string.Format(TextManager.GetLocalizedText("gem_product_" + gemProductId + "_description", "Default"), (int)productMeta.gemCount);
        }
        priceText.text = TextManager.GetLocalizedText("gem_product_" + gemProductId + "_price_vivo", "Default");
        BusinessManager.RequestProductInfo("gem_product_" + gemProductId);


    }
}
