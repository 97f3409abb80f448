/*
 * Keeps one player's saved state in a lazily created singleton: per-level best score and stars,
 * lives, gems, item counts and the gem shop offer. Every change method updates a field, invokes
 * its static callback, plays a sound on gains and rewrites the whole archive, which is JSON passed
 * through Encrypter and stored under Application.persistentDataPath. Instance only builds
 * defaults, so LoadArchive must run once to restore saved data. LoadArchive decodes the file,
 * starts the life refill timer when lives are below the cap, and then lets ShopOfferInfo rebuild
 * its timers from the saved offer end date. The offer alternates between an active window and a
 * waiting gap, and each phase is driven by its own Timer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using static CallFunctionUtils;

public class LocalUser : User {
	/// <summary>
	/// Best result for one level; LocalUser keeps these keyed by levelId and writes them as the
	/// level_infos array.
	/// </summary>
	public class LevelInfo {
		public int levelId = 0;
		public int maxScore = 0;
		public int star = 0;
	}

	/// <summary>
	/// Static hooks for the UI; each is invoked only when non-null, after the state change and
	/// before the archive is saved.
	/// </summary>
	public static CallFunction kOnLocalUserGemChanged;
	public static CallFunction kOnLocalUserLifeChanged;
	public static CallFunction kOnLocalUserItemCountChanged;
	public static CallFunction kOnLocalUserShopOfferStart;
	public static CallFunction kOnLocalUserShopOfferOver;
	public static CallFunction kOnLocalUserShopOfferBought;
	/// <summary>
	/// Gem is addressed as an item id too, so item grants reach ChangeGem; the same string is the
	/// JSON key for the balance.
	/// </summary>
	private const string kItemIdGem          = "gem";

	public Dictionary<int, LevelInfo> levelInfos;
	public int life;
	public int gem;
	/// <summary>
	/// Adds one life each time it fires; ChangeLife stops it at the cap and restarts it below.
	/// </summary>
	public Timer lifeTimer;
	public Dictionary<string, int> itemCounts;
	public ShopOfferInfo shopOfferInfo;
	/// <summary>
	/// Total of gem changes made with isBought set; CreateNewOfferRandom compares it with each
	/// product's appearThresholdGem.
	/// </summary>
	public int boughtGem;

	public static bool IsGemItemId(string itemId) {
		return itemId == kItemIdGem;
	}

	/// <summary>
	/// Private, so the only instance comes from Instance; Decode keeps these defaults (full lives,
	/// 1000 gems) for any key the archive lacks.
	/// </summary>
	private LocalUser() {
		levelInfos = new Dictionary<int, LevelInfo> ();
		itemCounts = new Dictionary<string, int> ();
		life       = (int)LobbyMeta.maxLife;
		gem        = 1000;

		// Created but not started here; LoadArchive starts it only when lives are below the cap.
		lifeTimer = new Timer (() => {
			ChangeLife(1);
		}, LobbyMeta.lifeRecoverDuration, -1, true);

		shopOfferInfo = new ShopOfferInfo ();
	}

	/// <summary>
	/// Unknown ids count as 0; gems are not kept in itemCounts.
	/// </summary>
	public int GetItemCount(string itemId) {
		if (itemCounts.ContainsKey (itemId)) {
			return itemCounts [itemId];
		}
		return 0;
	}

	public void ChangeItemCount(string itemId, int change) {
		// Gem goes through ChangeGem, which may open the shop and saves on its own.
		if (itemId == kItemIdGem) {
			ChangeGem (change);
		} else {
			int value = 0;
			if (itemCounts.ContainsKey (itemId)) {
				value = itemCounts [itemId];
			}
			// Clamped at zero, e.g. holding 2 and changing by -5 stores 0 instead of failing as
			// ChangeGem does.
			itemCounts [itemId] = Mathf.Max (value + change, 0);
			if (LocalUser.kOnLocalUserItemCountChanged != null) {
				LocalUser.kOnLocalUserItemCountChanged ();
			}
			if (change > 0) {
				RotationHelper.PlayAudio (Singleton<Director>.Instance.gameObject, ResourceCarrier.GetAudioClipByName ("购买道具"));
			}
			SaveArchive ();
		}
	}

	protected override void Encode (JsonData jsonData)
	{
		base.Encode (jsonData);

		JsonData levelInfosData = new JsonData();
		levelInfosData.SetJsonType (JsonType.Array);
		jsonData ["level_infos"] = levelInfosData;
		foreach (LevelInfo levelInfo in levelInfos.Values) {
			JsonData levelInfoData = new JsonData();
			levelInfoData.SetJsonType(JsonType.Object);
			levelInfoData["level_id"] = levelInfo.levelId;
			levelInfoData["max_score"] = levelInfo.maxScore;
			levelInfoData ["star"] = levelInfo.star;
			levelInfosData.Add (levelInfoData);
		}
		jsonData ["life"] = life;
		// Saving the start stamp lets refill progress carry over between sessions.
		jsonData ["last_life_timer_start"] = lifeTimer.startTimeStamp;
		jsonData [kItemIdGem] = gem;
		JsonData itemCountsDatas = new JsonData ();
		itemCountsDatas.SetJsonType (JsonType.Object);
		jsonData ["item_counts"] = itemCountsDatas;
		foreach (string itemId in itemCounts.Keys) {
			itemCountsDatas[itemId] = itemCounts[itemId];
		}
		// Only the offer's data is saved; its timers are rebuilt by RefreshOfferTimers after
		// loading.
		JsonData shopOfferInfoData = new JsonData ();
		shopOfferInfoData.SetJsonType (JsonType.Object);
		shopOfferInfoData ["product_id"] = shopOfferInfo.productId;
		shopOfferInfoData ["bonus_item_index"] = shopOfferInfo.bonusItemIndex;
		shopOfferInfoData ["pre_offer_over_date"] = shopOfferInfo.preOfferOverDate;
		shopOfferInfoData ["has_bought"] = shopOfferInfo.hasBought;
		jsonData ["shop_product_offer"] = shopOfferInfoData;
		jsonData ["bought_gem"] = boughtGem;
	}

	protected override void Decode (JsonData jsonData)
	{
		base.Decode (jsonData);
		// Each section is optional and a missing key keeps the constructor default; Dictionary.Add
		// throws on a repeated level_id or item id, including ids already in the dictionaries.
		if (((IDictionary)jsonData).Contains("level_infos")) {
			JsonData levelInfoDatas = jsonData ["level_infos"];
			foreach (JsonData levelInfoData in levelInfoDatas) {
				LevelInfo levelInfo = new LevelInfo();
				levelInfo.levelId = (int)levelInfoData ["level_id"];
				levelInfo.maxScore = (int)levelInfoData ["max_score"];
				levelInfo.star = (int)levelInfoData ["star"];
				levelInfos.Add(levelInfo.levelId, levelInfo);
			}
		}
		life = ((IDictionary)jsonData).Contains ("life") ? (int)jsonData ["life"] : life;
		lifeTimer.startTimeStamp = ((IDictionary)jsonData).Contains ("last_life_timer_start") ? (double)jsonData ["last_life_timer_start"] : lifeTimer.startTimeStamp;
		gem = ((IDictionary)jsonData).Contains (kItemIdGem) ? (int)jsonData [kItemIdGem] : gem;
		if (((IDictionary)jsonData).Contains("item_counts")) {
			JsonData itemCountDatas = jsonData ["item_counts"];
			foreach (string itemId in itemCountDatas.Keys) {
				itemCounts.Add(itemId, (int)itemCountDatas[itemId]);
			}
		}
		if (((IDictionary)jsonData).Contains ("shop_product_offer")) {
			JsonData shopOfferInfoData = jsonData ["shop_product_offer"];
			// A fresh ShopOfferInfo replaces the default, so a missing offer key falls back to
			// zero or false.
			shopOfferInfo = new ShopOfferInfo ();
			shopOfferInfo.productId = ((IDictionary)shopOfferInfoData).Contains ("product_id") ? (int)shopOfferInfoData ["product_id"] : shopOfferInfo.productId;
			shopOfferInfo.bonusItemIndex = ((IDictionary)shopOfferInfoData).Contains ("bonus_item_index") ? (int)shopOfferInfoData ["bonus_item_index"] : shopOfferInfo.bonusItemIndex;
			shopOfferInfo.preOfferOverDate = ((IDictionary)shopOfferInfoData).Contains ("pre_offer_over_date") ? (long)shopOfferInfoData ["pre_offer_over_date"] : shopOfferInfo.preOfferOverDate;
			shopOfferInfo.hasBought = ((IDictionary)shopOfferInfoData).Contains ("has_bought") ? (bool)shopOfferInfoData ["has_bought"] : shopOfferInfo.hasBought;
		}
		boughtGem = ((IDictionary)jsonData).Contains ("bought_gem") ? (int)jsonData ["bought_gem"] : boughtGem;
	}

	private const string kArchiveFileName = "888d0ee361af3603736f32131e7b20a2.zyr";
	private string _archivePath;
	private string archivePath {
		get {
			if (String.IsNullOrEmpty (_archivePath)) {
				_archivePath = Application.persistentDataPath + "/" + kArchiveFileName;
			}
			return _archivePath;
		}
	}

	/// <summary>
	/// A missing or empty file yields an empty JSON object, so Decode keeps every default and the
	/// player starts fresh.
	/// </summary>
	public void LoadArchive() {
		string content = null;
		if (System.IO.File.Exists (archivePath)) {
			content = System.IO.File.ReadAllText(archivePath);
		}
		JsonData jsonData = null;
		if (!String.IsNullOrEmpty (content)) {
			string decrypted = Encrypter.Decrypt(content);
			jsonData = JsonMapper.ToObject(decrypted);
		} else {
			jsonData = new JsonData ();
			jsonData.SetJsonType (JsonType.Object);
		}
		// Must run before the life check and the offer refresh, which read the restored life and
		// preOfferOverDate.
		Decode (jsonData);
		if (life < (int)LobbyMeta.maxLife) {
			lifeTimer.Start ();
		}
		// Also writes the archive, because RefreshOfferTimers ends with SaveArchive.
		shopOfferInfo.RefreshOfferTimers ();
	}

	public void SaveArchive() {
		JsonData jsonData = new JsonData ();
		jsonData.SetJsonType (JsonType.Object);
		Encode (jsonData);
		string content = JsonMapper.ToJson (jsonData);
		string encrypted = Encrypter.Encrypt (content);
		System.IO.File.WriteAllText (archivePath, encrypted);
	}

	private static LocalUser _instance;
	/// <summary>
	/// Builds the user with defaults only; callers must call LoadArchive to restore progress.
	/// </summary>
	public static LocalUser Instance {
		get {
			if (_instance == null) {
				_instance = new LocalUser ();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Returns false when lives would drop below zero: life stays as is and BuyHealthView opens,
	/// stacked on any alert already shown. Reaching the cap clamps and stops refilling, e.g. cap 5,
	/// life 4, change +3 gives 5.
	/// </summary>
	public bool ChangeLife(int change) {
		bool succeeded = true;
		if (life + change >= (int)LobbyMeta.maxLife) {
			life = (int)LobbyMeta.maxLife;
			lifeTimer.Stop ();
		} else if (life + change <  0) {
			succeeded = false;
			AlertViewBehaviour currentView = Singleton<AlertViewManager>.Instance.GetCurrentAlertView ();
			if (currentView != null) {
				AlertViewBehaviour view = Singleton<AlertViewManager>.Instance.GetAlertViewByName ("BuyHealthView");
				currentView.PushView (view);
			} else {
				Singleton<AlertViewManager>.Instance.ShowAlertView ("BuyHealthView");
			}
		} else {
			life += change;
			// Any other change, spending included, restarts a stopped timer from a fresh start so
			// refilling resumes.
			if (!lifeTimer.running) {
				lifeTimer.Reset ();
				lifeTimer.Start ();
			}
		}
		if (LocalUser.kOnLocalUserLifeChanged != null) {
			LocalUser.kOnLocalUserLifeChanged ();
		}
		if (change > 0) {
			RotationHelper.PlayAudio (Singleton<Director>.Instance.gameObject, ResourceCarrier.GetAudioClipByName ("购买体力"));
		}
		SaveArchive ();
		return succeeded;
	}

	/// <summary>
	/// Returns false and opens the shop when the balance would go negative, leaving gem unchanged;
	/// a negative change otherwise spends.
	/// </summary>
	public bool ChangeGem(int change, bool isBought = false) {
		bool flag = true;
		if (gem + change < 0) {
			Singleton<Director>.Instance.LoadShop();
			flag = false;
		} else {
			gem += change;
		}
		if (LocalUser.kOnLocalUserGemChanged != null) {
			LocalUser.kOnLocalUserGemChanged ();
		}
		if (isBought) {
			boughtGem += change;
		}
		if (change > 0) {
			RotationHelper.PlayAudio (Singleton<Director>.Instance.gameObject, ResourceCarrier.GetAudioClipByName ("买钻石"));
		}
		SaveArchive ();
		return flag;
	}

	/// <summary>
	/// Recurring gem offer: a product and one of its bonus items are drawn at random, shown for
	/// gemProductOfferDuration days, then hidden for gemProductOfferInterval days.
	/// preOfferOverDate, a DateTime.ToBinary value, is the anchor each cycle is measured from.
	/// </summary>
	public class ShopOfferInfo {
		public int productId = 0;
		public int bonusItemIndex = 0;
		public Timer offerTimer = null;
		public Timer nextOfferTimer = null;
		public long preOfferOverDate = 0;
		public bool hasBought = false;

		/// <summary>
		/// hasBought stays set until Clean resets it when the offer ends or a new one is drawn.
		/// </summary>
		public void OnBought() {
			hasBought = true;
			if (LocalUser.kOnLocalUserShopOfferBought != null) {
				LocalUser.kOnLocalUserShopOfferBought ();
			}
			LocalUser.Instance.SaveArchive ();
		}

		public void RefreshOfferTimers() {
			DateTime now = TimerManager.GetNowDate ();
			DateTime preOfferOverDay;
			// With no anchor, it is set to midnight today minus (interval - initInterval) days;
			// e.g. interval 7, initInterval 2 puts it 5 days back, dayDiff 5 < 7, so the first
			// offer opens at midnight two days ahead.
			if (preOfferOverDate == 0) {
				preOfferOverDay = now.Subtract (now.TimeOfDay).Subtract (TimeSpan.FromDays (ProductMeta.gemProductOfferInterval - ProductMeta.gemProductOfferInitInterval));
				preOfferOverDate = preOfferOverDay.ToBinary ();
			} else {
				preOfferOverDay = DateTime.FromBinary (preOfferOverDate);
			}
			int nowYear = now.Year;
			int nowDayOfYear = now.DayOfYear;
			int overYearInPre = preOfferOverDay.Year;
			int overDayOfYearInPre = preOfferOverDay.DayOfYear;
			int overYearInPreDayOfYearNum = DateTime.IsLeapYear (overYearInPre) ? 366 : 365;
			// Whole-day gap from year and day-of-year; e.g. anchor day 360 of a 365-day year and
			// today day 3 of the next gives 1*365 + 3 - 360 = 8.
			int dayDiff = (nowYear - overYearInPre) * overYearInPreDayOfYearNum + nowDayOfYear - overDayOfYearInPre;
			// Gap reached: a new offer is drawn now and ends at midnight gemProductOfferDuration
			// days ahead, e.g. duration 1 at 15:00 gives a 9-hour timer; that end becomes the
			// anchor.
			if (dayDiff >= (int)ProductMeta.gemProductOfferInterval) {
				DateTime offerOverDate = now.AddDays((int)ProductMeta.gemProductOfferDuration).Subtract(now.TimeOfDay);
				double nextOfferDuration = (offerOverDate - now).TotalSeconds;
				Clean ();
				CreateNewOfferTimer (nextOfferDuration);
				CreateNewOfferRandom ();
				preOfferOverDate = offerOverDate.ToBinary ();
			} else if (dayDiff < 0) {
				DateTime offerOverDate = preOfferOverDay;
				double nextOfferDuration = (offerOverDate - now).TotalSeconds;
				CreateNewOfferTimer (nextOfferDuration);
				preOfferOverDate = offerOverDate.ToBinary ();
			} else {
				DateTime nextOfferDate = preOfferOverDay.AddDays((int)ProductMeta.gemProductOfferInterval);
				double nextOfferDuration = (nextOfferDate - now).TotalSeconds;
				Clean ();
				CreateNextOfferTimer (nextOfferDuration);
			}
			LocalUser.Instance.SaveArchive ();
		}

		private void CreateNextOfferTimer(double nextOfferTimerDuration) {
			// When the wait ends, a new offer lasting gemProductOfferDuration whole days in
			// seconds is opened and drawn.
			nextOfferTimer = new Timer (() => {
				Clean ();
				CreateNewOfferTimer((int)ProductMeta.gemProductOfferDuration * 24 * 3600);
				CreateNewOfferRandom ();
				preOfferOverDate = TimerManager.GetNowDate ().AddDays ((int)ProductMeta.gemProductOfferDuration).ToBinary ();
				LocalUser.Instance.SaveArchive ();
			}, nextOfferTimerDuration, 1, true);
			nextOfferTimer.Start ();
		}

		private void CreateNewOfferTimer(double offerDuration) {
			// When the offer ends, its fields are cleared, the over callback runs and a wait of
			// gemProductOfferInterval days begins.
			offerTimer = new Timer (() => {
				Clean ();
				if (LocalUser.kOnLocalUserShopOfferOver != null) {
					LocalUser.kOnLocalUserShopOfferOver ();
				}
				CreateNextOfferTimer((int)ProductMeta.gemProductOfferInterval * 24 * 3600);
				LocalUser.Instance.SaveArchive ();
			}, offerDuration, 1, true);
			offerTimer.Start ();
			if (LocalUser.kOnLocalUserShopOfferStart != null) {
				LocalUser.kOnLocalUserShopOfferStart ();
			}
		}

		/// <summary>
		/// Weighted pick: draws between 0 and the sum and returns the first index whose running
		/// total exceeds it; e.g. rates [1, 3] give index 0 for draws below 1, otherwise 1. An
		/// empty list returns -1.
		/// </summary>
		public int GetRandomIndex(List<float> rates) {
			float sum = 0;
			for (int i = 0; i < rates.Count; i++) {
				sum += rates [i];
			}
			float rand = UnityEngine.Random.Range (0, sum);
			float temp = 0;
			for (int j = 0; j < rates.Count; j++) {
				temp += rates [j];
				if (rand < temp) {
					return j;
				}
			}
			return -1;
		}

		private void CreateNewOfferRandom() {
			List<int> productIds = new List<int> ();
			List<float> productRandomWeights = new List<float> ();
			foreach (ProductMeta.GemProduct gemProduct in ProductMeta.gemProducts.Values) {
				// Only products whose appearThresholdGem is at most boughtGem can be drawn.
				if (gemProduct.offerInfo.appearThresholdGem <= LocalUser.Instance.boughtGem) {
					productRandomWeights.Add ((float)gemProduct.offerInfo.randomWeight);
					productIds.Add ((int)gemProduct.metaId);
				}
			}
			productId = productIds [GetRandomIndex (productRandomWeights)];
			List<float> itemRandomWeights = new List<float> ();
			List<int> itemIds = new List<int> ();
			ProductMeta.GemProduct offerProduct = ProductMeta.gemProducts [productId];
			int index = 0;
			foreach (ProductMeta.GemProduct.OfferInfo.BonusItem bonusItem in offerProduct.offerInfo.bonusItems) {
				int unlockLevel = (int)ItemMeta.items [bonusItem.itemId].unlockLevel;
				// Bonus items locked above the player's level are skipped, but itemIds keeps
				// positions in the full bonusItems list, so bonusItemIndex indexes it directly.
				if (LocalUser.Instance.level >= unlockLevel) {
					itemRandomWeights.Add ((float)bonusItem.randomWeight);
					itemIds.Add (index);
				}
				index++;
			}
			bonusItemIndex = itemIds [GetRandomIndex (itemRandomWeights)];
		}

		/// <summary>
		/// Drops both timer references and resets the offer fields; preOfferOverDate is left for
		/// RefreshOfferTimers.
		/// </summary>
		private void Clean() {
			offerTimer = null;
			nextOfferTimer = null;
			productId = 0;
			bonusItemIndex = 0;
			hasBought = false;
		}
	}
}
