/*
 * Converts brainCloud millisecond timestamps to a UTC DateTime: for example, 1000 gives one second
 * past the Unix epoch, with Kind Utc.
 */
using System;

namespace GaldaTec.CloudDB
{
    //==============================================================
    // brainCloud's times are milliseconds since 1970-01-01 UTC.
    public static class BrainCloudTime
    {
        //==============================================================
        public static DateTime GetDateTime(long milliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
        }
    }
}
