/*
 * Console entry point that runs UpdateChecker's startup maintenance steps and then wires its
 * events. A found version is printed with its notes and then downloaded, or unpacked once saved.
 * Finally it loads the stored GUIDs and starts the update check, the GUID list and the history
 * requests; the GUID list is saved again when the process exits.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

[assembly: Guid("6f1c2d4e-8a3b-4c5d-9e7f-0a1b2c3d4e5f")]

internal static class Program
{
    private static void Main()
    {
        UpdateChecker.InitializeLicense();
        UpdateChecker.VerifyLicenseKey();
        UpdateChecker.SendPendingErrorReport();
        UpdateChecker.CleanupTempFolder();
        UpdateChecker.DeleteBackupFolder();

        // The two-letter code, such as "de" for de-DE, is what the GUID list and history requests
        // receive.
        string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        UpdateChecker checker = new UpdateChecker();
        checker.ErrorOccurred += message => Console.Error.WriteLine(message);
        checker.RequestCompleted += tag =>
        {
            // A null NewVersion means the request found nothing to announce.
            if (checker.NewVersion == null)
            {
                return;
            }
            Console.WriteLine(checker.NewVersionText ?? VersionParser.ToText(checker.NewVersion));
            checker.ReleaseNotes.ForEach(Console.WriteLine);
            // A package that is already downloaded is only reported by its path; otherwise a
            // download starts and its outcome arrives through SaveCompleted.
            if (checker.TryFindDownloadedPackage())
            {
                Console.WriteLine(checker.DownloadedFilePath);
            }
            else
            {
                checker.DownloadNewVersion();
            }
        };
        checker.SaveCompleted += saved =>
        {
            // When a saved download cannot be extracted as a zip package, its path is printed
            // instead.
            if (saved && !checker.ExtractZipPackage(checker.DownloadedFilePath))
            {
                Console.WriteLine(checker.DownloadedFilePath);
            }
        };
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => checker.SaveGuidList();

        checker.LoadGuidsFromFiles(false);
        checker.CheckForUpdate();
        checker.FetchGuidList(language);
        checker.FetchHistory(null, language);
    }
}
