/*
 * Reads the "Lobby" configuration into static fields once, when the class is first touched. The
 * static constructor fetches the JSON from ConfigManager and runs Decode, which sets every field.
 * Missing keys give 0, or null for the timestamp string. Decode is public, so calling it again
 * overwrites all ten fields.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;

public class LobbyMeta
{
	public static double lifeCostPerBattle;
	public static double initGem;
	public static string debugServerTimeStamp;
	public static double rateRequestBattleInterval;
	public static double rateRequestCountEveryday;
	public static double levelMapModulesCount;
	public static double maxLife;
	public static double shareRewardHealth;
	public static double lifeRecoverDuration;
	public static double rateRewardGem;

	/// <summary>
	/// Runs once, before the first use of any static member, so ConfigManager must already be able
	/// to supply "Lobby" at that point.
	/// </summary>
	static LobbyMeta ()
	{
		JsonData jsonData = ConfigManager.GetConfig("Lobby");
		Decode(jsonData);
	}

	/// <summary>
	/// Has no effect. All lobby data lives in static fields.
	/// </summary>
	public LobbyMeta ()
	{
	}

	#region Public Methods

	public static void Decode (JsonData jsonData)
	{
		// Each (double) cast expects a JSON double, and a missing key gives 0d.
		lifeCostPerBattle = ((IDictionary)jsonData).Contains("life_cost_per_battle") ? (double)jsonData["life_cost_per_battle"] : 0d;
		initGem = ((IDictionary)jsonData).Contains("init_gem") ? (double)jsonData["init_gem"] : 0d;
		debugServerTimeStamp = ((IDictionary)jsonData).Contains("debug_server_time_stamp") ? (string)jsonData["debug_server_time_stamp"] : null;
		rateRequestBattleInterval = ((IDictionary)jsonData).Contains("rate_request_battle_interval") ? (double)jsonData["rate_request_battle_interval"] : 0d;
		rateRequestCountEveryday = ((IDictionary)jsonData).Contains("rate_request_count_everyday") ? (double)jsonData["rate_request_count_everyday"] : 0d;
		levelMapModulesCount = ((IDictionary)jsonData).Contains("level_map_modules_count") ? (double)jsonData["level_map_modules_count"] : 0d;
		maxLife = ((IDictionary)jsonData).Contains("max_life") ? (double)jsonData["max_life"] : 0d;
		shareRewardHealth = ((IDictionary)jsonData).Contains("share_reward_health") ? (double)jsonData["share_reward_health"] : 0d;
		lifeRecoverDuration = ((IDictionary)jsonData).Contains("life_recover_duration") ? (double)jsonData["life_recover_duration"] : 0d;
		rateRewardGem = ((IDictionary)jsonData).Contains("rate_reward_gem") ? (double)jsonData["rate_reward_gem"] : 0d;
	}

	#endregion
}
