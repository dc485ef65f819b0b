/*
 * Runs a fixed-length trial by storing its start time in the current user's registry and counting
 * whole elapsed days against TRIAL_DAYS. GetStatus gets the start time from GetOrCreateStartDate
 * and builds a TrialStatus; each convenience property calls GetStatus again, so every read reaches
 * the registry. Registry failures never escape and yield an active trial.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace DorvaVan.Services
{
    public static class TrialService
    {
        public const int TRIAL_DAYS = 7;

        private const string REG_PATH  = @"SOFTWARE\ZALDATRO\DorvaVan";
        private const string REG_START = "TrialStart";

        public static TrialStatus GetStatus()
        {
            try
            {
                var start = GetOrCreateStartDate();
                // Elapsed time is truncated to whole days: at 6.9 days, used is 6 and one day is
                // left; at 7 days, left reaches 0 and the trial ends.
                var used  = (int)(DateTime.UtcNow - start).TotalDays;
                var left  = TRIAL_DAYS - used;
                return new TrialStatus
                {
                    IsActive  = left > 0,
                    DaysLeft  = Math.Max(0, left),
                    StartDate = start,
                    ExpiresAt = start.AddDays(TRIAL_DAYS),
                };
            }
            catch
            {
                // Reports a full, active trial, with StartDate and ExpiresAt left at their default
                // values.
                return new TrialStatus { IsActive = true, DaysLeft = TRIAL_DAYS };
            }
        }

        public static bool IsTrialActive => GetStatus().IsActive;
        public static int  DaysLeft      => GetStatus().DaysLeft;

        private static DateTime GetOrCreateStartDate()
        {
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(REG_PATH, writable: true);
                if (key == null) return DateTime.UtcNow;
                var existing = key.GetValue(REG_START) as string;
                DateTime parsed;
                // A stored value is kept only if it parses and lies within the last 365 days.
                // Otherwise it is overwritten with the current time, and the count starts again.
                if (!string.IsNullOrEmpty(existing)
                    && DateTime.TryParse(existing,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.RoundtripKind, out parsed)
                    && parsed <= DateTime.UtcNow                          // no future start date
                    && parsed >= DateTime.UtcNow.AddDays(-365))           // no ancient start date
                    return parsed;
                var now = DateTime.UtcNow;
                // The round-trip "O" format keeps the UTC kind, so the RoundtripKind parse above
                // reads it back as UTC.
                key.SetValue(REG_START, now.ToString("O"));
                return now;
            }
            catch { return DateTime.UtcNow; }
        }
    }

    public class TrialStatus
    {
        public bool     IsActive  { get; set; }
        public int      DaysLeft  { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
}
