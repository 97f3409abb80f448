/*
 * Loads item definitions from the "Item" configuration into a static dictionary keyed by meta_id;
 * LocalUser looks up bonus item unlock levels there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class ItemMeta {
    public class Item
    {        
        public string metaId;        
        public double unlockLevel;        
        
        public void Decode(JsonData jsonData)
        {
            metaId = ((IDictionary)jsonData).Contains("meta_id")? (string)jsonData["meta_id"] : default(string); 
            unlockLevel = ((IDictionary)jsonData).Contains("unlock_level")? (double)jsonData["unlock_level"] : default(double);             
        }
    }

    public static Dictionary<string, Item> items;
    
    static ItemMeta() {
        JsonData jsd = ConfigManager.GetConfig("Item");
        Decode(jsd);
    }
    public static void Decode(JsonData jsonData) {
        items = new Dictionary<string, Item>();
        if (((IDictionary)jsonData).Contains("items"))
        {
            JsonData itemDatas = jsonData["items"];
            for (int i = 0; i < itemDatas.Count; i++)
            {
                JsonData itemData = itemDatas[i];
                Item item = new Item();
                item.Decode(itemData);
                // Dictionary.Add throws on a repeated meta_id, and on an item without one, whose
                // key would be null.
                items.Add(item.metaId, item);
            }
        }
    }
}
