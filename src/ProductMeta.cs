/*
 * Decodes the "Product" configuration into static fields: health, item and gem products keyed by
 * metaId, plus one revive product and gem-offer timing values. The static constructor fetches the
 * JSON once, on first use of the class, and passes it to Decode. Decode builds each nested product
 * by calling that product's own Decode, and GemProduct goes one level deeper through OfferInfo and
 * BonusItem. Missing scalars default to 0, and the three product dictionaries are rebuilt on every
 * Decode call.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;


public class ProductMeta
{
	public static double maxHealthFactor;
	/// <summary>
	/// Health products keyed by their metaId, which is stored as a double.
	/// </summary>
	public static Dictionary<double, HealthProduct> healthProducts;
	public static double gemProductOfferInitInterval;
	public static ReviveProduct reviveProduct;
	public static double gemProductOfferDuration;
	public static Dictionary<double, ItemProduct> itemProducts;
	public static double maxHealthConstant;
	public static Dictionary<double, GemProduct> gemProducts;
	public static double gemProductOfferInterval;


	
	/// <summary>
	/// Runs once, on first access to any static member of ProductMeta.
	/// </summary>
	static ProductMeta ()
	{
		JsonData jsonData = ConfigManager.GetConfig("Product");
		Decode(jsonData);
	}
	
	public ProductMeta ()
	{
	}
	
	public static void Decode (JsonData jsonData)
	{
		maxHealthFactor = ((IDictionary)jsonData).Contains("max_health_factor") ? (double)jsonData["max_health_factor"] : 0d;
		
		// Each product dictionary is recreated before it is filled. An absent key therefore leaves
		// an empty dictionary, never null, and a repeated Decode drops earlier entries.
		healthProducts = new Dictionary<double, HealthProduct> ();
		if (((IDictionary)jsonData).Contains("health_products"))
		{
			JsonData healthProducts_json = jsonData["health_products"];
			for (int i = 0; i < healthProducts_json.Count; i++)
			{
				JsonData healthProductsElement = healthProducts_json[i];
				HealthProduct healthProductsElementValue = new HealthProduct ();
				healthProductsElementValue.Decode (healthProductsElement);
				// Dictionary.Add throws ArgumentException when two entries share a metaId. Entries
				// without "meta_id" all get key 0.
				healthProducts.Add (healthProductsElementValue.metaId, healthProductsElementValue);
			}
		}
		gemProductOfferInitInterval = ((IDictionary)jsonData).Contains("gem_product_offer_init_interval") ? (double)jsonData["gem_product_offer_init_interval"] : 0;
		// Unlike the dictionaries, reviveProduct is replaced only when the key is present.
		// Otherwise it keeps its earlier value, which is null on the first decode.
		if (((IDictionary)jsonData).Contains("revive_product"))
		{
			JsonData reviveProduct_json = jsonData["revive_product"];
			reviveProduct = new ReviveProduct ();
			reviveProduct.Decode (reviveProduct_json);
		}
		gemProductOfferDuration = ((IDictionary)jsonData).Contains("gem_product_offer_duration") ? (double)jsonData["gem_product_offer_duration"] : 0d;
		
		itemProducts = new Dictionary<double, ItemProduct> ();
		if (((IDictionary)jsonData).Contains("item_products"))
		{
			JsonData itemProducts_json = jsonData["item_products"];
			for (int i = 0; i < itemProducts_json.Count; i++)
			{
				JsonData itemProductsElement = itemProducts_json[i];
				ItemProduct itemProductsElementValue = new ItemProduct ();
				itemProductsElementValue.Decode (itemProductsElement);
				itemProducts.Add (itemProductsElementValue.metaId, itemProductsElementValue);
			}
		}
		maxHealthConstant = ((IDictionary)jsonData).Contains("max_health_constant") ? (double)jsonData["max_health_constant"] : 0;
		
		gemProducts = new Dictionary<double, GemProduct> ();
		if (((IDictionary)jsonData).Contains("gem_products"))
		{
			JsonData gemProducts_json = jsonData["gem_products"];
			for (int i = 0; i < gemProducts_json.Count; i++)
			{
				JsonData gemProductsElement = gemProducts_json[i];
				GemProduct gemProductsElementValue = new GemProduct ();
				gemProductsElementValue.Decode (gemProductsElement);
				gemProducts.Add (gemProductsElementValue.metaId, gemProductsElementValue);
			}
		}
		gemProductOfferInterval = ((IDictionary)jsonData).Contains("gem_product_offer_interval") ? (double)jsonData["gem_product_offer_interval"] : 0;
	}
	
	#region Public Classes

	/// <summary>
	/// Health bought with gems, identified by metaId.
	/// </summary>
	public class HealthProduct
	{
		public double addHealth;
		public double metaId;
		public double gemCost;

		public HealthProduct()
		{
		}
		
		public void Decode (JsonData jsonData)
		{
			addHealth = ((IDictionary)jsonData).Contains("add_health") ? (double)jsonData["add_health"] : 0;
			metaId = ((IDictionary)jsonData).Contains("meta_id") ? (double)jsonData["meta_id"] : 0;
			gemCost = ((IDictionary)jsonData).Contains("gem_cost") ? (double)jsonData["gem_cost"] : 0;
		}
	}
	/// <summary>
	/// One revive purchase: extra moves, gem cost and a limit on times. Each defaults to 0.
	/// </summary>
	public class ReviveProduct
	{
		public double moveAdd;
		public double gemCost;
		public double limitTimes;

		public ReviveProduct()
		{
		}
		
		public void Decode (JsonData jsonData)
		{
			moveAdd = ((IDictionary)jsonData).Contains("move_add") ? (double)jsonData["move_add"] : 0;
			gemCost = ((IDictionary)jsonData).Contains("gem_cost") ? (double)jsonData["gem_cost"] : 0;
			limitTimes = ((IDictionary)jsonData).Contains("limit_times") ? (double)jsonData["limit_times"] : 0;
		}
	}
	
	/// <summary>
	/// A count of one item, identified by itemId and bought for gemCost.
	/// </summary>
	public class ItemProduct
	{
		public double itemCount;
		public double metaId;
		public double itemId;
		public double gemCost;

		public ItemProduct()
		{
		}
		
		public void Decode (JsonData jsonData)
		{
			itemCount = ((IDictionary)jsonData).Contains("item_count") ? (double)jsonData["item_count"] : 0;
			metaId = ((IDictionary)jsonData).Contains("meta_id") ? (double)jsonData["meta_id"] : 0;
			itemId = ((IDictionary)jsonData).Contains("item_id") ? (double)jsonData["item_id"] : 0;
			gemCost = ((IDictionary)jsonData).Contains("gem_cost") ? (double)jsonData["gem_cost"] : 0;
		}
	}
	/// <summary>
	/// A gem pack, with offerInfo set only when "offer_info" exists.
	/// </summary>
	public class GemProduct
	{
		public double metaId;
		public double gemCount;
		public OfferInfo offerInfo;

		public GemProduct ()
		{
		}
		
		public void Decode (JsonData jsonData)
		{
			metaId = ((IDictionary)jsonData).Contains("meta_id") ? (double)jsonData["meta_id"] : 0;
			gemCount = ((IDictionary)jsonData).Contains("gem_count") ? (double)jsonData["gem_count"] : 0;
			
			if (((IDictionary)jsonData).Contains("offer_info"))
			{
				JsonData offerInfo_json = jsonData["offer_info"];
				offerInfo = new OfferInfo ();
				offerInfo.Decode (offerInfo_json);
			}
		}


		#region Public Classes

		/// <summary>
		/// Offer settings for one gem product. Bonus items are weighted by randomWeight, and
		/// appearThresholdGem and useSuperOfferBar are also read here.
		/// </summary>
		public class OfferInfo
		{
			public List<BonusItem> bonusItems;
			public double appearThresholdGem;
			public bool useSuperOfferBar;
			public double randomWeight;

			public OfferInfo()
			{
				
			}

			public void Decode (JsonData jsonData)
			{
				// bonusItems is always a list after Decode, and it is empty when "bonus_items" is
				// absent.
				bonusItems = new List<BonusItem> ();
				if (((IDictionary)jsonData).Contains("bonus_items"))
				{
					JsonData bonusItems_json = jsonData["bonus_items"];
					for (int i = 0; i < bonusItems_json.Count; i++)
					{
						JsonData bonusItemsElement = bonusItems_json[i];
						BonusItem bonusItemsElementValue = new BonusItem ();
						bonusItemsElementValue.Decode (bonusItemsElement);
						bonusItems.Add (bonusItemsElementValue);
					}
				}
				appearThresholdGem = ((IDictionary)jsonData).Contains("appear_threshold_gem") ? (double)jsonData["appear_threshold_gem"] : 0;
				// A missing flag gives false, and the (bool) cast expects a JSON boolean.
				useSuperOfferBar = ((IDictionary)jsonData).Contains("use_super_offer_bar") ? (bool)jsonData["use_super_offer_bar"] : false;
				randomWeight = ((IDictionary)jsonData).Contains("random_weight") ? (double)jsonData["random_weight"] : 0;
			}


			#region Public Classes

			/// <summary>
			/// One possible bonus: the item id as a string, with its count and weight.
			/// </summary>
			public class BonusItem
			{
				public double count;
				public string itemId;
				public double randomWeight;

				public BonusItem()
				{
					
				}

				public void Decode (JsonData jsonData)
				{
					count = ((IDictionary)jsonData).Contains("count") ? (double)jsonData["count"] : 0;
					itemId = ((IDictionary)jsonData).Contains("item_id") ? (string)jsonData["item_id"] : null;
					randomWeight = ((IDictionary)jsonData).Contains("random_weight") ? (double)jsonData["random_weight"] : 0;
				}
			}

			#endregion
		}

		#endregion
	}

	#endregion
}
