/*
 * Runs the level editor's hex map: one LevelMapGridSlot per cell is kept in a dictionary keyed by
 * logical (x, y) position, and a set holds the slots the user has selected. LoadMap rebuilds all
 * slots from the LevelEditor singleton's levelMeta, including boss relive tracks. Each head and
 * node position of a track gets a slot, and each track gets a cell in the boss-track panel. Button
 * handlers add or remove bubbles, boss bubbles, track heads and track nodes on the selection, and
 * most edits end in RefreshEmptySlots, which grows empty neighbor slots and resizes the scroll
 * content. GetGridMetas and GetBossTrackPoses read the edited map back out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelMapEditor: MonoBehaviour {
    /// <summary>
    /// Slots currently highlighted; CleanSelections and OnSlotSelected keep this set in step with
    /// each slot's Select and Deselect state.
    /// </summary>
    private HashSet<LevelMapGridSlot> _selectedSlots = new HashSet<LevelMapGridSlot>();
    /// <summary>
    /// Every slot on the map, keyed by its logical position; each key holds one slot, and Add
    /// throws if a slot is created twice at the same key.
    /// </summary>
    private Dictionary<Vector2, LevelMapGridSlot> _gridSlots = new Dictionary<Vector2, LevelMapGridSlot>();

    public RectTransform gridsContainer;
    public LevelMapGridSlot gridSlotTemplate;
    public LevelEditorBubbleView configBubbleView;
    public RectTransform mapViewContent;

    // add empty grid
    public InputField newEmptyGridXInputField;
    public InputField newEmptyGridYInputField; 

    public GameObject normalLevelBubbleConfigPanel;

    // boss level
    public GameObject bossLevelBubbleConfigPanel;
    public LevelEditorBossTrackCell bossTrackCellTemplate;
    public RectTransform bossTrackViewContent;
    public Toggle bossBubbleToggle;
    public Toggle bossTrackHeadToggle;
    public Toggle bossTrackNodeToggle;

    /// <summary>
    /// Validates the typed coordinates and creates one empty slot there; each failed check shows an
    /// alert and returns without changing the map.
    /// </summary>
    public void OnNewEmptyGridButtonClicked() {
        int x = 0, y = 0;
        if (String.IsNullOrEmpty(newEmptyGridXInputField.text)) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("空白格X坐标不能为空");
            return;
        }
        if (!int.TryParse(newEmptyGridXInputField.text, out x) || x < 0) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("空白格X坐标必须是大于等于0的整数");
            return;
        }
        if (String.IsNullOrEmpty(newEmptyGridYInputField.text)) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("空白格Y坐标不能为空");
            return;
        }
        if (!int.TryParse(newEmptyGridYInputField.text, out y) || y < 0) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("空白格Y坐标必须是大于等于0的整数");
            return;
        }

        // Rows alternate in width: even rows take bubblePerRow cells and odd rows one fewer, so
        // with 11 per row, even rows accept x from 0 to 10 and odd rows x from 0 to 9.
        int bubblePerRow = (int)BattleMeta.bubblesCountPerRow;
        if (y % 2 == 0 && x >= bubblePerRow) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("第" + y + "行的x坐标必须是小于" + bubblePerRow);
            return;
        }
        if (y % 2 == 1 && x >= bubblePerRow - 1) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("第" + y + "行的x坐标必须是小于" + (bubblePerRow - 1));
            return;
        }
        Vector2 logicPos = new Vector2(x, y);
        // Any existing slot at the position, empty or not, blocks creation, which keeps the
        // dictionary key unique.
        if (_gridSlots.ContainsKey(logicPos)) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("格位" + logicPos + "已存在");
            return;
        }

        LevelMeta.Grid newGridMeta = new LevelMeta.Grid();
        newGridMeta.position = logicPos;
        GameObject obj = GameObject.Instantiate(gridSlotTemplate.gameObject, gridsContainer);
        obj.SetActive(true);
        LevelMapGridSlot newGridView = obj.GetComponent<LevelMapGridSlot>();
        newGridView.SetMeta(newGridMeta);
        _gridSlots.Add(newGridMeta.position, newGridView);
        // The new slot has no bubble, so here RefreshEmptySlots adds no neighbors around it; it
        // only fills row 0 and resizes the view.
        RefreshEmptySlots();
    }

    /// <summary>
    /// Returns null instead of throwing for positions with no slot; GetAroundGrid and the
    /// spider-net helpers use this to skip missing neighbors.
    /// </summary>
    public LevelMapGridSlot GetGridSlot(Vector2 pos) {
        if (!_gridSlots.ContainsKey(pos)) {
            return null;
        }
        return _gridSlots[pos];
    }

    /// <summary>
    /// Discards every slot, selection and boss-track cell, then rebuilds the map from the current
    /// levelMeta: boss tracks first, then the ordinary cells in meta.grids, then the empty
    /// neighbors.
    /// </summary>
    public void LoadMap() {
        foreach (var gridSlot in _gridSlots.Values) {
            // Unity defers Destroy to the end of the frame, so clearing the dictionary right after
            // leaves no entries pointing at dying slots.
            GameObject.Destroy(gridSlot.gameObject);
        }
        _gridSlots.Clear();
        CleanSelections();
        CleanBossBubblePanel();

        LevelMeta meta = Singleton<LevelEditor>.Instance.levelMeta;
        // Boss levels show the boss panel and hide the normal bubble panel, and normal levels do
        // the reverse.
        if (meta.levelMode == LevelMeta.LevelMode.Boss) {
            bossLevelBubbleConfigPanel.SetActive(true);
            normalLevelBubbleConfigPanel.SetActive(false);
            
            // Each entry is one track: element 0 is the head position and the rest are node
            // positions in order; a head shared by several tracks reuses the slot made for the
            // first one.
            foreach (var trackPoses in meta.levelModeProperty.bossReliveBubblePoses) {
                LevelMapGridSlot gridSlot = null;
                if (_gridSlots.ContainsKey(trackPoses[0])) {
                    gridSlot = _gridSlots[trackPoses[0]]; 
                }
                else {
                    GameObject obj = GameObject.Instantiate(gridSlotTemplate.gameObject, gridsContainer);
                    obj.SetActive(true);
                    gridSlot = obj.GetComponent<LevelMapGridSlot>();
                    LevelMeta.Grid newGridMeta = new LevelMeta.Grid();
                    newGridMeta.position = trackPoses[0];
                    gridSlot.SetMeta(newGridMeta);
                    _gridSlots.Add(gridSlot.logicPos, gridSlot);
                }

                // The track is parented to the head slot and stored in its bossTracks, which is
                // where GetBossTrackPoses, RefreshEmptySlots and the add checks look for it.
                var track = BossReliveTrack.Create(gridSlot.transform);
                track.InitForLevelEditor(trackPoses[0]);
                gridSlot.bossTracks.Add(track);

                int counter = 0;
                foreach(var trackPos in trackPoses) {
                    if (counter == 0) {
                        counter++;
                        continue;
                    } // skip head element
                    track.AddPos(trackPos);
                    // Each node position gets a new slot with a LevelEditorBossTrackNode marker
                    // centered on it, and the position is appended to the track.
                    GameObject nodeSlotObj = GameObject.Instantiate(gridSlotTemplate.gameObject, gridsContainer);
                    nodeSlotObj.SetActive(true);
                    LevelMapGridSlot nodeSlot = nodeSlotObj.GetComponent<LevelMapGridSlot>();
                    LevelMeta.Grid newGridMeta = new LevelMeta.Grid();
                    newGridMeta.position = trackPos;
                    nodeSlot.SetMeta(newGridMeta);

                    GameObject trackNodeObj = GameObject.Instantiate(DynamicResourceManager.GetPrefab("LevelEditorBossTrackNode"), nodeSlot.transform);
                    trackNodeObj.transform.localPosition = Vector3.zero;
                    nodeSlot.bossTrackNode = trackNodeObj;

                    _gridSlots.Add(newGridMeta.position, nodeSlot);
                    counter++;
                }

                // One panel cell per track, cloned from the template, lets the user select or
                // remove that track later.
                GameObject trackCellObj = GameObject.Instantiate(bossTrackCellTemplate.gameObject, bossTrackViewContent);
                trackCellObj.SetActive(true);
                LevelEditorBossTrackCell bossTrackCell = trackCellObj.GetComponent<LevelEditorBossTrackCell>();
                bossTrackCell.track = track;
            }
        }
        else {
            bossLevelBubbleConfigPanel.SetActive(false);
            normalLevelBubbleConfigPanel.SetActive(true);
        }

        
        foreach (var gridMeta in meta.grids) {
            GameObject obj = GameObject.Instantiate(gridSlotTemplate.gameObject, gridsContainer);
            obj.SetActive(true);
            LevelMapGridSlot newGridView = obj.GetComponent<LevelMapGridSlot>();
            newGridView.SetMeta(gridMeta);
            _gridSlots.Add(gridMeta.position, newGridView);
        }

        RefreshEmptySlots();
    }

    /// <summary>
    /// Removes every track cell except the template, which lives in the same container; because
    /// Destroy is deferred, childCount does not shrink during the loop.
    /// </summary>
    private void CleanBossBubblePanel() {
        for (int i = 0; i < bossTrackViewContent.childCount; i++) {
            var child = bossTrackViewContent.GetChild(i).gameObject;
            if (child != bossTrackCellTemplate.gameObject) {
                GameObject.Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Deselects each slot before emptying the set, so no highlight is left on a slot the set no
    /// longer tracks.
    /// </summary>
    private void CleanSelections() {
        foreach(var selectedSlot in _selectedSlots) {
            selectedSlot.Deselect();
        }
        _selectedSlots.Clear();
    }

    /// <summary>
    /// Toggles the slot: an unselected slot joins the selection, replacing it unless Left Shift is
    /// held, and a selected slot leaves it. Because OnEnter also calls this while the mouse is
    /// held, dragging over a selected slot deselects it.
    /// </summary>
    public void OnSlotSelected(LevelMapGridSlot slot) {
        if (!slot.isSelected()) {
            if (!Input.GetKey(KeyCode.LeftShift)) {
                CleanSelections(); // clean other selected slot if left shift key is not pressed
            }
            _selectedSlots.Add(slot);
            slot.Select();
        }
        else {
            _selectedSlots.Remove(slot);
            slot.Deselect();
        }
        // Only a non-empty selection is written to the editor output, as a comma-joined list of
        // positions.
        if (_selectedSlots.Count > 0) {
            List<LevelMapGridSlot> list = new List<LevelMapGridSlot>(_selectedSlots);
            List<string> collect = list.ConvertAll<string>((LevelMapGridSlot input) => {
                return input.logicPos.ToString();
            });
            string all = String.Join(", ", collect.ToArray());
            Singleton<LevelEditor>.Instance.Output("选择格位" + all);
        }
    }

    public void OnAnyWhereClicked() {
        CleanSelections();
    }

    /// <summary>
    /// Updates every spider net among the six neighbors: for neighbor index i, the net is given
    /// index (i + 3) % 6, so i = 1 passes 4 and i = 4 passes 1, which is the index counted three
    /// steps on.
    /// </summary>
    private void AddAroundSpiderNet(Grid grid) {
        for (int i = 0; i < 6; i++) {
            Vector2 aroundGridLogicPos = grid.aroundGridLogicPoses[i];
            // Invalid positions, missing slots, slots without a bubble and slots without a spider
            // net are all skipped.
            if (aroundGridLogicPos == Grid.kUnvalidGridLogicPos) {
                continue;
            }
            LevelMapGridSlot aroundSlot = GetGridSlot(aroundGridLogicPos);
            if (aroundSlot == null) {
                continue;
            }
            if (aroundSlot.bubble == null) {
                continue;
            }
            var checkStuff = aroundSlot.GetExtraStuffByType(LevelMeta.BubbleType.SpiderNet);
            ExtraStuffSpiderNet spiderNet = checkStuff as ExtraStuffSpiderNet;
            if (spiderNet == null) {
                continue;
            }
            spiderNet.AddAroundNet((i+3)%6);
        }
    }

    /// <summary>
    /// Counterpart of AddAroundSpiderNet with the same skips and index rule; it runs after a grid's
    /// bubbles are cleared.
    /// </summary>
    private void RemoveAroundSpiderNet(Grid grid) {
        for (int i = 0; i < 6; i++) {
            Vector2 aroundGridLogicPos = grid.aroundGridLogicPoses[i];
            if (aroundGridLogicPos == Grid.kUnvalidGridLogicPos) {
                continue;
            }
            LevelMapGridSlot aroundSlot = GetGridSlot(aroundGridLogicPos);
            if (aroundSlot == null) {
                continue;
            }
            if (aroundSlot.bubble == null) {
                continue;
            }
            var checkStuff = aroundSlot.GetExtraStuffByType(LevelMeta.BubbleType.SpiderNet);
            ExtraStuffSpiderNet spiderNet = checkStuff as ExtraStuffSpiderNet;
            if (spiderNet == null) {
                continue;
            }
            spiderNet.RemoveAroundNet((i+3)%6);
        }
    }

    /// <summary>
    /// Returns the first selected track cell in panel order, skipping the template, or null when
    /// none is selected.
    /// </summary>
    public LevelEditorBossTrackCell GetSelectedBossTrackCell() {
        for (int i = 0; i < bossTrackViewContent.childCount; i++) {
            var child = bossTrackViewContent.GetChild(i).gameObject;
            if (child == bossTrackCellTemplate.gameObject) {
                continue;
            }
            var cell = child.GetComponent<LevelEditorBossTrackCell>();
            if (cell.IsSelected()) {
                return cell;
            }
        }
        return null;
    }

    /// <summary>
    /// Selects every position on the track, head included, in place of the current selection; the
    /// indexer throws if any position has no slot.
    /// </summary>
    public void OnBossTrackSelected(BossReliveTrack track) {
        CleanSelections();
        foreach(var pos in track.trackPoses) {
            _gridSlots[pos].Select();
            _selectedSlots.Add(_gridSlots[pos]);
        }
    }

    /// <summary>
    /// Destroys the node markers on the non-head positions, then detaches the track from its head
    /// slot and destroys it; the slots themselves stay on the map.
    /// </summary>
    public void OnBossTrackRemoved(BossReliveTrack track) {
        foreach (var pos in track.trackPoses) {
            if (pos == track.headPos) {
                continue;
            }
            GameObject.Destroy(_gridSlots[pos].bossTrackNode);
            _gridSlots[pos].bossTrackNode = null;
        }
        _gridSlots[track.headPos].bossTracks.Remove(track);
        GameObject.Destroy(track.gameObject);
    }

    /// <summary>
    /// Applies the chosen content to every selected slot. In boss levels the toggles are checked in
    /// order (boss bubble, track head, track node), and the first one that is on picks the action;
    /// normal levels copy the bubbles from the config view.
    /// </summary>
    public void OnAddBubbleButtonClicked() {
        if (_selectedSlots.Count == 0) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("未选择任何格位");
            return;
        }

        if (Singleton<LevelEditor>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.Boss) {
            if (bossBubbleToggle.isOn) {
                // Slots that already hold content are dropped from the selection, and if any were
                // dropped the whole action is refused, so a mixed selection changes nothing.
                int removedCount = _selectedSlots.RemoveWhere((LevelMapGridSlot obj) => { 
                    var ret = obj.bubble != null || obj.bossTrackNode != null || obj.bossTracks.Count != 0;
                    if (ret) {
                        obj.Deselect();
                    }
                    return ret;
                }); // remove all old slots
                if (removedCount != 0) {
                    Singleton<LevelEditor>.Instance.ShowErrorAlert("只能在空白格位添加Boss球");
                    CleanSelections();
                    return;
                }
                foreach (var gridView in _selectedSlots) {
                    List<LevelMeta.Grid.Bubble> bubbles = new List<LevelMeta.Grid.Bubble>();
                    LevelMeta.Grid.Bubble bossBubble = new LevelMeta.Grid.Bubble();
                    bossBubble.type = LevelMeta.BubbleType.Boss;
                    bubbles.Add(bossBubble);
                    gridView.meta.bubbles = bubbles;
                    gridView.SetMeta(gridView.meta);
                    AddAroundSpiderNet(gridView);
                }
            }
            else if (bossTrackHeadToggle.isOn) {
                int removedCount = _selectedSlots.RemoveWhere((LevelMapGridSlot obj) => { 
                    // Unlike boss bubbles and nodes, a track head may go on a slot that already
                    // heads other tracks, so only bubbles and node markers block it.
                    var ret = obj.bubble != null || obj.bossTrackNode != null;
                    if (ret) {
                        obj.Deselect();
                    }
                    return ret;
                }); // remove all old slots
                if (removedCount != 0) {
                    Singleton<LevelEditor>.Instance.ShowErrorAlert("只能在空白格位添加Boss轨道起点");
                    CleanSelections();
                    return;
                }
                foreach (var gridView in _selectedSlots) {
                    // Each selected slot becomes the head of its own new track, with a matching
                    // panel cell.
                    BossReliveTrack newTrack = BossReliveTrack.Create(gridView.transform);
                    newTrack.InitForLevelEditor(gridView.logicPos);
                    gridView.bossTracks.Add(newTrack);

                    GameObject obj = GameObject.Instantiate(bossTrackCellTemplate.gameObject, bossTrackViewContent);
                    obj.SetActive(true);
                    LevelEditorBossTrackCell bossTrackCell = obj.GetComponent<LevelEditorBossTrackCell>();
                    bossTrackCell.track = newTrack;
                }
            }
            else if (bossTrackNodeToggle.isOn) {
                int removedCount = _selectedSlots.RemoveWhere((LevelMapGridSlot obj) => { 
                    var ret = obj.bubble != null || obj.bossTrackNode != null || obj.bossTracks.Count != 0;
                    if (ret) {
                        obj.Deselect();
                    }
                    return ret;
                }); // remove all old slots
                if (removedCount != 0) {
                    Singleton<LevelEditor>.Instance.ShowErrorAlert("只能在空白格位添加Boss轨道节点");
                    CleanSelections();
                    return;
                }
                // Nodes go onto the track selected in the panel; with no track selected, nothing
                // is added and the selection is kept.
                var selectedBossTrackCell = GetSelectedBossTrackCell(); 
                if (selectedBossTrackCell == null) {
                    Singleton<LevelEditor>.Instance.ShowErrorAlert("未选择任何Boss轨道");
                    return;
                }

                foreach (var gridView in _selectedSlots) {
                    GameObject trackNodeObj = GameObject.Instantiate(DynamicResourceManager.GetPrefab("LevelEditorBossTrackNode"), gridView.transform);
                    trackNodeObj.transform.localPosition = Vector3.zero;
                    gridView.bossTrackNode = trackNodeObj;
                    // Each node is appended after the track's existing positions in the set's
                    // iteration order, and the cell is refreshed after each one.
                    selectedBossTrackCell.track.AddPos(gridView.logicPos);
                    selectedBossTrackCell.Refresh();
                }
            }
            else {
                Singleton<LevelEditor>.Instance.ShowErrorAlert("未选择任何Boss球选项");
                return;
            }
        }
        else {
            foreach (var gridView in _selectedSlots) {
                // GetBubbles is called for each slot; a null result skips that slot, but the loop
                // goes on.
                var bubbles = configBubbleView.GetBubbles();
                if (bubbles == null) {
                    continue;
                }
                gridView.meta.bubbles = bubbles;
                gridView.SetMeta(gridView.meta);
                AddAroundSpiderNet(gridView);
            }
        }
        RefreshEmptySlots();
    }

    /// <summary>
    /// Clears content from each selected slot: bubbles are removed, and a node is taken out of
    /// every panel track that contains it. A track head stops the pass with an alert, which leaves
    /// later slots untouched and skips the refresh.
    /// </summary>
    public void OnRemoveBubbleButtonClicked() {
        if (_selectedSlots.Count == 0) {
            Singleton<LevelEditor>.Instance.ShowErrorAlert("未选择任何格位");
            return;
        }

        foreach (var gridView in _selectedSlots) {
            if (gridView.bubble != null) {
                gridView.meta.bubbles = null;
                gridView.SetMeta(gridView.meta);
                RemoveAroundSpiderNet(gridView);
            }
            else if (gridView.bossTrackNode != null) {
                // Scans every panel cell except the template, and each track that contains this
                // position loses it.
                for (int i = 0; i < bossTrackViewContent.childCount; i++) {
                    var child = bossTrackViewContent.GetChild(i).gameObject;
                    if (child == bossTrackCellTemplate.gameObject) {
                        continue;
                    }
                    var cell = child.GetComponent<LevelEditorBossTrackCell>();
                    if (!cell.track.trackPoses.Contains(gridView.logicPos)) {
                        continue; // can't remove boss from other track boss
                    }
                    cell.track.trackPoses.Remove(gridView.logicPos);
                    GameObject.Destroy(gridView.bossTrackNode);
                    gridView.bossTrackNode = null;
                    cell.Refresh();
                }
            }
            else if (gridView.bossTracks.Count > 0) {
                Singleton<LevelEditor>.Instance.ShowErrorAlert("删除轨道必须在左侧Boss轨道面板进行");
                return;
            }
        }
        RefreshEmptySlots();
    }

    /// <summary>
    /// Grows the editable area: each slot holding a bubble, a track or a node marker gets empty
    /// slots on all its valid neighbor positions. Row 0 is filled across bubblesCountPerRow cells,
    /// and the scroll content height follows the deepest row seen. The loop runs over a copy taken
    /// at the start, so new empty slots do not spawn further neighbors.
    /// </summary>
    private void RefreshEmptySlots() {
        int bottomRowIndex = 1;
        List<LevelMapGridSlot> slots = new List<LevelMapGridSlot>(_gridSlots.Values);
        slots.AddRange(_gridSlots.Values);
        foreach (var gridView in slots) {
            // bottomRowIndex is a row count, one past the largest y, and starts at 1 for an empty
            // map.
            bottomRowIndex = Mathf.Max(bottomRowIndex, (int)gridView.logicPos.y + 1);
            if (gridView.bubble == null && gridView.bossTracks.Count == 0 && gridView.bossTrackNode == null) {
                continue; // if current view doesn't have a bubble, skip it
            }
            foreach (var aroundLogicPos in gridView.aroundGridLogicPoses) {
                if (aroundLogicPos == Grid.kUnvalidGridLogicPos) {
                    continue;
                }
                if (_gridSlots.ContainsKey(aroundLogicPos)) {
                    continue; // if already has slot
                }
                LevelMeta.Grid newGridMeta = new LevelMeta.Grid();
                newGridMeta.position = aroundLogicPos;
                GameObject obj = GameObject.Instantiate(gridSlotTemplate.gameObject, gridsContainer);
                obj.SetActive(true);
                LevelMapGridSlot newGridView = obj.GetComponent<LevelMapGridSlot>();
                newGridView.SetMeta(newGridMeta);

                _gridSlots.Add(newGridMeta.position, newGridView);
                bottomRowIndex = Mathf.Max(bottomRowIndex, (int)newGridView.logicPos.y + 1);
            }
        }
        for (int i = 0; i < BattleMeta.bubblesCountPerRow; ++i) {
            Vector2 pos = new Vector2(i, 0);
            if (_gridSlots.ContainsKey(pos)) {
                continue;
            }
            LevelMeta.Grid newGridMeta = new LevelMeta.Grid();
            newGridMeta.position = pos;
            GameObject obj = GameObject.Instantiate(gridSlotTemplate.gameObject, gridsContainer);
            obj.SetActive(true);
            LevelMapGridSlot newGridView = obj.GetComponent<LevelMapGridSlot>();
            newGridView.SetMeta(newGridMeta);
            _gridSlots.Add(newGridMeta.position, newGridView);
            bottomRowIndex = Mathf.Max(bottomRowIndex, (int)newGridView.logicPos.y + 1);
        }

        // The height is linear in the row count; for example, a deepest y of 9 gives 10 rows and
        // 10 * 38.1 + 52.7 = 433.7.
        mapViewContent.sizeDelta = new Vector2 (mapViewContent.sizeDelta.x, bottomRowIndex * 38.1f + 52.7f);
    }

    /// <summary>
    /// Only slots showing a bubble are exported, so empty and track-only slots drop out, and the
    /// returned metas are the slots' own objects.
    /// </summary>
    public List<LevelMeta.Grid> GetGridMetas() {
        List<LevelMapGridSlot> list = new List<LevelMapGridSlot>(_gridSlots.Values);
        list.RemoveAll((LevelMapGridSlot obj) => obj.bubble == null);
        List<LevelMeta.Grid> gridMetas = list.ConvertAll<LevelMeta.Grid>((LevelMapGridSlot input) => {
            return input.meta;
        });
        return gridMetas;
    }

    /// <summary>
    /// Each track's positions are copied into a new list, so callers can change the result without
    /// touching the live tracks.
    /// </summary>
    public List<List<Vector2>> GetBossTrackPoses() {
        List<List<Vector2>> ret = new List<List<Vector2>>();
        foreach (var slot in _gridSlots.Values) {
            foreach (var track in slot.bossTracks) {
                List<Vector2> trackPosesClone = new List<Vector2>(track.trackPoses);
                ret.Add(trackPosesClone);
            }
        }
        return ret;
    }
}
