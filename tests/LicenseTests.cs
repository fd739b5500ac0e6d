/*
 * Tests licence start-up and error reporting in UpdateChecker by reading what it writes to
 * standard error and what the server records in reports.txt.
 */
using System;
using System.IO;
using Xunit;

public class LicenseTests
{
    /// <summary>
    /// Captures the Console.Error output of the action. The finally block puts the previous writer
    /// back even if the action throws, so later tests write to the real stream.
    /// </summary>
    private static string logOf(Action action)
    {
        TextWriter error = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(error);
        }
        return log.ToString();
    }

    [Fact]
    public void LicenceIsRefusedWithAndWithoutAKey()
    {
        TestEnvironment.Reset();
        Assert.Contains("FATAL " + Strings.eju(211), logOf(() => UpdateChecker.InitializeLicense()));
        Assert.False(LicenseChecker.asc());

        // A key file in the program folder does not change the outcome.
        File.WriteAllText(Path.Combine(TestEnvironment.ProgramFolder, "user.key"), "<key kind='Full' owner='Ann' />");
        Assert.Contains("FATAL " + Strings.eju(211), logOf(() => UpdateChecker.InitializeLicense()));
        Assert.False(LicenseChecker.asc());
    }

    [Fact]
    public void PendingReportIsSentOnceAndAnyReportWhenAsked()
    {
        TestEnvironment.Reset();
        string reports = Path.Combine(TestEnvironment.ServerFolder, "reports.txt");
        AppPaths.lwo.PendingReportSent = false;

        UpdateChecker.VerifyLicenseKey();
        UpdateChecker.SendPendingErrorReport();
        // Called twice, yet exactly one line, bzf, is expected in reports.txt.
        UpdateChecker.SendPendingErrorReport();

        Assert.False(AppPaths.lwo.bzc);
        Assert.False(string.IsNullOrEmpty(AppPaths.lwo.bze));
        Assert.Equal(new[] { AppPaths.lwo.bzf }, File.ReadAllLines(reports));
        UpdateChecker.SendErrorReport("any report");
        Assert.Equal("any report", File.ReadAllLines(reports)[1]);
    }
}
