using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// Player settings and the daily flags, kept in a file of their own under persistentDataPath.
/// Read on first use; every change is written at once.
/// </summary>
public static class Settings
{
    private class Values
    {
        public bool isSoundOn = true;
        public bool isMusicOn = true;
        public double preLoginDate;
        public int rateRequestToday;
        public bool shareRewardToday;
        public bool freeRewardToday;
    }

    private const string kFileName = "settings.json";
    private static Values _values;
    private static string _valuesPath;

    private static string filePath
    {
        get { return Path.Combine(Application.persistentDataPath, kFileName); }
    }

    private static Values values
    {
        get
        {
            // Read again when the persistent folder changes (a new run of the player in this process).
            if (_values == null || _valuesPath != filePath)
            {
                _valuesPath = filePath;
                _values = new Values();
                if (File.Exists(filePath))
                {
                    try
                    {
                        _values = JsonMapper.ToObject<Values>(File.ReadAllText(filePath));
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning("Settings file unreadable, defaults used: " + e.Message);
                    }
                }
            }
            return _values;
        }
    }

    private static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(filePath, JsonMapper.ToJson(values));
    }

    public static bool isSoundOn
    {
        get { return values.isSoundOn; }
        set { values.isSoundOn = value; Save(); }
    }

    public static bool isMusicOn
    {
        get { return values.isMusicOn; }
        set { values.isMusicOn = value; Save(); }
    }

    /// <summary>
    /// TimerManager timestamp of the last launch; 0 before the first.
    /// </summary>
    public static double preLoginDate
    {
        get { return values.preLoginDate; }
        set { values.preLoginDate = value; Save(); }
    }

    public static int rateRequestToday
    {
        get { return values.rateRequestToday; }
        set { values.rateRequestToday = value; Save(); }
    }

    public static bool shareRewardToday
    {
        get { return values.shareRewardToday; }
        set { values.shareRewardToday = value; Save(); }
    }

    public static bool freeRewardToday
    {
        get { return values.freeRewardToday; }
        set { values.freeRewardToday = value; Save(); }
    }
}
