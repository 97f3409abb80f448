using System;

/// <summary>
/// The game clock: the device clock corrected by the server's offset.
/// </summary>
public static class TimerManager
{
    /// <summary>
    /// Seconds the server clock is ahead of the device clock.
    /// </summary>
    public static double timeDiff;

    private static readonly DateTime kEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Unix seconds, fraction included.
    /// </summary>
    public static double GetCurrentTimeStamp()
    {
        return (DateTime.UtcNow - kEpoch).TotalSeconds + timeDiff;
    }

    public static DateTime GetNowDate()
    {
        return DateTime.Now.AddSeconds(timeDiff);
    }
}
