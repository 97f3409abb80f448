/*
 * Builds the gem shop's list of product bars and rebuilds it whenever the local user's shop offer
 * starts, ends or is bought, as well as at Start. Refresh clears the container and instantiates
 * one bar per gem product in metaId order. It picks a special-offer, super-offer or plain prefab
 * for each bar. While enabled, the shop is registered with UpdateManager, so ScheduledUpdate can
 * close it on the Escape key. waitingView doubles as the isPaying flag.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class Shop : Singleton<Shop>, IUpdateSchedulable
{
	public RectTransform productBarsContainer;
	public AudioSource audioSource;
	public GameObject waitingView;
	public GameObject errorView;
	
	public void ShowErrorView()
	{
		errorView.SetActive(true);
	}

	/// <summary>
	/// The paying state is simply the visibility of waitingView. Setting it shows or hides that
	/// view, and reading it reports whether the view is active.
	/// </summary>
	public bool isPaying
	{
		get
		{
			return waitingView.activeSelf;
		}
		set
		{
			waitingView.SetActive(value);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		
		// These subscriptions are removed in OnDestroy, so a destroyed shop no longer receives
		// offer events.
		LocalUser.kOnLocalUserShopOfferOver += OnLocalUserShopOfferOver;
		LocalUser.kOnLocalUserShopOfferStart += OnLocalUserShopOfferStart;
		LocalUser.kOnLocalUserShopOfferBought += OnLocalUserShopOfferBought;

		// 声音开
		audioSource = GetComponent<AudioSource>();
		// ignoreListenerVolume makes this source's volume independent of the AudioListener volume.
		// It is set once here from Settings.isMusicOn, to 1 when music is on and 0 when it is off.
		audioSource.ignoreListenerVolume = true;
		audioSource.volume = Settings.isMusicOn ? 1 : 0;
	}
	
	/// <summary>
	/// Registration follows the enable state, so ScheduledUpdate runs only while the shop is
	/// active.
	/// </summary>
	void OnEnable()
	{
		UpdateManager.ScheduleUpdate(this);
	}

	void OnDisable()
	{
		UpdateManager.UnscheduleUpdate(this);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		LocalUser.kOnLocalUserShopOfferOver -= OnLocalUserShopOfferOver;
		LocalUser.kOnLocalUserShopOfferStart -= OnLocalUserShopOfferStart;
		LocalUser.kOnLocalUserShopOfferBought -= OnLocalUserShopOfferBought;
	}
	
	private void OnLocalUserShopOfferOver()
	{
		Refresh ();
	}

	private void OnLocalUserShopOfferStart()
	{
		Refresh ();
	}

	private void OnLocalUserShopOfferBought()
	{
		Refresh();
	}

	void Start ()
	{
		Refresh ();
	}

	void Refresh ()
	{
		for (int i = 0; i < productBarsContainer.childCount; i++)
		{
			// Destroy takes effect at the end of the frame, so childCount stays constant during
			// this loop and every old bar is removed.
			Destroy (productBarsContainer.GetChild (i).gameObject);
		}
		
		// Products are copied out of the dictionary and sorted by metaId truncated to int. For
		// example, ids 3.0, 1.0 and 2.0 are shown as 1, 2, 3.
		List<ProductMeta.GemProduct> gemProducts = new List<ProductMeta.GemProduct> (ProductMeta.gemProducts.Values);
		gemProducts.Sort ((ProductMeta.GemProduct x, ProductMeta.GemProduct y) =>
				Comparer<int>.Default.Compare ((int)x.metaId, (int)y.metaId)
			);

		foreach (ProductMeta.GemProduct gemProduct in gemProducts)
		{
			ShopProducBar productBar = null;
			// The special-offer bar is used only when offers are enabled, the offer has not been
			// bought, its timer exists and is running, and its productId matches this product.
			if (BusinessManager.IsGemProductOfferEnable () && !LocalUser.Instance.shopOfferInfo.hasBought && LocalUser.Instance.shopOfferInfo.offerTimer != null && LocalUser.Instance.shopOfferInfo.offerTimer.running && LocalUser.Instance.shopOfferInfo.productId == gemProduct.metaId)
			{
				GameObject productBarGO = GameObject.Instantiate (DynamicResourceManager.GetPrefab ("ShopProductSpecialOfferBar"), productBarsContainer);
				productBar = productBarGO.GetComponent<ShopProductSpecialOfferBar>();
				(productBar as ShopProductSpecialOfferBar).bonusItemIndex = LocalUser.Instance.shopOfferInfo.bonusItemIndex;
			}
			else if(gemProduct.offerInfo.useSuperOfferBar)
			{
				// Super-offer products get a different prefab but the same ShopProducBar
				// component.
				GameObject productBarGO = GameObject.Instantiate (DynamicResourceManager.GetPrefab("ShopProductSuperOfferBar"), productBarsContainer);
				productBar = productBarGO.GetComponent<ShopProducBar>();
			}
			else
			{
				GameObject productBarGO = GameObject.Instantiate (DynamicResourceManager.GetPrefab ("ShopProductBar"), productBarsContainer);
				productBar = productBarGO.GetComponent<ShopProducBar> ();
			}
			// Each bar needs its product id before Refresh, and its scale is reset to one after
			// being parented into the container.
			productBar.gemProductId = (int)gemProduct.metaId;
			productBar.transform.localScale = Vector3.one;
			productBar.Refresh ();
		}
	}
	
	public void OnCloseButtonClicked()
	{
		Singleton<Director>.Instance.UnloadShop();
	}
	
	public void ScheduledUpdate()
	{
		// In Unity the Escape key code also reports the Android back button, so either one closes
		// the shop.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			OnCloseButtonClicked();
		}
	}
}
