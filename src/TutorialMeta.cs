/*
 * Reads the "Tutorial" configuration once, in the static constructor, into a dictionary of
 * Tutorial entries keyed by metaId. Each entry decodes its own index, item id and level id, with 0
 * or null for missing keys.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;

public class TutorialMeta
{
	public static Dictionary<double, Tutorial> tutorials;

	static TutorialMeta ()
	{
		JsonData jsonData = ConfigManager.GetConfig("Tutorial");
		Decode(jsonData);
	}

	public TutorialMeta ()
	{
	}

	public static void Decode (JsonData jsonData)
	{
		// The dictionary is recreated on each Decode, so it is empty rather than null when
		// "tutorials" is absent.
		tutorials = new Dictionary<double, Tutorial> ();
		if (((IDictionary)jsonData).Contains("tutorials"))
		{
			JsonData tutorials_json = jsonData["tutorials"];
			for (int i = 0; i < tutorials_json.Count; i++)
			{
				JsonData tutorialsElement = tutorials_json[i];
				Tutorial tutorialsElementValue = new Tutorial ();
				tutorialsElementValue.Decode (tutorialsElement);
				// Dictionary.Add throws ArgumentException on a repeated metaId. Entries without
				// "meta_id" share key 0.
				tutorials.Add (tutorialsElementValue.metaId, tutorialsElementValue);
			}
		}
	}

	public class Tutorial
	{
		public double index;
		public double metaId;
		public string itemId;
		public double levelId;

		public Tutorial()
		{ }
		
		public void Decode (JsonData jsonData)
		{
			index = ((IDictionary)jsonData).Contains("index") ? (double)jsonData["index"] : 0;
			metaId = ((IDictionary)jsonData).Contains("meta_id") ? (double)jsonData["meta_id"] : 0;
			itemId = ((IDictionary)jsonData).Contains("item_id") ? (string)jsonData["item_id"] : null;
			levelId = ((IDictionary)jsonData).Contains("level_id") ? (double)jsonData["level_id"] : 0;
		}
	}
}
