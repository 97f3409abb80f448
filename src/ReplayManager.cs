/*
 * Records a player's battle actions and every random number drawn through it, so a session can be
 * played back identically later. In Record mode each shot, exchange and send-to-assistant action
 * is queued with its round and the timer value, and each random result is queued under a string
 * key. On disable, all of it is written as JSON under the persistent data path. In Replay mode the
 * JSON in replayAsset is loaded on enable. ScheduledUpdate then fires queued actions once their
 * round is current and their delay has passed, while the random methods return the recorded values
 * in order instead of drawing new ones.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.IO;
using System.Collections.Generic;
using System;

public class ReplayManager : Singleton<ReplayManager>, IUpdateSchedulable
{
    #region ReplayControl
    /// <summary>
    /// One recorded player action; Encode and Decode use the same five keys (type, shoot_poses,
    /// delay, round, target_grid), so a saved file reads back into an equal object.
    /// </summary>
    private class ReplayControl
    {
        public ReplayControl() { }
        /// <summary>
        /// Saved as the enum's integer value, so reordering the members of Type changes the meaning
        /// of existing replay files.
        /// </summary>
        public ReplayManager.ReplayControl.Type type;
        public enum Type
        {
            Shoot,
            Exchange,
            SendToAssistant
        }
        /// <summary>
        /// Filled only for Shoot actions; only x and y survive a save, and Decode sets z to 0.
        /// </summary>
        public Vector3[] shootPoses;
        /// <summary>
        /// The value of _elapsedTime when the action was recorded, in seconds since the last timer
        /// reset.
        /// </summary>
        public float delay;
        public int round;
        public Vector2 targetGrid;
        /// <summary>
        /// Numbers are read as double and then narrowed to float, matching Encode, which writes
        /// positions as double.
        /// </summary>
        public void Decode(JsonData data)
        {
            this.type = (ReplayManager.ReplayControl.Type)(int)data["type"];
            JsonData poses = data["shoot_poses"];
            this.shootPoses = new Vector3[poses.Count];
            int poseIndex = 0;
            foreach (JsonData pos in poses)
            {
                shootPoses[poseIndex] = new Vector3((float)(double)pos[0], (float)(double)pos[1], 0f);
                ++poseIndex;
            }
            this.delay = (float)(double)data["delay"];
            this.round = (int)data["round"];
            JsonData targetGrid = data["target_grid"];
            this.targetGrid = new Vector2((float)(double)targetGrid[0], (float)(double)targetGrid[1]);
        }
        /// <summary>
        /// A null shootPoses, as on Exchange and SendToAssistant actions, is written as an empty
        /// array, so Decode later builds a zero-length array rather than null.
        /// </summary>
        public void Encode(JsonData data)
        {
            data["type"] = (int)this.type;
            JsonData poses = new JsonData();
            poses.SetJsonType(JsonType.Array);
            if (this.shootPoses != null)
            {
                foreach (Vector3 pos in this.shootPoses)
                {
                    JsonData jPos = new JsonData();
                    jPos.SetJsonType(JsonType.Array);
                    jPos.Add((double)pos.x);
                    jPos.Add((double)pos.y);
                    poses.Add(jPos);
                }
            }
            data["shoot_poses"] = poses;
            data["delay"] = this.delay;
            data["round"] = this.round;
            JsonData targetGrid = new JsonData();
            targetGrid.SetJsonType(JsonType.Array);
            targetGrid.Add((double)this.targetGrid.x);
            targetGrid.Add((double)this.targetGrid.y);
            data["target_grid"] = targetGrid;
        }
    }
    
    #endregion
    
    /// <summary>
    /// In Record mode actions are appended in the order they happen; in Replay mode LoadReplay
    /// fills it and ScheduledUpdate consumes it from the front, so actions replay strictly in
    /// recorded order.
    /// </summary>
    private Queue<ReplayManager.ReplayControl> replayControls;
    /// <summary>
    /// One FIFO per key, so separate systems consume their own streams and the order of draws
    /// across different keys does not have to match between record and replay.
    /// </summary>
    private Dictionary<string, Queue<int>> keyedRandomIntQueues;
    private Dictionary<string, Queue<float>> keyedRandomFloatQueues;

    public enum Mode
    {
        None,
        Record,
        Replay
    }
    public Mode mode;
    public TextAsset replayAsset;
    public int levelId;
    public bool running;
    /// <summary>
    /// Reset to zero by OnNewRound, by RecordShoot and by a replayed shot; every recorded delay is
    /// measured against it.
    /// </summary>
    private float _elapsedTime;

    protected override void Awake()
    {
        base.Awake();
        replayControls = new Queue<ReplayManager.ReplayControl>();
        keyedRandomIntQueues = new Dictionary<string, Queue<int>>();
        keyedRandomFloatQueues = new Dictionary<string, Queue<float>>();
    }
    /// <summary>
    /// In a player build, Replay is turned into Record, and in a non-debug build the mode is always
    /// forced to None, whatever was set before. Loading happens before the update is scheduled, so
    /// the queues are full before the first ScheduledUpdate; Replay mode needs replayAsset
    /// assigned.
    /// </summary>
    private void OnEnable()
    {
        if (!Application.isEditor && mode == Mode.Replay)
        {
            this.mode = ReplayManager.Mode.Record;
        }
        if (!Debug.isDebugBuild)
        {
            this.mode = ReplayManager.Mode.None;
        }

        if (mode == ReplayManager.Mode.Replay)
        {
            LoadReplay(this.replayAsset.text);
        }
        else if (mode == ReplayManager.Mode.Record)
        {

        }

        Battle.kBattleNewRoundEvent += this.OnNewRound;
        UpdateManager.ScheduleUpdate(this);
    }
    /// <summary>
    /// Saving must come before the queues are cleared, or the file would hold nothing; the clear
    /// also matters because LoadReplay uses Dictionary.Add, which throws if a key is already
    /// present when the component is enabled again.
    /// </summary>
    private void OnDisable()
    {
        if (mode == ReplayManager.Mode.Record)
        {
            this.SaveReplay(); 
        }
        this.running = false;
        this.replayControls.Clear();
        this.keyedRandomIntQueues.Clear();
        this.keyedRandomFloatQueues.Clear();
        _elapsedTime = .0f;
        Battle.kBattleNewRoundEvent -= this.OnNewRound;
        UpdateManager.UnscheduleUpdate(this);
    }
    /// <summary>
    /// Does nothing until running is set from outside. Only the head of the queue is examined, so
    /// at most one action fires per frame, and an action whose round is not the current one holds
    /// back every action behind it. Example: head delay 1.5, timer reaches 1.52 this frame, so it
    /// is dequeued and replayed.
    /// </summary>
    public void ScheduledUpdate()
    {
        if (!this.running)
        {
            return;
        }

        _elapsedTime += Time.deltaTime;
        // Replay.
        if (this.mode == ReplayManager.Mode.Replay)
        {
            if (this.replayControls.Count > 0)
            {
                ReplayManager.ReplayControl replayControl = this.replayControls.Peek();
                if (replayControl.round == Singleton<Battle>.Instance.round)
                {
                    // delay is measured from the start of the round or from the previous shot,
                    // whichever came last, matching how _elapsedTime is reset by OnNewRound,
                    // RecordShoot and a replayed shot.
                    if (_elapsedTime >= replayControl.delay)
                    {
                        this.Replay(this.replayControls.Dequeue());
                    }
                }
            }
        }
    }
    private void OnNewRound()
    {
        this._elapsedTime = .0f;
    }

    #region Interface

    /// <summary>
    /// The timer is not reset here, so later actions are still timed from the same start. Example:
    /// round starts, exchange at 2.0 s, shot at 3.5 s; the delays are stored as 2.0 and 3.5, and on
    /// replay the exchange fires at 2.0 and the shot at 3.5.
    /// </summary>
    public void RecordExchange()
    {
        if (this.mode != ReplayManager.Mode.Record)
        {
            return;
        }
        ReplayManager.ReplayControl replayControl = new ReplayManager.ReplayControl();
        replayControl.type = ReplayManager.ReplayControl.Type.Exchange;
        replayControl.round = Singleton<Battle>.Instance.round;
        replayControl.delay = this._elapsedTime;
        this.replayControls.Enqueue(replayControl);
    }
    public void RecordSendToAssistant()
    {
        if (this.mode != ReplayManager.Mode.Record)
        {
            return;
        }
        ReplayManager.ReplayControl replayControl = new ReplayManager.ReplayControl();
        replayControl.type = ReplayManager.ReplayControl.Type.SendToAssistant;
        replayControl.round = Singleton<Battle>.Instance.round;
        replayControl.delay = this._elapsedTime;
        this.replayControls.Enqueue(replayControl);
    }
    /// <summary>
    /// The array is kept by reference, so changes the caller makes to it before the replay is saved
    /// appear in the file.
    /// </summary>
    public void RecordShoot(Vector3[] shootPoses, Vector2 targetGridPos)
    {
        if (this.mode != ReplayManager.Mode.Record)
        {
            return;
        }
        ReplayManager.ReplayControl replayControl = new ReplayManager.ReplayControl();
        replayControl.delay = this._elapsedTime;
        replayControl.type = ReplayManager.ReplayControl.Type.Shoot;
        replayControl.shootPoses = shootPoses;
        replayControl.round = Singleton<Battle>.Instance.round;
        replayControl.targetGrid = targetGridPos;
        this.replayControls.Enqueue(replayControl);
        // Only a shot restarts the timer; Replay does the same after ReplayShoot.
        _elapsedTime = .0f;
    }
    /// <summary>
    /// Only a Shoot resets the timer, mirroring RecordShoot, so the delays of the actions that
    /// follow a shot line up with how they were recorded.
    /// </summary>
    private void Replay(ReplayManager.ReplayControl control)
    {
        if (this.mode != ReplayManager.Mode.Replay)
        {
            return;
        }

        if (control.type == ReplayManager.ReplayControl.Type.Shoot)
        {
            Singleton<Battle>.Instance.shooter.ReplayShoot(control.shootPoses, control.targetGrid);
            _elapsedTime = .0f;
        }
        else if (control.type == ReplayManager.ReplayControl.Type.Exchange)
        {
            Singleton<Battle>.Instance.shooter.ExchangeBubble(true, null);
        }
        else if (control.type == ReplayManager.ReplayControl.Type.SendToAssistant)
        {
            Singleton<Battle>.Instance.assistant.OnAssistantClicked();
        }
    }

    /// <summary>
    /// Creates the queue for a key on first use; later values for that key are appended to it.
    /// </summary>
    private void RecordRandomToQueues(float random, string key = "default")
    {
        Queue<float> recordQueue = null;
        if (!this.keyedRandomFloatQueues.ContainsKey(key))
        {
            recordQueue = new Queue<float>();
            this.keyedRandomFloatQueues.Add(key, recordQueue);
        }
        else
        {
            recordQueue = this.keyedRandomFloatQueues[key];
        }
        recordQueue.Enqueue(random);
    }
    /// <summary>
    /// An unknown key or an exhausted queue yields 0 rather than throwing, so a replay that asks
    /// for more values than were recorded receives zeros.
    /// </summary>
    private float GetRandomFloatFromQueues(string key = "default")
    {   
        if (this.keyedRandomFloatQueues.ContainsKey(key))
        {
            Queue<float> recordQueue = this.keyedRandomFloatQueues[key];
            if (recordQueue.Count == 0)
            {
                return 0f;
            }
            return recordQueue.Dequeue();
        }
        return 0f;
    }

    private void RecordRandomToQueues(int random, string key = "default")
    {
        Queue<int> recordQueue = null;
        if (!this.keyedRandomIntQueues.ContainsKey(key))
        {
            recordQueue = new Queue<int>();
            this.keyedRandomIntQueues.Add(key, recordQueue);
        }
        else
        {
            recordQueue = this.keyedRandomIntQueues[key];
        }
        recordQueue.Enqueue(random);
    }
    private int GetRandomIntFromQueues(string key = "default")
    {
        if (this.keyedRandomIntQueues.ContainsKey(key))
        {
            Queue<int> recordQueue = this.keyedRandomIntQueues[key];
            if (recordQueue.Count == 0)
            {
                return 0;
            }
            return recordQueue.Dequeue();
        }
        return 0;
    }

    /// <summary>
    /// In None mode values are still queued, but nothing saves them, and OnDisable clears them. In
    /// Replay mode r1 and r2 are ignored and the next recorded value for the key is returned;
    /// Unity's float Range includes both ends.
    /// </summary>
    public float GetRandomRange(float r1, float r2, string key = "default")
    {
        if (this.mode == ReplayManager.Mode.Record || this.mode == ReplayManager.Mode.None)
        {
            float random = UnityEngine.Random.Range(r1, r2);
            this.RecordRandomToQueues(random, key);
            return random;
        }
        else if (this.mode == ReplayManager.Mode.Replay)
        {
            float random = GetRandomFloatFromQueues(key);
            return random;
        }
        return 0f;
    }
    /// <summary>
    /// Draws from the same float queue as the float GetRandomRange, so both must be called in the
    /// same order under one key during record and replay.
    /// </summary>
    public float GetRandomValue(string key = "default")
    {
        if (this.mode == ReplayManager.Mode.Record || this.mode == ReplayManager.Mode.None)
        {
            float random = UnityEngine.Random.value;
            this.RecordRandomToQueues(random, key);
            return random;
        }
        else if (this.mode == ReplayManager.Mode.Replay)
        {
            float random = GetRandomFloatFromQueues(key);
            return random;
        }
        return 0f;
    }
    /// <summary>
    /// Unity's integer Range excludes r2: Range(0, 3) gives 0, 1 or 2. Values go to the separate
    /// int queues.
    /// </summary>
    public int GetRandomRange(int r1, int r2, string key = "default")
    {
        if (this.mode == ReplayManager.Mode.Record || this.mode == ReplayManager.Mode.None)
        {
            int random = UnityEngine.Random.Range(r1, r2);
            this.RecordRandomToQueues(random, key);
            return random;
        }
        else if (this.mode == ReplayManager.Mode.Replay)
        {
            int random = GetRandomIntFromQueues(key);
            return random;
        }
        return 0;
    }
    /// <summary>
    /// Weighted pick that consumes exactly one float from the key's stream. Example: rates [0.2,
    /// 0.5, 0.3] and threshold 0.6 give running sums of 0.2 and then 0.7, so it returns 1. It
    /// returns -1 for an empty list or when the threshold is at least the total of all rates.
    /// </summary>
    public int GetRandomIndex(List<float> rates, string key = "default")
    {
        float threshold = this.GetRandomValue(key);
        float cumulative = .0f;
        for (int i = 0; i < rates.Count; ++i)
        {
            cumulative += rates[i];
            if (threshold < cumulative)
            {
                return i;
            }
        }
        return -1;
    }
    #endregion

    #region Save & Load
    /// <summary>
    /// The file is named by the current timestamp cast to int, so it is truncated to whole units.
    /// </summary>
    public string SaveReplay()
    {
        if (this.mode != ReplayManager.Mode.Record)
        {
            return null;
        }
        string dir = Application.persistentDataPath + "/replay";
        if (!System.IO.Directory.Exists(dir))
        {
            System.IO.Directory.CreateDirectory(dir);
        }
        return this.SaveReplay(dir + "/" + (int)TimerManager.GetCurrentTimeStamp() + ".json");
    }
    /// <summary>
    /// Iterating the queues does not dequeue them, so the recorded data stays in memory after
    /// saving. Floats are widened to double because Decode reads double before narrowing. level_id
    /// comes from Battle, not from this component's levelId field.
    /// </summary>
    public string SaveReplay(string savePath)
    {
        if (mode != ReplayManager.Mode.Record)
        {
            return null;
        }
        JsonData jData = new JsonData();
        jData.SetJsonType(JsonType.Object);
        JsonData jReplayControls = new JsonData();
        jReplayControls.SetJsonType(JsonType.Array);
        foreach (ReplayManager.ReplayControl control in this.replayControls)
        {
            JsonData jControl = new JsonData();
            jControl.SetJsonType(JsonType.Object);
            control.Encode(jControl);
            jReplayControls.Add(jControl);
        }
        jData["replay_controls"] = jReplayControls;

        JsonData jRandomIntQueues = new JsonData();
        jRandomIntQueues.SetJsonType(JsonType.Object);
        foreach (string key in this.keyedRandomIntQueues.Keys)
        {
            Queue<int> intQueue = this.keyedRandomIntQueues[key];
            JsonData jIntQueue = new JsonData();
            jIntQueue.SetJsonType(JsonType.Array);
            foreach (int random in intQueue)
            {
                jIntQueue.Add(random);
            }
            jRandomIntQueues[key] = jIntQueue;
        }
        JsonData jRandomFloatQueues = new JsonData();
        jRandomFloatQueues.SetJsonType(JsonType.Object);
        jData["random_int_queues"] = jRandomIntQueues;
        foreach (string key in this.keyedRandomFloatQueues.Keys)
        {
            Queue<float> floatQueue = this.keyedRandomFloatQueues[key];
            JsonData jFloatQueue = new JsonData();
            jFloatQueue.SetJsonType(JsonType.Array);
            foreach (float random in floatQueue)
            {
                jFloatQueue.Add((double)random);
            }
            jRandomFloatQueues[key] = jFloatQueue;
        }
        jData["random_float_queues"] = jRandomFloatQueues;
        jData["level_id"] = Singleton<Battle>.Instance.levelId;
        string jsonStr = LitJson.JsonMapper.ToJson(jData);
        File.WriteAllText(savePath, jsonStr);
        return savePath;
    }

    /// <summary>
    /// Uses Dictionary.Add, so it relies on empty dictionaries, as left by Awake or by OnDisable.
    /// levelId is set from the file.
    /// </summary>
    void LoadReplay(string jsonContent)
    {
        if (this.mode != ReplayManager.Mode.Replay)
        {
            return;
        }
        JsonData jData = LitJson.JsonMapper.ToObject(jsonContent);
        JsonData jReplayControls = jData["replay_controls"];
        foreach (JsonData jReplayControl in jReplayControls)
        {
            ReplayManager.ReplayControl control = new ReplayManager.ReplayControl();
            control.Decode(jReplayControl);
            this.replayControls.Enqueue(control);
        }


        JsonData jRandomIntQueues = jData["random_int_queues"];
        // Each key's array becomes its own queue, keeping the recorded order so
        // GetRandomIntFromQueues hands the values back in sequence.
        foreach (string key in jRandomIntQueues.Keys)
        {
            Queue<int> intQueue = new Queue<int>();
            foreach (JsonData jRandom in jRandomIntQueues[key])
            {
                intQueue.Enqueue((int)jRandom);
            }
            this.keyedRandomIntQueues.Add(key, intQueue);
        }
        JsonData jRandomFloatQueues = jData["random_float_queues"];
        foreach (string key in jRandomFloatQueues.Keys)
        {
            Queue<float> floatQueue = new Queue<float>();
            foreach (JsonData jRandom in jRandomFloatQueues[key])
            {
                floatQueue.Enqueue((float)(double)jRandom);
            }
            this.keyedRandomFloatQueues.Add(key, floatQueue);
        }
        levelId = (int)jData["level_id"];
    }

    /// <summary>
    /// Saves the replay first, then captures the screen and mails both file paths as attachments.
    /// SaveReplay returns null unless the mode is Record.
    /// </summary>
    public void SaveReplayAndReportBug()
    {
        string replayFile = this.SaveReplay();
        string screenDir = Path.Combine(Application.persistentDataPath, "screen_shot");
        if(!Directory.Exists(screenDir))
        {
            Directory.CreateDirectory(screenDir);
        }
        // The screenshot name is the MD5 of the current timestamp string.
        string screenShotFileName = Encrypter.GetMd5(TimerManager.GetCurrentTimeStamp().ToString()) + ".png";
        string screenShotFile = Path.Combine(screenDir,screenShotFileName);
        // ReadPixels copies from the active render target into this texture; RGB24 leaves out
        // alpha. The texture is destroyed once encoded, because Unity does not reclaim it on its
        // own.
        Texture2D tex = new UnityEngine.Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        Rect rect = new Rect(0,0,Screen.width,Screen.height);
        tex.ReadPixels(rect, 0, 0);
        tex.Apply();
        File.WriteAllBytes(screenShotFile, tex.EncodeToPNG());
        Destroy(tex);
        ServiceManager.SendMail("bugreport@mail.example", "【Bug & Report】", string.Empty, new string[]{ replayFile , screenShotFile});
    }

    
    #endregion
}
