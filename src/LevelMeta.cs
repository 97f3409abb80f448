/*
 * Decodes one level's JSON configuration into public fields: game mode, the bubble queue, star
 * limits, bubble grids and mode-specific data. Each constructor that takes an argument goes
 * through Refresh, which fetches the JSON from ConfigManager and hands it to Decode. Decode reads
 * short keys and passes nested objects to the Decode method of the matching nested class, so the
 * whole tree is filled in one call. A missing scalar key becomes 0. A missing object or array key
 * leaves its field untouched, which is null on a fresh instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Holds the decoded data of a single level. Every field is public and is written only by Decode.
/// </summary>
public class LevelMeta
{
	public int metaId;
	public LevelModeProperty levelModeProperty;
	public LevelMode levelMode;
	public int queueCount;
	public int colorCount;
	/// <summary>
	/// Colors for the bubble queue, taken from "pq". This stays null when the key is absent.
	/// </summary>
	public List<BubbleColor> queneColors;
	/// <summary>
	/// Star thresholds from "sl", kept in JSON order. This stays null when the key is absent.
	/// </summary>
	public List<int> starLimit;
	/// <summary>
	/// Bubble grids from "g", one per array element. This stays null when the key is absent.
	/// </summary>
	public List<Grid> grids;
	public int gridLoop;
	public int opc;
	public Distribution spriteDistribution;
	
	/// <summary>
	/// Leaves every field at its default, for callers that pass their own JsonData to Decode.
	/// </summary>
	public LevelMeta()
	{
		
	}

	/// <summary>
	/// Builds the config key from the id and loads it. For example, id 12 looks up
	/// "Levels/Level12". metaId is then overwritten by the "lid" value, or by 0 if that key is
	/// absent.
	/// </summary>
	public LevelMeta(int tLevelId)
	{
		metaId = tLevelId;
		Refresh();
	}

	/// <summary>
	/// Loads the file at the given path first, then reads it back through GetConfig under the same
	/// path string. metaId here comes only from the JSON's "lid" key.
	/// </summary>
	public LevelMeta(string levelConfigPath)
	{
		ConfigManager.LoadConfigFileAtPath(levelConfigPath);
		Refresh(levelConfigPath);
	}
	
	#region Private Methods

	string GetConfigFileName()
	{
		return "Levels/Level" + metaId;
	}
	
	void Refresh()
	{
		string levelConfigPath = GetConfigFileName();
		Refresh(levelConfigPath);
	}

	void Refresh(string configFileName)
	{
		JsonData jsonData = ConfigManager.GetConfig(configFileName);
		Decode(jsonData);
	}
	
	public void Decode(JsonData jsonData)
	{
		// Each scalar falls back to 0 when its key is missing, and the (int) cast expects an
		// integer JSON value.
		metaId = ((IDictionary)jsonData).Contains("lid") ? (int)jsonData["lid"] : 0;
		opc = ((IDictionary)jsonData).Contains("opc") ? (int)jsonData["opc"] : 0;
		
		// levelModeProperty is replaced only when "gmp" exists. Otherwise it keeps its earlier
		// value.
		if (((IDictionary)jsonData).Contains("gmp"))
		{
			JsonData levelModeProperty_json = jsonData["gmp"];
			levelModeProperty = new LevelModeProperty();
			levelModeProperty.Decode(levelModeProperty_json);
		}
		// A missing "gm" yields 0, which is RemoveAllBubble.
		levelMode = (LevelMode)(((IDictionary)jsonData).Contains("gm") ? (int)jsonData["gm"] : 0);
		queueCount = ((IDictionary)jsonData).Contains("q") ? (int)jsonData["q"] : 0;
		colorCount = ((IDictionary)jsonData).Contains("c") ? (int)jsonData["c"] : 0;
		
		if (((IDictionary)jsonData).Contains("pq"))
		{
			JsonData queneColors_json = jsonData["pq"];
			queneColors = new List<BubbleColor>();
			// Each integer is cast to BubbleColor, for example 3 becomes Yellow. Numbers outside
			// 0–5 still cast, giving enum values that have no name.
			for (int i = 0; i < queneColors_json.Count; i++)
			{
				int queneColorsElement = (int)queneColors_json[i];
				queneColors.Add((BubbleColor)queneColorsElement);
			}
		}
		if (((IDictionary)jsonData).Contains("sl"))
		{
			JsonData starLimit_json = jsonData["sl"];
			starLimit = new List<int>();
			for (int i = 0; i < starLimit_json.Count; i++)
			{
				int starLimitElement = (int)starLimit_json[i];
				starLimit.Add(starLimitElement);
			}
		}
		if (((IDictionary)jsonData).Contains("g"))
		{
			JsonData grids_json = jsonData["g"];
			grids = new List<Grid>();
			for (int i = 0; i < grids_json.Count; i++)
			{
				// Each grid element decodes its own bubbles and position.
				Grid gridsElement = new Grid();
				gridsElement.Decode(grids_json[i]);
				grids.Add(gridsElement);
			}
		}
		
		gridLoop = ((IDictionary)jsonData).Contains("gl") ? (int)jsonData["gl"] : 0;
		if (((IDictionary)jsonData).Contains("fd"))
		{
			JsonData spriteDistribution_json = jsonData["fd"];
			spriteDistribution = new Distribution();
			spriteDistribution.Decode(spriteDistribution_json);
		}
	}
	
	#endregion

	#region PublicData Field

	/// <summary>
	/// Mode-specific settings read from the level's "gmp" object. The boss-related fields and bird
	/// distribution are filled only from the keys present.
	/// </summary>
	public class LevelModeProperty
	{
		public Distribution birdDistribution;
		public int countOfTarget;
		public List<List<Vector2>> bossReliveBubblePoses;
		public BossReliveBubbleCreateToken bossReliveBubbleCreateToken;
		public int  bossLife;
		public int minReliveBubblePosesLength;
		public int maxFairyCount;
		public int minFairyCount;

		public void Decode(JsonData jsonData)
		{
			countOfTarget = ((IDictionary)jsonData).Contains("ct") ? (int)jsonData["ct"] : 0;
			if (((IDictionary)jsonData).Contains("cd"))
			{
				JsonData birdDistribution_json = jsonData["cd"];
				birdDistribution = new Distribution();
				birdDistribution.Decode(birdDistribution_json);
			}
			bossLife = ((IDictionary)jsonData).Contains("bl") ? (int)jsonData["bl"] : 0;
			minReliveBubblePosesLength = ((IDictionary)jsonData).Contains("ml") ? (int)jsonData["ml"] : 0;
			maxFairyCount = ((IDictionary)jsonData).Contains("mf") ? (int)jsonData["mf"] : 0;
			minFairyCount = ((IDictionary)jsonData).Contains("ff") ? (int)jsonData["ff"] : 0;
			
			if (((IDictionary)jsonData).Contains("rp"))
			{
				JsonData bossReliveBubblePoses_json = jsonData["rp"];
				bossReliveBubblePoses = new List<List<Vector2>>();
				// "rp" is an array of arrays of [x, y] pairs. For example, [[[1,2],[3,4]],[[5,6]]]
				// gives two lists, holding two points and one point.
				for (int i = 0; i < bossReliveBubblePoses_json.Count; i++)
				{
					List<Vector2> bossReliveBubblePosesElement = new List<Vector2>();
					for(int j = 0; j < bossReliveBubblePoses_json[i].Count; j++)
					{
						bossReliveBubblePosesElement.Add(new Vector2((float)bossReliveBubblePoses_json[i][j][0],(float)bossReliveBubblePoses_json[i][j][1]));
					}
					bossReliveBubblePoses.Add(bossReliveBubblePosesElement);
				}
			}
			if (((IDictionary)jsonData).Contains("rct"))
			{
				JsonData bossReliveBubbleCreateToken_json = jsonData["rct"];
				bossReliveBubbleCreateToken = new BossReliveBubbleCreateToken();
				bossReliveBubbleCreateToken.Decode(bossReliveBubbleCreateToken_json);
			}
		}
	}

	/// <summary>
	/// Holds the boss relive arrangements from "rca" and, from "rip", bubble sets looked up by
	/// random id.
	/// </summary>
	public class BossReliveBubbleCreateToken
	{
		public class BossReliveBubbleCreateArangement
		{
			/// <summary>
			/// One weighted choice: a random id with its percentage.
			/// </summary>
			public class RateOfRandomId
			{
				public int randomId;
				public float randomPercentage;
				
				public void Decode(JsonData jsonData)
				{
					randomId = ((IDictionary)jsonData).Contains("id") ? (int)jsonData["id"] : 0;
					// The percentage is read as a JSON double and narrowed to float. A missing "p"
					// gives 0.
					randomPercentage = ((IDictionary)jsonData).Contains("p") ? (float)(double)jsonData["p"] : 0;
				}
			}

			public List<RateOfRandomId> rateOfRandomIds;

			public void Decode(JsonData jsonData)
			{
				if (((IDictionary)jsonData).Contains("ri"))
				{
					rateOfRandomIds = new List<RateOfRandomId>();
					JsonData rateOfRandomIds_json = jsonData["ri"];
					for (int i = 0; i < rateOfRandomIds_json.Count; i++)
					{
						RateOfRandomId rateOfRandomIdElement = new RateOfRandomId();
						rateOfRandomIdElement.Decode(rateOfRandomIds_json[i]);
						rateOfRandomIds.Add(rateOfRandomIdElement);
					}
				}
			}
		}

		/// <summary>
		/// One bubble set that an arrangement can select through randomId.
		/// </summary>
		public class BossReliveBubbleRandomIdAndProperty
		{
			public int randomId;
			public List<Grid.Bubble> bubbles;
			
			public void Decode(JsonData jsonData)
			{
				if (((IDictionary)jsonData).Contains("b"))
				{
					JsonData bubbles_json = jsonData["b"];
					bubbles = new List<Grid.Bubble>();
					for (int i = 0; i < bubbles_json.Count; i++)
					{
						Grid.Bubble bubblesElement = new Grid.Bubble();
						bubblesElement.Decode(bubbles_json[i]);
						bubbles.Add(bubblesElement);
					}
				}
				// randomId is read after the bubbles because it becomes the dictionary key in the
				// owning token.
				randomId = ((IDictionary)jsonData).Contains("id") ? (int)jsonData["id"] : 0;
			}
		}

		public List<BossReliveBubbleCreateArangement> bossReliveBubbleCreateArangements;
		public Dictionary<int, BossReliveBubbleRandomIdAndProperty> bossReliveBubbleRandomIdAndProperties;
		
		public void Decode(JsonData jsonData)
		{
			if (((IDictionary)jsonData).Contains("rca"))
			{
				JsonData bossReliveBubbleCreateArangements_json = jsonData["rca"];
				bossReliveBubbleCreateArangements = new List<BossReliveBubbleCreateArangement>();
				for (int i = 0; i < bossReliveBubbleCreateArangements_json.Count; i++)
				{
					BossReliveBubbleCreateArangement bossReliveBubbleCreateArangementsElement = new BossReliveBubbleCreateArangement();
					bossReliveBubbleCreateArangementsElement.Decode(bossReliveBubbleCreateArangements_json[i]);
					bossReliveBubbleCreateArangements.Add(bossReliveBubbleCreateArangementsElement);
				}
			}
			if (((IDictionary)jsonData).Contains("rip"))
			{
				JsonData bossReliveBubbleRandomIdAndProperty_json = jsonData["rip"];
				bossReliveBubbleRandomIdAndProperties = new Dictionary<int, BossReliveBubbleRandomIdAndProperty>();
				for (int i = 0; i < bossReliveBubbleRandomIdAndProperty_json.Count; i++)
				{
					BossReliveBubbleRandomIdAndProperty bossReliveBubbleRandomIdAndPropertyElement = new BossReliveBubbleRandomIdAndProperty();
					bossReliveBubbleRandomIdAndPropertyElement.Decode(bossReliveBubbleRandomIdAndProperty_json[i]);
					// Keyed by randomId. Dictionary.Add throws ArgumentException on a repeated id,
					// and every entry without "id" gets key 0.
					bossReliveBubbleRandomIdAndProperties.Add(bossReliveBubbleRandomIdAndPropertyElement.randomId, bossReliveBubbleRandomIdAndPropertyElement);
				}
			}
		}
	}
	
	public class Grid
	{
		public class Bubble
		{
		    public BubbleType type;
			public BubbleColor color;
			public int rocketDirection;

			public void Decode(JsonData jsonData)
			{
				// Accepts an object of the form {"id": type, "p": {"c": color, "d": direction}} or
				// a bare number that is the type alone. For example, 7 becomes LineBomb. Any other
				// JSON value becomes Normal.
				if(jsonData.IsObject)
				{
					type = (BubbleType)(((IDictionary)jsonData).Contains("id") ? (int)jsonData["id"] : 0);
					// Color and rocket direction sit under "p". If "p" or its sub-key is missing,
					// the value is 0, which for color is Random.
					color = (BubbleColor)(((IDictionary)jsonData).Contains("p") && ((IDictionary)jsonData["p"]).Contains("c") ? (int)jsonData["p"]["c"] : 0);
					rocketDirection = ((IDictionary)jsonData).Contains("p") && ((IDictionary)jsonData["p"]).Contains("d") ? (int)jsonData["p"]["d"] : 0;
				}
				else if(jsonData.IsInt || jsonData.IsLong || jsonData.IsDouble)
				{
					type = (BubbleType)(int)jsonData;
				}
				else
				{
					type = BubbleType.Normal;
				}
			}
		}

		public List<Bubble> bubbles;
		public Vector2 position;

		public void Decode(JsonData jsonData)
		{
			if (((IDictionary)jsonData).Contains("b"))
			{
				JsonData bubbles_json = jsonData["b"];
				bubbles = new List<Bubble>();
				for (int i = 0; i < bubbles_json.Count; i++)
				{
					Bubble bubblesElement = new Bubble();
					bubblesElement.Decode(bubbles_json[i]);
					bubbles.Add(bubblesElement);
				}
			}
			// Each coordinate of "p" defaults to 0 on its own. For example, "p": [4] gives
			// position (4, 0) and a missing "p" gives (0, 0).
			position.x = ((IDictionary)jsonData).Contains("p") && jsonData["p"].Count >= 1 ? (int)jsonData["p"][0] : 0;
			position.y = ((IDictionary)jsonData).Contains("p") && jsonData["p"].Count >= 2 ? (int)jsonData["p"][1] : 0;
		}
	}

	/// <summary>
	/// A row and number pair from "r" and "n". Each defaults to 0.
	/// </summary>
	public class Distribution
	{
		public int row;
		public int number;

		public void Decode(JsonData jsonData)
		{
			row = ((IDictionary)jsonData).Contains("r") ? (int)jsonData["r"] : 0;
			number = ((IDictionary)jsonData).Contains("n") ? (int)jsonData["n"] : 0;
		}
	}
	
	/// <summary>
	/// Values are the integers used for colors in the config. 0 is Random.
	/// </summary>
	public enum BubbleColor
	{
		Random	= 0,
	    Red		= 1,
	    Blue	= 2,
	    Yellow	= 3,
	    Green	= 4,
	    Purple	= 5,
	}

	/// <summary>
	/// Values are the numeric type ids used in the config. They are not contiguous, so an unlisted
	/// id still casts but has no name.
	/// </summary>
	public enum BubbleType
	{
		Normal = 0,
		Stone = 3,
		Cloud = 4,
		AreaBomb = 5,
		LineBomb = 7,
		Bat = 8,
		Sprite = 14,
		CloneBubble = 15,
		SpiderNet = 16,
		Bird = 19,
		Boss = 21,
		Rocket = 25,
		SpriteNest = 26,
		Switcher = 27,
	}
	
	/// <summary>
	/// Values are the integers read from the level's "gm" key.
	/// </summary>
	public enum LevelMode
	{
		RemoveAllBubble	                    = 0,    // 消除所有气泡
		SendGhostToTop	                    = 1,    // 将土特产送到顶部
		SaveBird                            = 2,    // 解救小鸟
		Boss		                        = 3,	// 打boss
	}

	#endregion
}
