/*
 * Converts between Unix seconds and DateTime and provides a server clock. serverTime is the local
 * UTC clock in whole seconds shifted by serverTimeDiff, which starts at 0. The DateTime values
 * built here from the epoch carry no UTC kind.
 */
using System;

public class TimeUtil
{
    public static int serverTimeDiff = 0;

    public static uint serverTime
    {
        get { return (uint)( time() + serverTimeDiff ); }
    }

    public static DateTime serverDateTime
    {
        get { return ToDateTimeUtc( serverTime ); }
    }

    /// <summary>
    /// 按照使用习惯的时间格式化，以秒为单位
    /// </summary>
    /// <returns>The time.</returns>
    public static UInt32 time()
    {
        // The cast truncates fractional seconds, so 12.9 seconds past the epoch gives 12.
        return (UInt32) (DateTime.UtcNow - new DateTime( 1970, 1, 1 ) ).TotalSeconds;
    }

    /// <summary>
    /// 把Unix时间戳转换为DateTime结构
    /// </summary>
    public static DateTime ToDateTimeUtc( UInt32 unixTimestamp )
    {
        return new DateTime( 1970, 1, 1 ) + TimeSpan.FromSeconds( unixTimestamp );
    }

    /// <summary>
    /// 把Unix时间戳转换为DateTime结构, 另外会考虑时区的问题, 从服务器那边传过来的Unix时戳(UTC的)会转换成本地时区对应的时刻
    /// </summary>
    public static DateTime ToDateTimeLocal( UInt32 unixTimestamp )
    {
        // timePlus is the machine's offset at this moment, e.g. +8 hours on a UTC+8 machine, so
        // timestamp 0 gives 08:00 on the epoch day.
        TimeSpan timePlus = DateTime.Now - DateTime.UtcNow;
        return ToDateTimeUtc( unixTimestamp ) + timePlus;
    }

    /// <summary>
    /// 把DateTime结构转换为Unix时间戳
    /// </summary>
    public static uint DateToTimeStamp( DateTime dateTime )
    {
        // dateTime.Kind is ignored, so the value must already be in UTC to give a true Unix
        // timestamp; fractional seconds are truncated.
        return (uint) dateTime.Subtract( new DateTime( 1970, 1, 1, 0, 0, 0 ) ).TotalSeconds;
    }
}
