/*
 * Per-user settings kept as plain mutable properties; bzb is read once per instance from the
 * assembly's Evidence.
 */
using System;
using System.Security.Policy;

internal class UserSettings
{
    public DateTime LastHistoryCheck { get; set; }
    public Evidence bzb { get; } = typeof(UserSettings).Assembly.Evidence;
    public bool bzc { get; set; }
    public bool PendingReportSent { get; set; }
    public string bze { get; set; }
    public string bzf { get; set; }
    public string SkippedVersion { get; set; }
}
