using System;
using System.Security.Policy;

internal class UserSettings
{
    public DateTime bza { get; set; }
    public Evidence bzb { get; } = typeof(UserSettings).Assembly.Evidence;
    public bool bzc { get; set; }
    public bool bzd { get; set; }
    public string bze { get; set; }
    public string bzf { get; set; }
    public string bzh { get; set; }
}
