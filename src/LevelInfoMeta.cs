/*
 * Loads the level configuration into two static dictionaries keyed by meta_id, one from
 * unuse_levelInfos and one from level_infos. Each record decodes its own fields and a nested
 * LevelHeader when present, and the static constructor fills both on first access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class LevelInfoMeta {
    /// <summary>
    /// Reduced record for unuse_levelInfos entries: header, id and level definition id only.
    /// </summary>
    public class UnuseLevelInfo
    {
        public class LevelHeader
        {
            public string gameMode;        
            public string tags;        
            
            public void Decode(JsonData jsonData)
            {
                // Header keys are camelCase; in the records only levelHeader and levelDefinitionId
                // are camelCase, the rest are snake_case.
                gameMode = ((IDictionary)jsonData).Contains("gameMode")? (string)jsonData["gameMode"] : default(string); 
                tags = ((IDictionary)jsonData).Contains("tags")? (string)jsonData["tags"] : default(string);             
            }
        }        
        
        public LevelHeader levelHeader;        
        public double metaId;        
        public double levelDefinitionId;        
        
        public void Decode(JsonData jsonData)
        {
            // Without a levelHeader key the field stays null.
            if (((IDictionary)jsonData).Contains("levelHeader"))
            {
                JsonData levelHeaderData = jsonData["levelHeader"];
                levelHeader = new LevelHeader();
                levelHeader.Decode(levelHeaderData);
            }
            metaId = ((IDictionary)jsonData).Contains("meta_id")? (double)jsonData["meta_id"] : default(double);             
            levelDefinitionId = ((IDictionary)jsonData).Contains("levelDefinitionId")? (double)jsonData["levelDefinitionId"] : default(double);             
        }
    }

    /// <summary>
    /// Keyed by the double meta_id; an entry with no meta_id is stored under 0.
    /// </summary>
    public static Dictionary<double, UnuseLevelInfo> unuseLevelInfos;
    /// <summary>
    /// Full record for level_infos entries, adding module_index, unlock_stars, background_id and a
    /// local x and y position.
    /// </summary>
    public class LevelInfo
    {
        public class LevelHeader
        {
            public string gameMode;        
            public string tags;        
            
            public void Decode(JsonData jsonData)
            {
                gameMode = ((IDictionary)jsonData).Contains("gameMode")? (string)jsonData["gameMode"] : default(string); 
                tags = ((IDictionary)jsonData).Contains("tags")? (string)jsonData["tags"] : default(string);             
            }
        }        
        
        public LevelHeader levelHeader;        
        public double moduleIndex;        
        public double metaId;        
        public double unlockStars;        
        public double backgroundId;        
        public double levelDefinitionId;        
        public double localPositionX;        
        public double localPositionY;        
        
        public void Decode(JsonData jsonData)
        {
            if (((IDictionary)jsonData).Contains("levelHeader"))
            {
                JsonData levelHeaderData = jsonData["levelHeader"];
                levelHeader = new LevelHeader();
                levelHeader.Decode(levelHeaderData);
            }
            moduleIndex = ((IDictionary)jsonData).Contains("module_index")? (double)jsonData["module_index"] : default(double);             
            metaId = ((IDictionary)jsonData).Contains("meta_id")? (double)jsonData["meta_id"] : default(double);             
            unlockStars = ((IDictionary)jsonData).Contains("unlock_stars")? (double)jsonData["unlock_stars"] : default(double);             
            backgroundId = ((IDictionary)jsonData).Contains("background_id")? (double)jsonData["background_id"] : default(double);             
            levelDefinitionId = ((IDictionary)jsonData).Contains("levelDefinitionId")? (double)jsonData["levelDefinitionId"] : default(double);             
            localPositionX = ((IDictionary)jsonData).Contains("local_position_x")? (double)jsonData["local_position_x"] : default(double);             
            localPositionY = ((IDictionary)jsonData).Contains("local_position_y")? (double)jsonData["local_position_y"] : default(double);             
        }
    }

    public static Dictionary<double, LevelInfo> levelInfos;
    
    static LevelInfoMeta() {
        JsonData jsd = ConfigManager.GetConfig("LevelInfo");
        Decode(jsd);
    }
    /// <summary>
    /// Each dictionary is replaced before filling, so calling Decode again discards earlier data
    /// and a missing section leaves its dictionary empty. A repeated meta_id in either array makes
    /// Add throw, and two entries lacking meta_id collide at 0.
    /// </summary>
    public static void Decode(JsonData jsonData) {
        unuseLevelInfos = new Dictionary<double, UnuseLevelInfo>();
        if (((IDictionary)jsonData).Contains("unuse_levelInfos"))
        {
            JsonData unuseLevelInfoDatas = jsonData["unuse_levelInfos"];
            for (int i = 0; i < unuseLevelInfoDatas.Count; i++)
            {
                JsonData unuseLevelInfoData = unuseLevelInfoDatas[i];
                UnuseLevelInfo unuseLevelInfo = new UnuseLevelInfo();
                unuseLevelInfo.Decode(unuseLevelInfoData);
                unuseLevelInfos.Add(unuseLevelInfo.metaId, unuseLevelInfo);
            }
        }
        levelInfos = new Dictionary<double, LevelInfo>();
        if (((IDictionary)jsonData).Contains("level_infos"))
        {
            JsonData levelInfoDatas = jsonData["level_infos"];
            for (int i = 0; i < levelInfoDatas.Count; i++)
            {
                JsonData levelInfoData = levelInfoDatas[i];
                LevelInfo levelInfo = new LevelInfo();
                levelInfo.Decode(levelInfoData);
                levelInfos.Add(levelInfo.metaId, levelInfo);
            }
        }
    }
}
