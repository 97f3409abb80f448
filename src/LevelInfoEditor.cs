/*
 * Runs the level editor's settings panel. Loading reads a level's JSON into the LevelMeta held by
 * LevelEditor.Instance and copies its values into the UI fields. Play, save and commit first call
 * RefreshLevelMeta, which checks every field and writes the values back into that same meta,
 * together with the map editor's grids and boss tracks. Saving then calls EncodeLevelMeta, which
 * reopens the level's file, overwrites the keys it knows and writes the pretty-printed result to
 * the same path. Commit hands that file to SvnExecuter, and play spawns copies of the editor's
 * battle objects on the refreshed meta. In boss mode, rate rows are clones of a template cell:
 * loading rebuilds them, the add button appends one, and the refresh reads them back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.IO;

/// <summary>
/// Every handler works on LevelEditor.Instance.levelMeta, so a level has to be loaded through
/// OnGoButtonClicked before the other buttons can succeed. RefreshLevelMeta shows an alert and
/// stops when no level is loaded.
/// </summary>
public class LevelInfoEditor : MonoBehaviour
{
    public Text playButtonText;
    public InputField levelIdInputField;
    /// <summary>
    /// Its option index is cast straight to and from LevelMeta.LevelMode, so the options must be
    /// listed in the enum's order.
    /// </summary>
    public Dropdown levelTargetDropDown;
    public GameObject birdTargetInfoBarObj;
    public GameObject bossTargetInfoBarObj;
    public InputField birdDistributionRowInputField;
    public InputField birdDistributionCountInputField;
    public InputField birdCountInputField;
    public InputField bossLifeInputField;
    public InputField fairyMaxCountInputField;
    public InputField fairyMinCountInputField;
    public InputField minTrackLengthInputField;
    public InputField oneStarScoreInputField;
    public InputField twoStartScoreInputField;
    public InputField threeStartScoreInputField;
    /// <summary>
    /// Index 0 stands for two colors: loading writes colorCount - 2 and the refresh reads value +
    /// 2, so a level with 4 colors shows index 2.
    /// </summary>
    public Dropdown colorCountDropDown;
    public InputField opcInputField;
    public InputField gridLoopInputField;
    public InputField fairyDistributionRowInputField;
    public InputField fairyDistributionCountInputField;
    /// <summary>
    /// Holds the shot order as comma-separated BubbleColor numbers such as "0,3,5"; an empty field
    /// means an empty queue.
    /// </summary>
    public InputField popQueueInputField;
    public InputField roundsInputField;
    /// <summary>
    /// Template that stays a child of trackRateListContent; every loop over that list skips it, so
    /// only its clones count as rate rows.
    /// </summary>
    public BossTrackRateCell trackRateCellTemplate;
    public RectTransform trackRateListContent;
    /// <summary>
    /// The id and rate typed here, with the bubbles in trackRateBubbleView, make up the row that
    /// the add button appends.
    /// </summary>
    public InputField trackRateIdField;
    public InputField trackRateRandomRateField;
    public LevelEditorBubbleView trackRateBubbleView;

    public void OnGoButtonClicked()
    {
        System.GC.Collect();

        if (String.IsNullOrEmpty(levelIdInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("关卡ID不能为空");
            return;
        }

        // Empty text is caught first so it gets its own message; TryParse then rejects
        // non-numbers, and zero or negative ids are refused, so ids start at 1.
        int levelId = 0;
        if (!Int32.TryParse(levelIdInputField.text, out levelId) || levelId <= 0)
        {
            LevelEditor.Instance.ShowErrorAlert("关卡ID必须是大于0的数字");
            return;
        }

        // Valid ids run from 1 to the number of entries in LevelInfoMeta.levelInfos; with 50
        // entries, 51 is refused before any file is opened.
        if (levelId > LevelInfoMeta.levelInfos.Count)
        {
            LevelEditor.Instance.ShowErrorAlert("不存在此关卡");
            return;
        }

        // The path uses the parsed id, so input such as "007" loads "Level7", the file that a save
        // writes.
        LevelEditor.Instance.levelMeta = new LevelMeta(LevelEditor.Instance.levelConfigFilePath + "/Level" + levelId + ".json");
        LevelMeta meta = LevelEditor.Instance.levelMeta;
        levelTargetDropDown.value = (int)meta.levelMode;
        // Only the bar for the loaded mode is shown and filled; the fields of a hidden bar keep
        // whatever text they held from an earlier level.
        if (meta.levelMode == LevelMeta.LevelMode.SaveBird)
        {
            bossTargetInfoBarObj.SetActive(false);
            birdTargetInfoBarObj.SetActive(true);

            birdDistributionRowInputField.text = meta.levelModeProperty.birdDistribution.row + "";
            birdDistributionCountInputField.text = meta.levelModeProperty.birdDistribution.number + "";
            birdCountInputField.text = meta.levelModeProperty.countOfTarget + "";
        }
        else if (meta.levelMode == LevelMeta.LevelMode.Boss)
        {
            bossTargetInfoBarObj.SetActive(true);
            birdTargetInfoBarObj.SetActive(false);

            bossLifeInputField.text = meta.levelModeProperty.bossLife + "";
            fairyMinCountInputField.text = meta.levelModeProperty.minFairyCount + "";
            fairyMaxCountInputField.text = meta.levelModeProperty.maxFairyCount + "";
            minTrackLengthInputField.text = meta.levelModeProperty.minReliveBubblePosesLength + "";

            //添加轨道生成概率
            for (int i = 0; i < trackRateListContent.childCount; i++)
            {
                // Clears the rows of any earlier level. Unity defers Destroy to the end of the
                // frame, so childCount and the indices stay fixed while this loop runs, and the
                // template is skipped so it survives.
                Transform child = trackRateListContent.GetChild(i);
                if (child.gameObject == trackRateCellTemplate.gameObject) { continue; }
                Destroy(child.gameObject);
            }
            // Only the first arrangement is shown. The level must have at least one, and each
            // listed randomId must be a key in bossReliveBubbleRandomIdAndProperties, or these
            // lookups throw.
            var rateOfRandomIds = meta.levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleCreateArangements[0].rateOfRandomIds;
            foreach (var rateOfRandomId in rateOfRandomIds)
            {
                var randomIdAndProp = meta.levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleRandomIdAndProperties[rateOfRandomId.randomId];
                // Each clone is made from the template and switched on. It lands after the
                // template and after any rows still waiting for destruction.
                GameObject go = Instantiate(trackRateCellTemplate.gameObject, trackRateListContent);
                go.SetActive(true);
                BossTrackRateCell cell = go.GetComponent<BossTrackRateCell>();
                cell.idField.text = rateOfRandomId.randomId.ToString();
                cell.randomRateInputField.text = rateOfRandomId.randomPercentage.ToString();
                cell.bubbleView.SetBubbles(randomIdAndProp.bubbles);
            }
        }
        else
        {
            bossTargetInfoBarObj.SetActive(false);
            birdTargetInfoBarObj.SetActive(false);
        }
        // These shared fields are filled in every mode; starLimit needs at least three entries.
        roundsInputField.text = meta.queueCount + "";
        oneStarScoreInputField.text = meta.starLimit[0] + "";
        twoStartScoreInputField.text = meta.starLimit[1] + "";
        threeStartScoreInputField.text = meta.starLimit[2] + "";
        colorCountDropDown.value = meta.colorCount - 2;
        opcInputField.text = meta.opc + "";
        gridLoopInputField.text = meta.gridLoop + "";
        fairyDistributionRowInputField.text = meta.spriteDistribution.row + "";
        fairyDistributionCountInputField.text = meta.spriteDistribution.number + "";
        // Each color is written as its enum number and the numbers are joined with commas, so
        // colors 0, 3 and 5 show as "0,3,5", the form the refresh splits again.
        var popQueue = meta.queneColors.ConvertAll(input => ((int)input) + "");
        popQueueInputField.text = String.Join(",", popQueue.ToArray());

        // The map editor is told to load only after the new meta is in place on
        // LevelEditor.Instance.
        LevelEditor.Instance.mapEditor.LoadMap();
        LevelEditor.Instance.Output("已加载关卡" + levelId);
    }

    /// <summary>
    /// Returns the position of the option whose text starts with the given number before a
    /// full-width colon; for example, an option starting "3：" matches id 3. Each option it reaches
    /// must hold that colon with an integer before it, or Substring or Int32.Parse throws. Returns
    /// -1 when no option matches.
    /// </summary>
    static public int GetIndexFromDropDownById(int id, Dropdown dropDown)
    {
        int index = 0;
        foreach (var option in dropDown.options)
        {
            string text = option.text;
            var strId = text.Substring(0, text.IndexOf('：'));
            int tempId = Int32.Parse(strId);
            if (tempId == id)
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    /// <summary>
    /// Appends one color number to the end of the queue text: an empty field gives "2" for color 2,
    /// and "1,4" becomes "1,4,2". Nothing is checked here; RefreshLevelMeta validates the text
    /// later.
    /// </summary>
    public void OnPopQueueButtonsClicked(int color)
    {
        var colors = String.IsNullOrEmpty(popQueueInputField.text) ? new List<string>() : new List<string>(popQueueInputField.text.Split(','));
        colors.Add(color + "");
        popQueueInputField.text = String.Join(",", colors.ToArray());
    }

    /// <summary>
    /// Adds one boss rate row from the entry fields and leaves those fields filled. The id must be
    /// an integer and the rate a float no greater than 1. The new id is not compared with existing
    /// rows, so keeping ids unique across rows is up to the user.
    /// </summary>
    public void OnTrackRateListAddButtonClicked()
    {
        if (String.IsNullOrEmpty(trackRateIdField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("概率配置ID不能为空");
            return;
        }
        int id = 0;
        if (!Int32.TryParse(trackRateIdField.text, out id))
        {
            LevelEditor.Instance.ShowErrorAlert("概率配置ID必须是整数");
            return;
        }
        if (String.IsNullOrEmpty(trackRateRandomRateField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("概率不能为空");
            return;
        }
        float random = 0;
        if (!Single.TryParse(trackRateRandomRateField.text, out random) || random > 1)
        {
            LevelEditor.Instance.ShowErrorAlert("概率必须是小于等于1的浮点数");
            return;
        }

        GameObject go = Instantiate(trackRateCellTemplate.gameObject, trackRateListContent);
        go.SetActive(true);
        BossTrackRateCell cell = go.GetComponent<BossTrackRateCell>();
        cell.idField.text = trackRateIdField.text;
        cell.randomRateInputField.text = trackRateRandomRateField.text;
        // The row takes whatever bubbles trackRateBubbleView returns at the moment of the click.
        cell.bubbleView.SetBubbles(trackRateBubbleView.GetBubbles());
    }

    //根据界面的值刷新关卡配置
    private bool RefreshLevelMeta()
    {
        // Works in two passes: every field is checked first, and the meta is written only once all
        // checks pass, so a rejected field leaves the loaded meta as it was. Each failure shows an
        // alert and returns false, and the play, save and commit handlers stop on false.
        if (LevelEditor.Instance.levelMeta == null)
        {
            LevelEditor.Instance.ShowErrorAlert("未编辑任何关卡");
            return false;
        }

        //检查输入值
        int integetValue = 0;
        // integetValue holds the number parsed most recently, and lastIntegerValue copies it just
        // before the next parse so that fields with an order can be compared.
        int lastIntegerValue = 0;
        // The mode is read from the dropdown rather than the meta, so a mode switched in the UI is
        // checked and saved under its new rules.
        LevelMeta.LevelMode levelMode = (LevelMeta.LevelMode)levelTargetDropDown.value;
        if (levelMode == LevelMeta.LevelMode.SaveBird)
        {
            if (String.IsNullOrEmpty(birdDistributionRowInputField.text))
            {
                LevelEditor.Instance.ShowErrorAlert("猫头鹰分布每r行不能为空");
                return false;
            }
            if (!Int32.TryParse(birdDistributionRowInputField.text, out integetValue) || integetValue < 0)
            {
                LevelEditor.Instance.ShowErrorAlert("猫头鹰分布每r行必须是大于等于0的整数");
                return false;
            }
            if (String.IsNullOrEmpty(birdDistributionCountInputField.text))
            {
                LevelEditor.Instance.ShowErrorAlert("猫头鹰分布分布n个不能为空");
                return false;
            }
            if (!Int32.TryParse(birdDistributionCountInputField.text, out integetValue) || integetValue < 0)
            {
                LevelEditor.Instance.ShowErrorAlert("猫头鹰分布分布n个必须是大于等于0的整数");
                return false;
            }
            if (String.IsNullOrEmpty(birdCountInputField.text))
            {
                LevelEditor.Instance.ShowErrorAlert("猫头鹰数量不能为空");
                return false;
            }
            // The distribution values may be 0, but the bird count must be at least 1.
            if (!Int32.TryParse(birdCountInputField.text, out integetValue) || integetValue <= 0)
            {
                LevelEditor.Instance.ShowErrorAlert("猫头鹰数量必须是大于0的整数");
                return false;
            }
        }
        else if (levelMode == LevelMeta.LevelMode.Boss)
        {
            if (String.IsNullOrEmpty(bossLifeInputField.text))
            {
                LevelEditor.Instance.ShowErrorAlert("Boss生命不能为空");
                return false;
            }
            if (!Int32.TryParse(bossLifeInputField.text, out integetValue) || integetValue <= 0)
            {
                LevelEditor.Instance.ShowErrorAlert("Boss生命必须是大于0的整数");
                return false;
            }
            if (String.IsNullOrEmpty(fairyMinCountInputField.text))
            {
                LevelEditor.Instance.ShowErrorAlert("小精灵最小数量不能为空");
                return false;
            }
            if (!Int32.TryParse(fairyMinCountInputField.text, out integetValue) || integetValue < 0)
            {
                LevelEditor.Instance.ShowErrorAlert("小精灵最小数量必须是大于等于0的整数");
                return false;
            }
            if (String.IsNullOrEmpty(fairyMaxCountInputField.text))
            {
                LevelEditor.Instance.ShowErrorAlert("小精灵最大数量不能为空");
                return false;
            }
            // Captures the minimum parsed just above, and the maximum must be strictly larger: min
            // 2 with max 2 fails, while max 3 passes.
            lastIntegerValue = integetValue;
            if (!Int32.TryParse(fairyMaxCountInputField.text, out integetValue) || integetValue <= lastIntegerValue)
            {
                LevelEditor.Instance.ShowErrorAlert("小精灵最大数量必须是大于小精灵最小数量的整数");
                return false;
            }
            if (String.IsNullOrEmpty(minTrackLengthInputField.text))
            {
                LevelEditor.Instance.ShowErrorAlert("轨道最小长度不能为空");
                return false;
            }
            if (!Int32.TryParse(minTrackLengthInputField.text, out integetValue) || integetValue < 0)
            {
                LevelEditor.Instance.ShowErrorAlert("轨道最小长度必须是大于等于0的整数");
                return false;
            }

        }

        // The checks from here on apply in every mode, including modes that have no bar of their
        // own.
        if (String.IsNullOrEmpty(roundsInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("步数不能为空");
            return false;
        }
        if (!Int32.TryParse(roundsInputField.text, out integetValue) || integetValue <= 0)
        {
            LevelEditor.Instance.ShowErrorAlert("步数必须是大于0的整数");
            return false;
        }
        if (String.IsNullOrEmpty(oneStarScoreInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("一星得分不能为空");
            return false;
        }
        if (!Int32.TryParse(oneStarScoreInputField.text, out integetValue) || integetValue <= 0)
        {
            LevelEditor.Instance.ShowErrorAlert("一星得分必须是大于0的整数");
            return false;
        }
        if (String.IsNullOrEmpty(twoStartScoreInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("二星得分不能为空");
            return false;
        }
        // Star scores must rise strictly, and each step captures the value parsed just before it.
        // So 100, 200, 300 passes, while 100, 100, 300 fails at the two-star check. Putting
        // another parse between these lines would change what lastIntegerValue holds.
        lastIntegerValue = integetValue;
        if (!Int32.TryParse(twoStartScoreInputField.text, out integetValue) || integetValue <= lastIntegerValue)
        {
            LevelEditor.Instance.ShowErrorAlert("二星得分必须是大于一星得分整数");
            return false;
        }
        if (String.IsNullOrEmpty(threeStartScoreInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("三星得分不能为空");
            return false;
        }
        lastIntegerValue = integetValue;
        if (!Int32.TryParse(threeStartScoreInputField.text, out integetValue) || integetValue <= lastIntegerValue)
        {
            LevelEditor.Instance.ShowErrorAlert("三星得分必须是大于二星得分整数");
            return false;
        }
        if (String.IsNullOrEmpty(opcInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("水晶球点数不能为空");
            return false;
        }
        if (!Int32.TryParse(opcInputField.text, out integetValue) || integetValue <= 0)
        {
            LevelEditor.Instance.ShowErrorAlert("水晶球点数必须是大于0的整数");
            return false;
        }
        if (String.IsNullOrEmpty(gridLoopInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("循环行数不能为空");
            return false;
        }
        if (!Int32.TryParse(gridLoopInputField.text, out integetValue) || integetValue < 0)
        {
            LevelEditor.Instance.ShowErrorAlert("循环行数必须是大于等于0的整数");
            return false;
        }
        if (String.IsNullOrEmpty(fairyDistributionRowInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("小精灵分布每r行不能为空");
            return false;
        }
        if (!Int32.TryParse(fairyDistributionRowInputField.text, out integetValue) || integetValue < 0)
        {
            LevelEditor.Instance.ShowErrorAlert("小精灵分布每r行必须是大于等于0的整数");
            return false;
        }
        if (String.IsNullOrEmpty(fairyDistributionCountInputField.text))
        {
            LevelEditor.Instance.ShowErrorAlert("小精灵分布分布n个不能为空");
            return false;
        }
        if (!Int32.TryParse(fairyDistributionCountInputField.text, out integetValue) || integetValue < 0)
        {
            LevelEditor.Instance.ShowErrorAlert("小精灵分布分布n个必须是大于等于0的整数");
            return false;
        }
        // An empty queue is allowed. Each comma-separated piece must parse as an integer and be a
        // defined BubbleColor value. Int32.TryParse accepts spaces around a number, so "1, 2"
        // passes, while a trailing comma leaves an empty piece that fails.
        if (!String.IsNullOrEmpty(popQueueInputField.text))
        {
            string[] colors = popQueueInputField.text.Split(',');
            foreach (var strColor in colors)
            {
                if (!Int32.TryParse(strColor, out integetValue))
                {
                    LevelEditor.Instance.ShowErrorAlert("发射顺序必须是在0~5之间的数字，并用英文逗号隔开");
                    return false;
                }
                if (!Enum.IsDefined(typeof(LevelMeta.BubbleColor), integetValue))
                {
                    LevelEditor.Instance.ShowErrorAlert("发射顺序必须是在0~5之间的数字，并用英文逗号隔开");
                    return false;
                }
            }
        }

        //刷新LevelMeta
        var meta = LevelEditor.Instance.levelMeta;
        // From here on, fields are read with Int32.Parse, which relies on the checks above having
        // passed for the same text.
        meta.levelMode = levelMode;
        if (meta.levelMode == LevelMeta.LevelMode.SaveBird)
        {
            meta.levelModeProperty.birdDistribution.row = Int32.Parse(birdDistributionRowInputField.text);
            meta.levelModeProperty.birdDistribution.number = Int32.Parse(birdDistributionCountInputField.text);
            meta.levelModeProperty.countOfTarget = Int32.Parse(birdCountInputField.text);
        }
        else if (meta.levelMode == LevelMeta.LevelMode.Boss)
        {
            meta.levelModeProperty.bossLife = Int32.Parse(bossLifeInputField.text);
            meta.levelModeProperty.minFairyCount = Int32.Parse(fairyMinCountInputField.text);
            meta.levelModeProperty.maxFairyCount = Int32.Parse(fairyMaxCountInputField.text);
            meta.levelModeProperty.minReliveBubblePosesLength = Int32.Parse(minTrackLengthInputField.text);

            //更新boss轨道生成概率
            var bossReliveBubbleCreateToken = meta.levelModeProperty.bossReliveBubbleCreateToken;
            // Both collections are rebuilt from the rows alone. Only arrangement 0 is refilled,
            // and the dictionary is emptied so that the rows alone define the ids.
            bossReliveBubbleCreateToken.bossReliveBubbleCreateArangements[0].rateOfRandomIds.Clear();
            bossReliveBubbleCreateToken.bossReliveBubbleRandomIdAndProperties.Clear();
            for (int i = 0; i < trackRateListContent.childCount; i++)
            {
                Transform child = trackRateListContent.GetChild(i);
                if (child.gameObject == trackRateCellTemplate.gameObject) { continue; }
                BossTrackRateCell cell = child.GetComponent<BossTrackRateCell>();
                LevelMeta.BossReliveBubbleCreateToken.BossReliveBubbleCreateArangement.RateOfRandomId rateOfRandomId = new LevelMeta.BossReliveBubbleCreateToken.BossReliveBubbleCreateArangement.RateOfRandomId();
                // Cell texts are parsed here with no checks; rows made by the add button or by
                // loading hold an integer id and a float rate.
                rateOfRandomId.randomId = Int32.Parse(cell.idField.text);
                rateOfRandomId.randomPercentage = Single.Parse(cell.randomRateInputField.text);
                meta.levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleCreateArangements[0].rateOfRandomIds.Add(rateOfRandomId);

                LevelMeta.BossReliveBubbleCreateToken.BossReliveBubbleRandomIdAndProperty randomIdAndProperty = new LevelMeta.BossReliveBubbleCreateToken.BossReliveBubbleRandomIdAndProperty();
                randomIdAndProperty.randomId = Int32.Parse(cell.idField.text);
                randomIdAndProperty.bubbles = cell.bubbleView.GetBubbles();
                // An invalid stack (already reported) fails the refresh, so no rate is kept without
                // its bubbles.
                if (randomIdAndProperty.bubbles == null) { return false; }
                // The dictionary is keyed by the row's id, and Dictionary.Add throws when two rows
                // share an id.
                meta.levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleRandomIdAndProperties.Add(randomIdAndProperty.randomId, randomIdAndProperty);
            }
            // Boss tracks come from the map editor's current state, not from any field on this
            // panel.
            meta.levelModeProperty.bossReliveBubblePoses = LevelEditor.Instance.mapEditor.GetBossTrackPoses();
        }
        meta.queueCount = Int32.Parse(roundsInputField.text);
        meta.starLimit[0] = Int32.Parse(oneStarScoreInputField.text);
        meta.starLimit[1] = Int32.Parse(twoStartScoreInputField.text);
        meta.starLimit[2] = Int32.Parse(threeStartScoreInputField.text);
        // This is the reverse of the load: dropdown index 0 stores 2 colors.
        meta.colorCount = colorCountDropDown.value + 2;
        meta.opc = Int32.Parse(opcInputField.text);
        meta.gridLoop = Int32.Parse(gridLoopInputField.text);
        meta.spriteDistribution.row = Int32.Parse(fairyDistributionRowInputField.text);
        meta.spriteDistribution.number = Int32.Parse(fairyDistributionCountInputField.text);
        // An empty queue field clears the shot order.
        if (!String.IsNullOrEmpty(popQueueInputField.text))
        {
            var popQueue = new List<string>(popQueueInputField.text.Split(','));
            // Every piece was checked above to be a defined BubbleColor, so each cast gives a
            // valid color.
            meta.queneColors = popQueue.ConvertAll(input => (LevelMeta.BubbleColor)Int32.Parse(input));
        }
        else
        {
            meta.queneColors = new List<LevelMeta.BubbleColor>();
        }

        // In every mode, the grid list is replaced with the map editor's current grids.
        meta.grids = LevelEditor.Instance.mapEditor.GetGridMetas();
        return true;
    }

    public void OnPlayButtonClicked()
    {
        // Battle.Instance is null when no test play is running, so this one button both starts and
        // stops play.
        if (Battle.Instance == null)
        {
            // Play runs on the refreshed meta in memory; nothing is written to disk.
            if (!RefreshLevelMeta())
            {
                return;
            }

            playButtonText.text = "停止试玩";
            //进入试玩模式，加载战斗相关场景
            GameObject battleGo = GameObject.Instantiate(LevelEditor.Instance.battle.gameObject);
            battleGo.SetActive(true);
            Battle battle = battleGo.GetComponent<Battle>();
            // The battle receives the meta's id and the meta object itself.
            battle.levelId = LevelEditor.Instance.levelMeta.metaId;
            battle.levelMeta = LevelEditor.Instance.levelMeta;

            GameObject battleUiGo = GameObject.Instantiate(LevelEditor.Instance.battleUi.gameObject);
            battleUiGo.SetActive(true);
            ReplayManager.Instance.enabled = true;

            // The map editor is hidden while play runs and shown again when play stops.
            LevelEditor.Instance.mapEditor.gameObject.SetActive(false);
        }
        else
        {
            playButtonText.text = "开始试玩";
            //退出试玩
            GameObject.Destroy(Battle.Instance.gameObject);
            GameObject.Destroy(BattleUI.Instance.gameObject);
            LevelEditor.Instance.mapEditor.gameObject.SetActive(true);
        }
    }

    public void OnCommitButtonClicked()
    {
        // RefreshLevelMeta only updates the meta in memory and does not write the file, so the
        // commit sends the level file as it was last saved. To include the panel's edits, save
        // before committing.
        if (!RefreshLevelMeta())
        {
            return;
        }

        string levelFilePath = LevelEditor.Instance.levelConfigFilePath + "/Level" + LevelEditor.Instance.levelMeta.metaId + ".json";
        string output, error;
        // A non-empty error string counts as failure and is shown; otherwise the command's output
        // is shown with the success alert.
        SvnExecuter.Commit(levelFilePath, "Commit By LevelEditor", out output, out error);
        if (!String.IsNullOrEmpty(error))
        {
            LevelEditor.Instance.ShowErrorAlert(error);
        }
        else
        {
            LevelEditor.Instance.ShowAlert("提交成功！", output);
        }
    }

    public void OnSaveButtonClicked()
    {
        if (!RefreshLevelMeta())
        {
            return;
        }
        // EncodeLevelMeta reads the current file and patches it, so keys this editor does not
        // handle survive the save.
        JsonData levelMetaData = EncodeLevelMeta();
        var writer = new JsonWriter();
        writer.PrettyPrint = true;
        JsonMapper.ToJson(levelMetaData, writer);
        string output = writer.ToString();
        // The whole file at the level's path is replaced with the patched, indented tree.
        File.WriteAllText(LevelEditor.Instance.levelConfigFilePath + "/Level" + LevelEditor.Instance.levelMeta.metaId + ".json", output);
        LevelEditor.Instance.ShowAlert("保存成功!", null);
    }

    public JsonData EncodeLevelMeta()
    {
        // Starts from the JSON already on disk at the level's path, which must exist or
        // ReadAllText throws. Only the keys set below are overwritten; all other keys pass through
        // unchanged.
        LevelMeta meta = LevelEditor.Instance.levelMeta;

        string filePath = LevelEditor.Instance.levelConfigFilePath + "/Level" + LevelEditor.Instance.levelMeta.metaId + ".json";
        string content = File.ReadAllText(filePath);
        JsonData data = JsonMapper.ToObject(content);

        //基本参数
        data["lid"] = meta.metaId;
        data["q"] = meta.queueCount;//步数
        data["c"] = meta.colorCount;
        data["opc"] = meta.opc;
        // Array nodes are rebuilt from scratch on every save. SetJsonType marks each one as an
        // array even when nothing is added, such as an empty shot queue.
        data["pq"] = new JsonData();
        data["pq"].SetJsonType(JsonType.Array);
        foreach (var queneColor in meta.queneColors)
        {
            data["pq"].Add((int)queneColor);
        }
        data["sl"] = new JsonData();
        data["sl"].SetJsonType(JsonType.Array);
        foreach (var star in meta.starLimit)
        {
            data["sl"].Add(star);
        }
        data["gl"] = meta.gridLoop;

        // The fairy distribution object is created only when missing, so any other keys inside an
        // existing one are kept and only r and n are overwritten.
        if (!((IDictionary)data).Contains("fd"))
        {
            data["fd"] = new JsonData();
            data["fd"].SetJsonType(JsonType.Object);
        }
        data["fd"]["r"] = meta.spriteDistribution.row;//小精灵r
        data["fd"]["n"] = meta.spriteDistribution.number;//小精灵n

        //关卡玩法参数
        data["gm"] = (int)meta.levelMode;
        // Modes 0 and 1 keep none (an empty one reads back as a bird mode without its
        // distribution). Otherwise the object is created only when absent, so keys already stored
        // for the other mode stay in the file when the mode is switched.
        if (meta.levelMode < LevelMeta.LevelMode.SaveBird)
        {
            ((IDictionary)data).Remove("gmp");
        }
        else if (!((IDictionary)data).Contains("gmp"))
        {
            data["gmp"] = new JsonData();
            data["gmp"].SetJsonType(JsonType.Object);
        }
        // cd is reused the same way as fd, so only its r and n are overwritten.
        if (meta.levelMode == LevelMeta.LevelMode.SaveBird)
        {
            data["gmp"]["ct"] = meta.levelModeProperty.countOfTarget;//猫头鹰数目
            if (!((IDictionary)data["gmp"]).Contains("cd"))
            {
                data["gmp"]["cd"] = new JsonData();
                data["gmp"]["cd"].SetJsonType(JsonType.Object);
            }
            data["gmp"]["cd"]["r"] = meta.levelModeProperty.birdDistribution.row;//猫头鹰r
            data["gmp"]["cd"]["n"] = meta.levelModeProperty.birdDistribution.number;//猫头鹰n
        }
        else if (meta.levelMode == LevelMeta.LevelMode.Boss)
        {
            // Each track becomes an array of [x, y] pairs. The int cast drops any fraction, so a
            // coordinate of 3.9 is written as 3.
            data["gmp"]["rp"] = new JsonData();
            data["gmp"]["rp"].SetJsonType(JsonType.Array);
            foreach (var bossReliveBubblePos in meta.levelModeProperty.bossReliveBubblePoses)
            {
                JsonData track = new JsonData();
                track.SetJsonType(JsonType.Array);
                foreach (var pos in bossReliveBubblePos)
                {
                    JsonData poseJson = new JsonData();
                    poseJson.SetJsonType(JsonType.Array);
                    poseJson.Add((int)pos.x);
                    poseJson.Add((int)pos.y);
                    track.Add(poseJson);
                }
                data["gmp"]["rp"].Add(track);
            }
            data["gmp"]["mf"] = meta.levelModeProperty.maxFairyCount;
            data["gmp"]["ff"] = meta.levelModeProperty.minFairyCount;
            data["gmp"]["ml"] = meta.levelModeProperty.minReliveBubblePosesLength;
            data["gmp"]["bl"] = meta.levelModeProperty.bossLife;

            // rct and rca are reused when present, while ri inside each arrangement and the whole
            // rip list are rebuilt.
            if (!((IDictionary)data["gmp"]).Contains("rct"))
            {
                data["gmp"]["rct"] = new JsonData();
                data["gmp"]["rct"].SetJsonType(JsonType.Object);
            }
            if (!((IDictionary)data["gmp"]["rct"]).Contains("rca"))
            {
                data["gmp"]["rct"]["rca"] = new JsonData();
                data["gmp"]["rct"]["rca"].SetJsonType(JsonType.Array);
            }
            // Arrangement i patches the rca entry at index i, or appends a new object when the
            // file holds fewer. With 1 arrangement in memory and 2 stored, entry 0 is rewritten
            // and entry 1 stays as stored.
            for (int i = 0; i < meta.levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleCreateArangements.Count; i++)
            {
                var arangement = meta.levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleCreateArangements[i];
                JsonData arangementJson = null;
                if (i >= data["gmp"]["rct"]["rca"].Count)
                {
                    arangementJson = new JsonData();
                    arangementJson.SetJsonType(JsonType.Object);
                    data["gmp"]["rct"]["rca"].Add(arangementJson);
                }
                else
                {
                    arangementJson = data["gmp"]["rct"]["rca"][i];
                }
                arangementJson["ri"] = new JsonData();
                arangementJson["ri"].SetJsonType(JsonType.Array);
                foreach (var randomId in arangement.rateOfRandomIds)
                {
                    var rateOfRandomId = new JsonData();
                    rateOfRandomId.SetJsonType(JsonType.Object);
                    // Each rate is written as an object holding its percentage under p and its
                    // randomId under id.
                    rateOfRandomId["p"] = randomId.randomPercentage;
                    rateOfRandomId["id"] = randomId.randomId;
                    arangementJson["ri"].Add(rateOfRandomId);
                }
            }
            data["gmp"]["rct"]["rip"] = new JsonData();
            data["gmp"]["rct"]["rip"].SetJsonType(JsonType.Array);
            // rip is written from the dictionary's values, one object per id, each holding its
            // bubble list under b and its id under id.
            foreach (var randomIdAndProperty in meta.levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleRandomIdAndProperties.Values)
            {
                JsonData randomIdAndPropertyJson = new JsonData();
                randomIdAndPropertyJson.SetJsonType(JsonType.Object);
                randomIdAndPropertyJson["b"] = new JsonData();
                randomIdAndPropertyJson["b"].SetJsonType(JsonType.Array);
                foreach (var bubble in randomIdAndProperty.bubbles)
                {
                    var bubbleJson = new JsonData();
                    bubbleJson.SetJsonType(JsonType.Object);
                    // Bubble properties go under p: color number c for Normal, direction d for
                    // Rocket, and g set to 1 for Boss. Any other type gets only its type number
                    // under id.
                    if (bubble.type == LevelMeta.BubbleType.Normal)
                    {
                        bubbleJson["p"] = new JsonData();
                        bubbleJson["p"].SetJsonType(JsonType.Object);
                        bubbleJson["p"]["c"] = (int)bubble.color;
                    }
                    else if (bubble.type == LevelMeta.BubbleType.Rocket)
                    {
                        bubbleJson["p"] = new JsonData();
                        bubbleJson["p"].SetJsonType(JsonType.Object);
                        bubbleJson["p"]["d"] = bubble.rocketDirection;
                    }
                    else if (bubble.type == LevelMeta.BubbleType.Boss)
                    {
                        bubbleJson["p"] = new JsonData();
                        bubbleJson["p"].SetJsonType(JsonType.Object);
                        bubbleJson["p"]["g"] = 1;
                    }
                    bubbleJson["id"] = (int)bubble.type;
                    randomIdAndPropertyJson["b"].Add(bubbleJson);
                }
                randomIdAndPropertyJson["id"] = randomIdAndProperty.randomId;
                data["gmp"]["rct"]["rip"].Add(randomIdAndPropertyJson);
            }
        }

        //地图参数
        data["g"] = new JsonData();
        // The grid list is replaced whole. Each grid is written as its position, cast to int,
        // under p and its bubbles under b.
        data["g"].SetJsonType(JsonType.Array);
        foreach (var grid in meta.grids)
        {
            JsonData gridData = new JsonData();
            gridData.SetJsonType(JsonType.Object);
            gridData["p"] = new JsonData();
            gridData["p"].SetJsonType(JsonType.Array);
            gridData["p"].Add((int)grid.position.x);
            gridData["p"].Add((int)grid.position.y);
            gridData["b"] = new JsonData();
            gridData["b"].SetJsonType(JsonType.Array);
            foreach (var bubble in grid.bubbles)
            {
                JsonData bubbleData = new JsonData();
                bubbleData.SetJsonType(JsonType.Object);
                bubbleData["id"] = (int)bubble.type;
                // Uses the same property mapping as the rip bubbles above, with the type number
                // written before the properties.
                if (bubble.type == LevelMeta.BubbleType.Normal)
                {
                    bubbleData["p"] = new JsonData();
                    bubbleData["p"].SetJsonType(JsonType.Object);
                    bubbleData["p"]["c"] = (int)bubble.color;
                }
                else if (bubble.type == LevelMeta.BubbleType.Rocket)
                {
                    bubbleData["p"] = new JsonData();
                    bubbleData["p"].SetJsonType(JsonType.Object);
                    bubbleData["p"]["d"] = bubble.rocketDirection;
                }
                else if (bubble.type == LevelMeta.BubbleType.Boss)
                {
                    bubbleData["p"] = new JsonData();
                    bubbleData["p"].SetJsonType(JsonType.Object);
                    bubbleData["p"]["g"] = 1;
                }

                gridData["b"].Add(bubbleData);
            }
            data["g"].Add(gridData);
        }

        // Returns the patched tree without writing it; OnSaveButtonClicked serializes it and
        // writes the file.
        return data;
    }
}
