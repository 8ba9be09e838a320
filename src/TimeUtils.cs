/*
 * Splits second counts into minutes and seconds, or hours, minutes and seconds, and reads the
 * device's UTC clock as Unix seconds.
 */
using System;

public static class TimeUtils
{
    public static void SecondsToMS(double totalSeconds, out int minutes, out int seconds)
    {
        // Fractions are cut off, so 125.9 gives 2 minutes and 5 seconds.
        long whole = (long)totalSeconds;
        minutes = (int)(whole / 60);
        seconds = (int)(whole % 60);
    }

    public static void SecondsToHMS(long totalSeconds, out int hours, out int minutes, out int seconds)
    {
        hours = (int)(totalSeconds / 3600);
        minutes = (int)(totalSeconds % 3600 / 60);
        seconds = (int)(totalSeconds % 60);
    }

    /// <summary>
    /// The device's clock in whole seconds since the Unix epoch.
    /// </summary>
    public static long GetDeviceTime()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
