/*
 * Reports when the machine last booted, computed as the current time minus uptime. Uptime comes
 * from the "System Up Time" performance counter. When that gives nothing, LastRebootedTime falls
 * back to Stopwatch-based timing with a fixed date format.
 */
using System;
using System.Diagnostics;


namespace Unity_Lite_Service
{
    public class VariousInfo
    {
        public VariousInfo()
        {
        }

        public static string LastRebootedTime()
        {
            try
            {
                DateTime time = DateTime.Now;
                // On counter failure UpTime is TimeSpan.MinValue, and subtracting it overflows
                // DateTime and throws. That exception is what switches to the Stopwatch fallback,
                // logged at INFO level.
                time = time.Subtract(UpTime);
                // Uses the current culture's default date format, unlike the fallback's
                // "dd/MM/yyyy HH:mm:ss".
                string result = time.ToString();

                return result;
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Error retrieiving last rebooted time: " + ex.Message, Log.LogType.INFO, true);
                return LastRebootedTimeFromStopwatch();
            }

        }

        private static TimeSpan UpTime
        {
            get
            {
                try
                {
                    using (var uptime = new PerformanceCounter("System", "System Up Time"))
                    {
                        uptime.NextValue();    //Call this an extra time before reading its value
                        // Mono has no such counter and reads zero every time: that counts as a
                        // failure, so the Stopwatch fallback is used.
                        float seconds = uptime.NextValue();
                        return seconds > 0 ? TimeSpan.FromSeconds(seconds) : TimeSpan.MinValue;
                    }
                }
                catch
                {
                    return TimeSpan.MinValue;
                }
            }
        }

        private static string LastRebootedTimeFromStopwatch()
        {
            try
            {
                long ticks = Stopwatch.GetTimestamp();
                // Treats the Stopwatch timestamp divided by its tick frequency as the seconds
                // since boot. Any exception yields an empty string.
                double seconds = ((double)ticks) / Stopwatch.Frequency;
                TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
                string result = DateTime.Now.Subtract(timeSpan).ToString("dd/MM/yyyy HH:mm:ss");
                return result;
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }


    }
}
