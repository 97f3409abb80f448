/*
 * ShopScene (loaded additively over the lobby or the battle): the Shop with its bar container, waiting
 * and error views, close and free-gems buttons; and the gem product bar prefabs. Payments go to the Pay
 * component on LoadingScene's Director object (Pay.Instance finds that one).
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Headless;

public static class ShopScene
{
    public static void Register()
    {
        Engine.RegisterScene(Director.kSceneNameShop, Build);
        Engine.RegisterPrefab("Prefabs/ShopProductBar", () => Bar<ShopProducBar>("ShopProductBar").gameObject);
        Engine.RegisterPrefab("Prefabs/ShopProductSuperOfferBar", () => Bar<ShopProducBar>("ShopProductSuperOfferBar").gameObject);
        Engine.RegisterPrefab("Prefabs/ShopProductSpecialOfferBar", SpecialOfferBar);
    }

    static void Build()
    {
        // Above the global canvas: the shop opens over the dialog whose purchase lacked gems. Its
        // full-screen raycast background keeps taps from the scene and the dialogs beneath.
        Canvas canvas = ViewKit.Canvas("ShopCanvas", null, Camera.main);
        canvas.sortingOrder = 2;
        RectTransform root = ViewKit.Panel("Shop", canvas.transform, typeof(Image));
        ViewKit.Music(root.gameObject, "ShopMusic");
        Shop shop = root.gameObject.AddComponent<Shop>();
        shop.productBarsContainer = ViewKit.Panel("ProductBars", root);
        ViewKit.Button("CloseButton", root, shop.OnCloseButtonClicked);
        ShopOfferButton offerButton = null;
        offerButton = ViewKit.Button("ShopOfferButton", root, () => offerButton.OnClicked()).gameObject.AddComponent<ShopOfferButton>();
        shop.waitingView = ViewKit.Panel("WaitingView", root).gameObject;
        ViewKit.Label("Text", shop.waitingView.transform, "...");
        shop.waitingView.SetActive(false);
        // The error view is dismissed by a tap on it.
        shop.errorView = ViewKit.Button("ErrorView", root, () => shop.errorView.SetActive(false), "Payment failed").gameObject;
        ViewKit.Stretch(shop.errorView.transform as RectTransform);
        shop.errorView.SetActive(false);
    }

    static T Bar<T>(string name) where T : ShopProducBar
    {
        T bar = ViewKit.Node(name, null, typeof(RectTransform), typeof(T)).GetComponent<T>();
        bar.productIcon = ViewKit.Picture("ProductIcon", bar.transform);
        bar.productDescriptionText = ViewKit.Label("DescriptionText", bar.transform);
        bar.buyButton = ViewKit.Button("BuyButton", bar.transform, bar.OnBuyButtonClicked);
        bar.priceText = ViewKit.Label("PriceText", bar.buyButton.transform);
        return bar;
    }

    static GameObject SpecialOfferBar()
    {
        ShopProductSpecialOfferBar bar = Bar<ShopProductSpecialOfferBar>("ShopProductSpecialOfferBar");
        bar.productCountText = ViewKit.Label("ProductCountText", bar.transform);
        bar.bonusItemIcon = ViewKit.Picture("BonusItemIcon", bar.transform);
        bar.bonusItemCountText = ViewKit.Label("BonusItemCountText", bar.transform);
        bar.timerText = ViewKit.Label("TimerText", bar.transform);
        return bar.gameObject;
    }
}
