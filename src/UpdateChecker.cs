/*
 * Talks to an update server through HTTP form posts to learn about newer releases, fetch single
 * program, language and key files, download and unpack full install packages, keep a list of
 * selected GUIDs in step with the server, and send error reports. Network calls run on
 * ThreadRunner threads. History and GUID-list replies come back through the Dispatcher captured in
 * the constructor, while CheckForUpdate handles the update description on its own background
 * thread. Each file download passes ShouldSkipFile and the size and SHA-1 checks in RequestFile,
 * and a package is unpacked only after the data folder has been moved to a backup that is merged
 * back or fully restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;

internal class UpdateChecker
{
    private const string mInstallerFileName = "DuplicateSameFilesSearcher";
    /// <summary>
    /// Maps each known GUID to whether it is selected. Only entries whose value is true are written
    /// to disk or returned by GetSelectedGuids. The field stays null until a GUID file or server
    /// list has been read.
    /// </summary>
    private Dictionary<Guid, bool> mSelectedGuids;
    /// <summary>
    /// Set only by a fast LoadGuidsFromFiles call, to the file that supplied the GUIDs.
    /// SaveGuidList compares it with the standard path to decide whether that path still needs
    /// writing.
    /// </summary>
    private string mLoadedGuidFile;
    private readonly Dispatcher mDispatcher;
    /// <summary>
    /// Caches the result of the write probe in CanWriteToDataFolder for the life of the process.
    /// Null means the probe has not run yet.
    /// </summary>
    private static bool? mCanWriteToDataFolder;
    /// <summary>
    /// Files still waiting for a GUID write. processGuidList fills it when the server list differs
    /// from the one in memory, and SaveGuidList reads it.
    /// </summary>
    private IEnumerable<string> mGuidFilesToSave;
    private static bool licenseInitialized;

    private Dictionary<Guid, bool> selectedGuids
    {
        get { return mSelectedGuids; }
        set { mSelectedGuids = value; }
    }

    private string loadedGuidFile
    {
        get { return mLoadedGuidFile; }
        set { mLoadedGuidFile = value; }
    }

    /// <summary>
    /// Set on the CheckForUpdate background thread, not through the dispatcher.
    /// </summary>
    public UpdateInfo AvailableUpdate { get; private set; }
    /// <summary>
    /// Set by the history parsers and left unchanged when a parse finds nothing newer, so an
    /// earlier result survives a later empty check.
    /// </summary>
    public Version NewVersion { get; private set; }
    public string NewVersionText { get; private set; }
    public List<string> ReleaseNotes { get; private set; }
    public string DownloadedFilePath { get; private set; }

    /// <summary>
    /// Raised by the backup, restore and extract steps on whichever thread runs them.
    /// </summary>
    public event Action<string> ErrorOccurred;
    /// <summary>
    /// Raised with true after a package file is written and with false when the write or the
    /// download fails. It fires on the download thread.
    /// </summary>
    public event Action<bool> SaveCompleted;
    public event Action<double> ProgressChanged;
    /// <summary>
    /// Raised on the dispatcher thread after processHistory, with the same tag that was passed to
    /// FetchHistory.
    /// </summary>
    public event Action<object> RequestCompleted;

    /// <summary>
    /// Name ending that marks the plain GUID file. Paths without this ending are written to, and
    /// read from, a suffixed stream instead.
    /// </summary>
    private string mGuidFileName = Strings.eju(154);
    /// <summary>
    /// A server GUID list must start with this text, or processGuidList ignores it.
    /// </summary>
    private string mGuidListHeader = Strings.eju(155);
    private string mGuidStreamSuffix = Strings.eju(156);

    public UpdateChecker()
    {
        // Captures the dispatcher of the thread that builds the object. Every BeginInvoke below
        // runs on that thread, so create the instance on the thread that should receive history
        // and GUID-list results.
        mDispatcher = Dispatcher.CurrentDispatcher;
    }

    public string ServerUrl
    {
        get { return mServerUrl; }
    }

    /// <summary>
    /// Builds the form fields shared by the history and GUID-list requests and returns the history
    /// URL. When the default language is in use, a fixed value replaces the caller's language code.
    /// The URL is resolved from ServerUrl by CombineUriString.
    /// </summary>
    private string requestLatestVersion(string currentLanguageCode, out NameValueCollection postParams)
    {
        string language = currentLanguageCode;
        if (AppConstants.IsDefaultLanguageInUse())
        {
            language = Strings.eju(157);
        }
        postParams = new NameValueCollection
        {
            { Strings.eju(158), language },
            { Strings.eju(159), Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName },
            { Strings.eju(160), ProductInfo.ProductName },
            { Strings.eju(161), Folders.ProgramVersionText },
            { Strings.eju(162), Environment.Version.ToString() },
            { Strings.eju(163), Environment.OSVersion.Version.ToString() },
            { Strings.eju(164), RuntimeInformation.FrameworkDescription }
        };
        return CombineUriString(ServerUrl, mHistoryPath);
    }

    public void FetchHistory(object tag, string currentLanguageCode)
    {
        // Runs the request off the calling thread. A failed request is only logged, and
        // RequestCompleted is not raised in that case.
        ThreadRunner.Start(() =>
        {
            string text = null;
            try
            {
                string requestUrl = requestLatestVersion(currentLanguageCode, out var postVals);
                text = PostAndDecode(requestUrl, postVals);
            }
            catch (WebException webEx)
            {
                Logger.Error("WebExcept " + webEx.Message + " in RequestHistory");
            }
            catch (Exception ex)
            {
                Logger.Error("Error " + ex.Message + " in RequestHistory");
            }
            // PostAndDecode returns an empty string rather than null when the content type does
            // not match, so an empty reply still reaches processHistory and still updates the
            // last-check time.
            if (text != null)
            {
                // Parsing and the completion event are queued onto the captured dispatcher so
                // NewVersion and the listeners are touched on that thread.
                mDispatcher.BeginInvoke(new Action(delegate
                {
                    processHistory(text, tag);
                    RequestCompleted?.Invoke(tag);
                }));
            }
        });
    }

    /// <summary>
    /// Sends the same request as the history call, plus the extra field cs=1, and hands the text to
    /// processGuidList on the dispatcher. Every failure is discarded without logging.
    /// </summary>
    public void FetchGuidList(string currentLanguageCode)
    {
        ThreadRunner.Start(() =>
        {
            try
            {
                string requestUrl = requestLatestVersion(currentLanguageCode, out var postData);
                postData.Add("cs", "1");
                string text = PostAndDecode(requestUrl, postData);
                if (text != null)
                {
                    mDispatcher.BeginInvoke(new Action(
                        () => processGuidList(text)
                    ));
                }
            }
            catch (WebException) { }
            catch (Exception) { }
        }
        );
    }

    /// <summary>
    /// Posts product, runtime, OS and culture details (and license details when a license object
    /// exists), parses the XML reply and, if it parses, runs the whole file update pass on this
    /// background thread. An exception escaping any update step stops the remaining steps and is
    /// logged here.
    /// </summary>
    public void CheckForUpdate()
    {
        ThreadRunner.Start(() =>
        {
            try
            {
                NameValueCollection postParams = new NameValueCollection
                {
                    [Strings.eju(176)] = GetAssemblyGuid(),
                    [Strings.eju(160)] = ProductInfo.ProductName,
                    [Strings.eju(161)] = Folders.ProgramVersionText,
                    [Strings.eju(162)] = Environment.Version.ToString(),
                    [Strings.eju(163)] = Environment.OSVersion.Version.ToString(),
                    [Strings.eju(164)] = RuntimeInformation.FrameworkDescription
                };
                LicenseInfo license = ProductInfo.ebg();
                if (license != null)
                {
                    // Only the single dvk() value is sent when a license object exists. The five
                    // fields below are added only when dvh() is also true.
                    postParams[Strings.eju(229)] = license.dvk().ToString();
                }
                if (license != null && license.dvh())
                {
                    postParams[Strings.eju(230)] = license.dva();
                    postParams[Strings.eju(231)] = license.dvb();
                    postParams[Strings.eju(232)] = Strings.eju(233);
                    postParams[Strings.eju(234)] = license.dve().ToString();
                    postParams[Strings.eju(235)] = license.dvj();
                }
                // Sends both culture names joined by a semicolon, for example de-DE;en-US when the
                // formatting culture is German and the UI culture is US English.
                postParams[Strings.eju(236)] = string.Concat(CultureInfo.CurrentCulture.Name, ";", CultureInfo.CurrentUICulture.Name);
                UpdateInfo updateInfo = ParseUpdateInfo(PostAndDecode(CombineUriString(ServerUrl, mUpdateInfoPath), postParams));
                if (updateInfo != null)
                {
                    AvailableUpdate = updateInfo;
                    ProcessAvailableUpdate();
                }
            }
            catch (WebException webex)
            {
                Logger.Error(Strings.eju(11) + webex.Message + Strings.eju(237));
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(237));
            }
        });
    }

    /// <summary>
    /// Returns null for a null or blank reply and for XML that fails to parse or convert. A parse
    /// failure is logged, not thrown, so CheckForUpdate treats it like no update.
    /// </summary>
    private static UpdateInfo ParseUpdateInfo(string updateInfoXml)
    {
        if (!StringHelpers.IsNullOrWhiteSpace(updateInfoXml))
        {
            try
            {
                return UpdateInfo.Parse(XDocument.Parse(updateInfoXml).Root);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(165));
            }
        }
        return null;
    }

    /// <summary>
    /// Runs the file steps in a fixed order: deletions first, then the key file, then language
    /// files and the required data file, then all other files, and the install package last. The
    /// package step depends on CanWriteToDataFolder and may replace the data folder contents, so it
    /// comes after the single-file downloads.
    /// </summary>
    private void ProcessAvailableUpdate()
    {
        UpdateInfo update = AvailableUpdate;
        if (update != null)
        {
            DeleteObsoleteFiles(update);
            UpdateKeyFile(update);
            UpdateLanguageFiles(update);
            UpdateOtherFiles(update);
            UpdateInstallPackage(update);
        }
    }

    /// <summary>
    /// For each entry flagged Delete, looks in both the program folder and the data folder. A
    /// target of Any matches both, and any other target matches only its own folder. A file is
    /// deleted only when the entry has no SHA-1 or the SHA-1 equals the file's current hash, so a
    /// file the user changed is kept.
    /// </summary>
    private static void DeleteObsoleteFiles(UpdateInfo availableUpdateInfo)
    {
        PathTypeEntry<AppPath, FileUpdateInfo.FileTargetKind>[] targets =
        {
            new PathTypeEntry<AppPath, FileUpdateInfo.FileTargetKind>(AppPaths.ProgramFolder, FileUpdateInfo.FileTargetKind.Application),
            new PathTypeEntry<AppPath, FileUpdateInfo.FileTargetKind>(Folders.DataFolder, FileUpdateInfo.FileTargetKind.Data)
        };
        // ToArray takes a snapshot of the matching entries before any file is touched.
        foreach (FileUpdateInfo file in availableUpdateInfo.Files.Where(f => f.Delete).ToArray())
        {
            foreach (PathTypeEntry<AppPath, FileUpdateInfo.FileTargetKind> target in targets)
            {
                // Failures are caught per file and per folder, so one locked file does not stop
                // the others.
                try
                {
                    AppPath filePath = target.Path.Combine(file.Name);
                    if (file.Target == FileUpdateInfo.FileTargetKind.Any || file.Target == target.Type)
                    {
                        if (File.Exists(AppPath.ToText(filePath)))
                        {
                            if (StringHelpers.IsNullOrEmpty(file.Sha1) || file.Sha1.Equals(GetFileSha1(AppPath.ToText(filePath)), StringComparison.OrdinalIgnoreCase))
                            {
                                File.Delete(AppPath.ToText(filePath));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(166));
                }
            }
        }
    }

    /// <summary>
    /// Handles only the first non-deleted entry ending in .key and always targets the program
    /// folder.
    /// </summary>
    private void UpdateKeyFile(UpdateInfo availableUpdateInfo)
    {
        FileUpdateInfo keyFileInfo = availableUpdateInfo.Files.FirstOrDefault(f => !f.Delete && f.Name.EndsWith(".key", StringComparison.OrdinalIgnoreCase));
        if (keyFileInfo == null)
        {
            return;
        }
        LicenseInfo license = ProductInfo.ebg();
        // When the license's dvj() value already equals the entry's SHA-1 (ignoring case), the key
        // on disk is taken as current and nothing is downloaded.
        if (license != null && StringHelpers.EqualsIgnoreCase(license.dvj(), keyFileInfo.Sha1))
        {
            return;
        }
        AppPath targetDir = AppPaths.ProgramFolder;
        if (ShouldSkipFile(keyFileInfo, targetDir))
        {
            return;
        }
        // A download is wanted when there is no license object, when dve() is true or when duy()
        // is false. Otherwise it is wanted only when dvh() is true and dvd() is earlier than the
        // entry's date.
        bool update = license == null || license.dve() || !license.duy();
        if (!update)
        {
            update = license.dvh() && license.dvd() < keyFileInfo.Date;
        }
        if (update)
        {
            try
            {
                DownloadFileTo(keyFileInfo, targetDir);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(167));
            }
        }
    }

    /// <summary>
    /// Decides whether a download should be skipped, checking in this order: a missing file is
    /// skipped only when the entry says OnlyIfPresent; a PresentSize of zero or more that differs
    /// from the file length skips; an unreadable file (empty hash) never skips; a hash equal to
    /// Sha1 skips because the file is already current; a PresentSha1 that differs from the hash
    /// skips. Any exception means download.
    /// </summary>
    private static bool ShouldSkipFile(FileUpdateInfo fileUpdateInfo, AppPath targetDir)
    {
        try
        {
            AppPath filePath = targetDir.Combine(fileUpdateInfo.LocalName);
            FileInfo existing = new FileInfo(AppPath.ToText(filePath));
            if (!existing.Exists)
            {
                return fileUpdateInfo.OnlyIfPresent;
            }
            // A PresentSize below zero turns this check off. For example, with PresentSize 1024
            // and an existing file of 2048 bytes, the method returns true and the file is left
            // alone.
            if (fileUpdateInfo.PresentSize >= 0L && fileUpdateInfo.PresentSize != existing.Length)
            {
                return true;
            }
            string hash = GetFileSha1(AppPath.ToText(filePath));
            // GetFileSha1 returns an empty string when the file cannot be read, and in that case
            // the file is replaced.
            if (StringHelpers.IsNullOrEmpty(hash))
            {
                return false;
            }
            if (StringHelpers.IsNotNullOrEmpty(fileUpdateInfo.Sha1) && hash.Equals(fileUpdateInfo.Sha1, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (StringHelpers.IsNotNullOrEmpty(fileUpdateInfo.PresentSha1) && !hash.Equals(fileUpdateInfo.PresentSha1, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, Strings.eju(168));
            return false;
        }
    }

    /// <summary>
    /// Returns the local path when ShouldSkipFile says skip, even if no file exists there, and also
    /// after a successful write. Returns null when RequestFile rejects the response or the write
    /// fails. Existing files are overwritten by WriteAllBytes.
    /// </summary>
    private string DownloadFileTo(FileUpdateInfo fileUpdateInfo, AppPath targetDir)
    {
        // ShouldSkipFile runs again here even though UpdateKeyFile already called it, so every
        // caller gets the same rules.
        if (ShouldSkipFile(fileUpdateInfo, targetDir))
        {
            return AppPath.ToText(targetDir.Combine(fileUpdateInfo.LocalName));
        }
        try
        {
            DownloadResult result = RequestFile(fileUpdateInfo);
            if (result != null)
            {
                string filePath = AppPath.ToText(targetDir.Combine(fileUpdateInfo.LocalName));
                File.WriteAllBytes(filePath, result.Content);
                return filePath;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, Strings.eju(169));
        }
        return null;
    }

    /// <summary>
    /// Downloads only the language files that match the user's cultures, then handles the required
    /// data file. The required file is handled whether or not any language files were listed.
    /// </summary>
    private void UpdateLanguageFiles(UpdateInfo availableUpdateInfo)
    {
        FileUpdateInfo[] langFiles = availableUpdateInfo.Files
            .Where(f => !f.Delete && f.Name.EndsWith(".lng", StringComparison.OrdinalIgnoreCase))
            .ToArray();
        if (langFiles.Length != 0)
        {
            // Collects every name form of the formatting and UI cultures and their parents. For
            // de-AT this covers de-AT and then de; the loop stops when either culture reaches the
            // invariant culture, whose Name is empty, or after 10 levels. The invariant culture's
            // own names are never added.
            HashSet<string> languages = new HashSet<string> { AppConstants.DefaultLanguage };
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo uiCulture = CultureInfo.CurrentUICulture;
            int depth = 10;
            do
            {
                languages.Add(culture.EnglishName);
                languages.Add(culture.ThreeLetterISOLanguageName);
                languages.Add(culture.ThreeLetterWindowsLanguageName);
                languages.Add(culture.Name);
                languages.Add(culture.NativeName);
                languages.Add(culture.TwoLetterISOLanguageName);
                languages.Add(uiCulture.EnglishName);
                languages.Add(uiCulture.ThreeLetterISOLanguageName);
                languages.Add(uiCulture.ThreeLetterWindowsLanguageName);
                languages.Add(uiCulture.Name);
                languages.Add(uiCulture.NativeName);
                languages.Add(uiCulture.TwoLetterISOLanguageName);
                culture = culture.Parent;
                uiCulture = uiCulture.Parent;
                depth--;
            } while (depth > 0 && StringHelpers.IsNotNullOrEmpty(culture.Name) && StringHelpers.IsNotNullOrEmpty(uiCulture.Name));

            // An entry matches when its base name contains any collected identifier or its
            // Language equals one. The test is a case-sensitive substring match, so a two-letter
            // code such as de also matches any base name containing those letters.
            FileUpdateInfo[] matchingFiles = langFiles
                .Select(f => new NamedFile<string, FileUpdateInfo>(Path.GetFileNameWithoutExtension(f.Name), f))
                .ToArray()
                .Where(l => languages.Any(x => l.Lang.Contains(x) || l.FileInfo.Language == x))
                .Select(l => l.FileInfo)
                .ToArray();
            foreach (FileUpdateInfo file in matchingFiles)
            {
                UpdateLanguageFile(file);
            }
        }
        FileUpdateInfo requiredFile = availableUpdateInfo.Files.FirstOrDefault(f => !f.Delete && f.Name.EndsWith(AppConstants.RequiredDataFileName, StringComparison.OrdinalIgnoreCase));
        UpdateRequiredFile(requiredFile);
    }

    /// <summary>
    /// Returns null for text that is not a valid version, which makes later comparisons against it
    /// false.
    /// </summary>
    private static Version ParseVersion(string versionStr)
    {
        Version.TryParse(versionStr, out Version version);
        return version;
    }

    /// <summary>
    /// Skips the download when the current required file exists and is at least as new (UTC write
    /// time) as the entry's date. The return value is not used by UpdateLanguageFiles.
    /// </summary>
    private bool UpdateRequiredFile(FileUpdateInfo fileUpdateInfo)
    {
        if (fileUpdateInfo == null)
        {
            return false;
        }
        Logger.Info(Strings.eju(170) + fileUpdateInfo.Name);
        FileInfo current = AppConstants.RequiredDataFile;
        if (current != null && current.Exists && current.LastWriteTimeUtc >= fileUpdateInfo.Date)
        {
            Logger.Info(string.Format(Strings.eju(171), fileUpdateInfo.Name, current.LastWriteTimeUtc, fileUpdateInfo.Date));
            return false;
        }
        AppPath targetDir = AppPaths.ProgramFolder;
        // The data folder is used only when it is writable, the program runs from it, and the
        // entry targets Data or Any. Otherwise the file goes to the program folder.
        if (CanWriteToDataFolder() && AppPaths.RunsFromDataFolder())
        {
            if (fileUpdateInfo.Target == FileUpdateInfo.FileTargetKind.Data || fileUpdateInfo.Target == FileUpdateInfo.FileTargetKind.Any)
            {
                targetDir = Folders.DataFolder;
            }
        }
        Logger.Info(string.Format(Strings.eju(172), targetDir));
        try
        {
            DownloadFileTo(fileUpdateInfo, targetDir);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(173));
        }
        return true;
    }

    /// <summary>
    /// Downloads when the language is not installed, has no version, has a lower version than the
    /// entry, or was written before the entry's date. If the entry's version does not parse,
    /// ParseVersion gives null and the version test alone never triggers, but the date test still
    /// can. Returns true only after a download attempt.
    /// </summary>
    private bool UpdateLanguageFile(FileUpdateInfo fileUpdateInfo)
    {
        InstalledVersion installed = AppConstants.GetInstalledLanguage(Path.GetFileNameWithoutExtension(fileUpdateInfo.Name));
        if (installed?.Version == null || installed.Version < ParseVersion(fileUpdateInfo.Version) || installed.LastWriteTimeUtc < fileUpdateInfo.Date)
        {
            AppPath targetDir = AppPaths.ProgramFolder;
            if (CanWriteToDataFolder() && AppPaths.RunsFromDataFolder())
            {
                if (fileUpdateInfo.Target == FileUpdateInfo.FileTargetKind.Data || fileUpdateInfo.Target == FileUpdateInfo.FileTargetKind.Any)
                {
                    targetDir = Folders.DataFolder;
                }
            }
            try
            {
                DownloadFileTo(fileUpdateInfo, targetDir);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(173));
            }
        }
        return false;
    }

    /// <summary>
    /// Handles every non-deleted entry that is not a key, language or required data file. Such
    /// entries were already handled by the steps above, and excluding them here keeps them from
    /// being downloaded twice.
    /// </summary>
    private void UpdateOtherFiles(UpdateInfo availableUpdateInfo)
    {
        FileUpdateInfo[] otherFiles = availableUpdateInfo.Files
            .Where(f => !f.Delete)
            .Where(f => !f.Name.EndsWith(".key", StringComparison.OrdinalIgnoreCase))
            .Where(f => !f.Name.EndsWith(".lng", StringComparison.OrdinalIgnoreCase))
            .Where(f => !f.Name.EndsWith(AppConstants.RequiredDataFileName, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        foreach (FileUpdateInfo file in otherFiles)
        {
            AppPath targetDir = AppPaths.ProgramFolder;
            // Data-targeted files are dropped when the data folder is not writable. Entries
            // targeting Any or Application always go to the program folder.
            if (file.Target == FileUpdateInfo.FileTargetKind.Data)
            {
                if (!CanWriteToDataFolder())
                {
                    continue;
                }
                targetDir = Folders.DataFolder;
            }
            DownloadFileTo(file, targetDir);
        }
    }

    /// <summary>
    /// Installs only when a package is listed, its version parses and is above the running version,
    /// the entry allows it, and the data folder is writable. An unparsable version makes the
    /// comparison false, so nothing is installed.
    /// </summary>
    private void UpdateInstallPackage(UpdateInfo availableUpdateInfo)
    {
        if (availableUpdateInfo.InstallPackage != null && ParseVersion(availableUpdateInfo.InstallPackage.Version) > Folders.ProgramVersion && availableUpdateInfo.InstallPackage.CanInstall)
        {
            if (!CanWriteToDataFolder())
            {
                return;
            }
            try
            {
                // Downloads into a per-version subfolder of the local updates folder, unpacks it
                // into the data folder, then removes that subfolder.
                AppPath updatesDir = AppPath.LocalFolder().Combine(Strings.eju(174));
                AppPath versionDir = updatesDir.Combine(availableUpdateInfo.InstallPackage.Version);
                Directory.CreateDirectory(AppPath.ToText(versionDir));
                string package = DownloadFileTo(availableUpdateInfo.InstallPackage, versionDir);
                ExtractZipPackage(package);
                if (Directory.Exists(AppPath.ToText(versionDir)))
                {
                    Directory.Delete(AppPath.ToText(versionDir), true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(175));
            }
        }
    }

    /// <summary>
    /// Posts the entry's identifiers and accepts the reply only when the byte count equals Size, a
    /// file name header is present, and the SHA-1 of the bytes matches the entry (ignoring case).
    /// Any mismatch or network error gives null, so nothing partial or altered is written.
    /// </summary>
    private DownloadResult RequestFile(FileUpdateInfo fileUpdateInfo)
    {
        if (fileUpdateInfo == null)
        {
            return null;
        }
        NameValueCollection postParams = new NameValueCollection
        {
            [Strings.eju(176)] = GetAssemblyGuid(),
            [Strings.eju(125)] = fileUpdateInfo.Name,
            [Strings.eju(130)] = fileUpdateInfo.Sha1,
            [Strings.eju(128)] = fileUpdateInfo.Version,
            [Strings.eju(177)] = fileUpdateInfo.Id
        };
        string url = CombineUriString(ServerUrl, mFileRequestPath);
        try
        {
            DownloadResult result = PostForFile(url, postParams);
            if (result.Content != null && result.Content.Length == fileUpdateInfo.Size && StringHelpers.IsNotNullOrEmpty(result.FileName)
                && StringHelpers.EqualsIgnoreCase(GetSha1Hash(result.Content), fileUpdateInfo.Sha1))
            {
                return new DownloadResult(result.Content, result.FileName ?? fileUpdateInfo.Name);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(178));
        }
        return null;
    }

    /// <summary>
    /// A null tag marks an automatic check, in which a version the user chose to skip is not
    /// offered. The reply format is picked by its leading text.
    /// </summary>
    private void processHistory(string text, object tag)
    {
        bool autoCheckForUpdate = tag == null;
        try
        {
            if (text.StartsWith(Strings.eju(179), StringComparison.Ordinal))
            {
                ParseBracketHistory(text, autoCheckForUpdate);
            }
            else
            {
                ParseTextHistory(text, autoCheckForUpdate);
            }
            // When no newer version is known, any leftover downloaded packages are removed. A
            // failed delete is only a warning.
            if (NewVersion == null)
            {
                string updatesDir = AppPath.ToText(AppPath.LocalFolder().Combine(Strings.eju(174)));
                if (Directory.Exists(updatesDir))
                {
                    try
                    {
                        Directory.Delete(updatesDir, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(Strings.eju(11) + ex.Message);
                    }
                }
            }
            // Records the check time in local time, whether or not an update was found, but not
            // when parsing throws.
            AppPaths.lwo.LastHistoryCheck = DateTime.Now;
        }
        catch (Exception ex)
        {
            Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(180));
        }
    }

    /// <summary>
    /// Reads a line-based history listed newest first. Parsing starts at the first heading line
    /// whose version is above the running assembly version and collects every line from there on as
    /// release notes. It stops at the first heading at or below the current version, so older
    /// entries are never read.
    /// </summary>
    private void ParseTextHistory(string text, bool autoCheckForUpdate)
    {
        Version newVersion = null;
        string newVersionText = null;
        Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        List<string> notes = new List<string>();
        string versionPrefix = Strings.eju(128);
        // The heading prefix is swapped when this marker occurs anywhere in the text.
        if (text.Contains(Strings.eju(181)))
        {
            versionPrefix = Strings.eju(182);
        }
        if (StringHelpers.IsNotNullOrEmpty(text))
        {
            string[] lines = text.Split(new[] { Strings.eju(183), "\n" }, StringSplitOptions.None);
            char[] separators = { ' ' };
            foreach (string line in lines)
            {
                if (line.StartsWith(versionPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    // A heading needs at least three space-separated parts, with a dot in the
                    // second. For example, prefix 2.4.1 (notes) yields 2.4.1 as the version text.
                    if (parts.Length > 2 && parts[1].Contains("."))
                    {
                        try
                        {
                            Version version = VersionParser.Parse(parts[1]);
                            if (version != null && version <= currentVersion)
                            {
                                // Reaching a heading that is not newer ends parsing, which also
                                // ends the release notes.
                                break;
                            }
                            if (newVersion == null)
                            {
                                // In automatic mode, if the newest version equals the skipped one,
                                // parsing stops before anything is recorded, so no update is
                                // reported at all.
                                if (autoCheckForUpdate && VersionParser.ToText(version) == AppPaths.lwo.SkippedVersion)
                                {
                                    break;
                                }
                                newVersionText = parts[1];
                                newVersion = version;
                                // A heading ending in a brace gets its last token added to the
                                // display text. For example, version text 2.4 with last token {5}
                                // becomes 2.4.{5}.
                                if (line.EndsWith("}"))
                                {
                                    newVersionText = string.Concat(newVersionText, ".", parts.Last());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(string.Concat(Strings.eju(11), ex.Message, Strings.eju(184)));
                        }
                    }
                }
                // Every line from the first newer heading onward, including that heading and later
                // newer headings, is added to the notes after trimming.
                if (newVersion != null)
                {
                    notes.Add(line.Trim());
                }
            }
        }
        // The results are assigned together, only when a newer version was found.
        if (newVersion != null)
        {
            ReleaseNotes = notes;
            NewVersion = newVersion;
            NewVersionText = newVersionText;
        }
    }

    /// <summary>
    /// Reads a single bracketed version that starts after a marker, which must not be at index 0.
    /// The whole text becomes the one release note. NewVersionText is not set here, so an earlier
    /// value remains.
    /// </summary>
    private void ParseBracketHistory(string text, bool autoCheckForUpdate)
    {
        Version newVersion = null;
        Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        List<string> notes = new List<string>();
        int start = text.IndexOf(Strings.eju(185), StringComparison.Ordinal);
        if (start > 0)
        {
            int end;
            // The version text runs from the end of the marker to the next closing bracket.
            if ((end = text.IndexOf("]", start + Strings.eju(185).Length, StringComparison.Ordinal)) > 0)
            {
                try
                {
                    start += Strings.eju(185).Length;
                    Version version = VersionParser.Parse(text.Substring(start, end - start));
                    if (version != null && version > currentVersion)
                    {
                        // The skipped version is ignored only in automatic mode. A manual check
                        // (non-null tag) offers it anyway.
                        if (!autoCheckForUpdate || VersionParser.ToText(version) != AppPaths.lwo.SkippedVersion)
                        {
                            newVersion = version;
                            notes.Add(text);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Concat(Strings.eju(11), ex.Message, Strings.eju(186)));
                }
            }
        }
        if (newVersion != null)
        {
            ReleaseNotes = notes;
            NewVersion = newVersion;
        }
    }

    /// <summary>
    /// Looks for an already downloaded package for NewVersion in the updates subfolder named by
    /// VersionParser.ToText, accepting the first file with either of two endings. The order of
    /// Directory.GetFiles is not specified, so when several match, any of them may be chosen.
    /// </summary>
    public bool TryFindDownloadedPackage()
    {
        if (NewVersion == null)
        {
            return false;
        }
        string updatesDir = AppPath.ToText(AppPath.LocalFolder().Combine(Strings.eju(174)));
        if (!Directory.Exists(updatesDir))
        {
            return false;
        }
        string[] versionDirs = Directory.GetDirectories(updatesDir);
        string versionName = VersionParser.ToText(NewVersion);
        string versionDir = versionDirs.FirstOrDefault(dir => Path.GetFileName(dir) == versionName);
        if (versionDir == null)
        {
            return false;
        }
        foreach (string file in Directory.GetFiles(versionDir))
        {
            if (file.EndsWith(Strings.eju(152), StringComparison.OrdinalIgnoreCase) || file.EndsWith(Strings.eju(150), StringComparison.OrdinalIgnoreCase))
            {
                DownloadedFilePath = file;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks the zip-style package only when the compression assembly loads, the program runs from
    /// the data folder, and that folder is writable. The URL is formatted from the server URL,
    /// package type, product name and runtime version. The download then runs in the background.
    /// </summary>
    public void DownloadNewVersion()
    {
        string packageType = Strings.eju(187);
        if (IsZipSupported() && AppPaths.RunsFromDataFolder() && CanWriteToDataFolder())
        {
            packageType = Strings.eju(23);
        }
        string url = string.Format(Strings.eju(188), mServerUrl, packageType, ProductInfo.ProductName, Environment.Version);
        ThreadRunner.Start(() =>
        {
            try
            {
                DownloadResult result = DownloadFile(url);
                if (result.Content != null)
                {
                    SaveDownloadedPackage(result.Content, result.FileName);
                }
            }
            catch (WebException webEx)
            {
                Logger.Error("WebExcept " + webEx.Message + " by downloading of the new version");
                // Only a WebException reports failure through SaveCompleted. Other exceptions are
                // logged with no event, and a null body raises no event either.
                SaveCompleted?.Invoke(false);
            }
            catch (Exception ex)
            {
                Logger.Error("Error " + ex.Message + " by downloading of the new version");
            }
        });
    }

    /// <summary>
    /// Stores the package under the updates folder, in a subfolder for NewVersion when it is known.
    /// A null body or an empty file name returns without raising SaveCompleted. Otherwise
    /// SaveCompleted always fires with the outcome.
    /// </summary>
    private void SaveDownloadedPackage(byte[] binaryData, string filename)
    {
        if (binaryData == null)
        {
            return;
        }
        AppPath targetDir = AppPath.LocalFolder().Combine(Strings.eju(174));
        if (!StringHelpers.IsNullOrEmpty(filename))
        {
            // Keeps only the last path segment of the server's name, so a name such as
            // a/b/setup.exe is saved as setup.exe inside the target folder.
            filename = Path.GetFileName(filename.Replace('/', Path.DirectorySeparatorChar));
        }
        if (StringHelpers.IsNullOrEmpty(filename))
        {
            return;
        }
        bool saved = false;
        try
        {
            if (NewVersion != null)
            {
                targetDir = targetDir.Combine(VersionParser.ToText(NewVersion));
            }
            Directory.CreateDirectory(AppPath.ToText(targetDir));
            string filePath = AppPath.ToText(targetDir.Combine(filename));
            int index = 2;
            // An existing file is deleted first. If deletion throws IOException, the name gets a
            // numbered suffix starting at 2 and rising until a free or deletable name is found.
            // Any other exception type leaves the loop and ends with saved false.
            while (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (IOException)
                {
                    string numberedName = Path.GetFileNameWithoutExtension(filename) + Strings.eju(189)
                        + index.ToString(CultureInfo.InvariantCulture) + "]" + Path.GetExtension(filename);
                    filePath = AppPath.ToText(targetDir.Combine(numberedName));
                    index++;
                }
            }
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(binaryData, 0, binaryData.Length);
                saved = true;
                DownloadedFilePath = filePath;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(190));
        }
        SaveCompleted?.Invoke(saved);
    }

    /// <summary>
    /// Probes once by creating a randomly named file in the data folder with DeleteOnClose, so no
    /// file stays behind. The flag is set to false before the probe, so any failure is cached as
    /// not writable and the probe is never repeated in this process.
    /// </summary>
    public static bool CanWriteToDataFolder()
    {
        if (mCanWriteToDataFolder.HasValue)
        {
            return mCanWriteToDataFolder.Value;
        }
        mCanWriteToDataFolder = false;
        try
        {
            AppPath dataFolder = Folders.DataFolder;
            using (new FileStream(AppPath.ToText(dataFolder.Combine(Guid.NewGuid().ToString())), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8, FileOptions.DeleteOnClose))
            {
            }
            mCanWriteToDataFolder = true;
            return true;
        }
        catch (Exception ex)
        {
            Logger.Info(Strings.eju(11) + ex.Message + Strings.eju(191));
        }
        return false;
    }

    /// <summary>
    /// Clears attributes on the folder, each file and, recursively, each subfolder so that
    /// read-only entries do not block a recursive delete. A failure on one item is logged and the
    /// walk continues, but a listing failure propagates to the caller.
    /// </summary>
    private static void ResetAttributes(DirectoryInfo dir)
    {
        if (dir != null && dir.Exists)
        {
            try
            {
                dir.Attributes = FileAttributes.Normal;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(Strings.eju(192), ex.Message, dir));
            }
            foreach (FileInfo file in dir.GetFiles())
            {
                try
                {
                    file.Attributes = FileAttributes.Normal;
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format(Strings.eju(193), ex.Message, file));
                }
            }
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                ResetAttributes(subDir);
            }
        }
    }

    /// <summary>
    /// Deletes the temp subfolder of the data folder only when the program runs from elsewhere and
    /// the folder is writable, and never when that subfolder is the program folder. All errors are
    /// ignored.
    /// </summary>
    public static void CleanupTempFolder()
    {
        try
        {
            if (!AppPaths.RunsFromDataFolder() && CanWriteToDataFolder())
            {
                AppPath tempFolder = Folders.DataFolder.Combine(Strings.eju(194));
                if (Directory.Exists(AppPath.ToText(tempFolder)) && !tempFolder.IsSamePath(AppPaths.ProgramFolder))
                {
                    Directory.Delete(AppPath.ToText(tempFolder), true);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Removes the backup folder, then deletes each path named in the list file, taken relative to
    /// the data folder, and finally the list file itself. Errors are logged, not thrown.
    /// </summary>
    public static void DeleteBackupFolder()
    {
        try
        {
            AppPath dataFolder = Folders.DataFolder;
            string backupFolder = AppPath.ToText(dataFolder.Combine(Strings.eju(195)));
            if (Directory.Exists(backupFolder))
            {
                ResetAttributes(new DirectoryInfo(backupFolder));
                Directory.Delete(backupFolder, true);
            }
            AppPath listFile = dataFolder.Combine(Strings.eju(196));
            if (!File.Exists(AppPath.ToText(listFile)))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(AppPath.ToText(listFile)))
            {
                FileCleaner.Delete(AppPath.ToText(dataFolder.Combine(line.Trim())));
            }
            FileCleaner.Delete(AppPath.ToText(listFile));
        }
        catch (Exception ex)
        {
            Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(197));
        }
    }

    /// <summary>
    /// Returns false without doing anything unless the path has the expected package ending and the
    /// data folder is writable. The whole data folder is moved aside first. Entries are then
    /// written into the now empty folder, and backed-up items the package did not supply are moved
    /// back. On an error, the backup overwrites everything that was extracted.
    /// </summary>
    public bool ExtractZipPackage(string zipPackage)
    {
        bool extracted = false;
        if (!zipPackage.EndsWith(Strings.eju(150), StringComparison.OrdinalIgnoreCase))
        {
            return extracted;
        }
        if (!CanWriteToDataFolder())
        {
            return false;
        }
        try
        {
            string dataFolder = AppPath.ToText(Folders.DataFolder);
            string dataRoot = Path.GetFullPath(dataFolder);
            // The trailing separator keeps the prefix test below from accepting a sibling folder
            // whose name merely starts with the data folder's name.
            if (!dataRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                dataRoot += Path.DirectorySeparatorChar;
            }
            if (BackupDataFolder())
            {
                using (ZipPackage package = new ZipPackage(zipPackage))
                {
                    foreach (ZipArchiveEntry entry in package.Entries)
                    {
                        // Each entry's full path is resolved first. An entry such as ../x.dll
                        // resolves outside the data folder and is logged and skipped.
                        string targetPath = Path.GetFullPath(Path.Combine(dataFolder, entry.FullName));
                        if (!targetPath.StartsWith(dataRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Error(Strings.eju(11) + entry.FullName + Strings.eju(198));
                            continue;
                        }
                        using (Stream entryStream = entry.Open())
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                            using (FileStream target = File.Create(targetPath))
                            {
                                entryStream.CopyTo(target);
                            }
                            // Keeps the archive's timestamps so later date checks, such as the one
                            // in UpdateRequiredFile, compare against the packaged dates.
                            File.SetLastWriteTimeUtc(targetPath, entry.LastWriteTime.UtcDateTime);
                        }
                    }
                }
                extracted = true;
                // Moves back only backed-up items that the package did not supply, merging into
                // existing subfolders, so packaged files win.
                RestoreBackup(true);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, Strings.eju(198));
            OnErrorOccurred(ex.Message);
            // Moves every backed-up item back, replacing what extraction wrote.
            RestoreBackup(false);
        }
        if (extracted)
        {
            try
            {
                // Deletes the whole folder that holds the package, not just the package file,
                // after clearing attributes that could block the delete.
                string packageDir = StringHelpers.EmptyIfNull(Path.GetDirectoryName(zipPackage));
                ResetAttributes(new DirectoryInfo(packageDir));
                Directory.Delete(packageDir, true);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(199) + zipPackage);
            }
        }
        return extracted;
    }

    /// <summary>
    /// Clears any previous backup, then moves every top-level file and folder of the data folder
    /// except the backup folder into it. Returns false without moving anything when the backup
    /// folder still has content after the clear. On failure it restores whatever was already moved.
    /// </summary>
    private bool BackupDataFolder()
    {
        try
        {
            AppPath dataFolder = Folders.DataFolder;
            AppPath backupFolder = dataFolder.Combine(Strings.eju(195));
            DeleteBackupFolder();
            // A backup folder that survived DeleteBackupFolder with content in it is treated as a
            // failed clear, and nothing is moved.
            if (!Directory.Exists(AppPath.ToText(backupFolder)) || Directory.GetFileSystemEntries(AppPath.ToText(backupFolder)).Length == 0)
            {
                Directory.CreateDirectory(AppPath.ToText(backupFolder));
                string[] files = Directory.GetFiles(AppPath.ToText(dataFolder));
                string[] dirs = Directory.GetDirectories(AppPath.ToText(dataFolder));
                foreach (string file in files)
                {
                    AppPath source = AppPath.Create(file);
                    AppPath target = backupFolder.Combine(AppPath.ToText(source.GetName()));
                    File.Move(AppPath.ToText(source), AppPath.ToText(target));
                }
                foreach (string dir in dirs.Where(dir => dir != AppPath.ToText(backupFolder)))
                {
                    AppPath source = AppPath.Create(dir);
                    AppPath target = backupFolder.Combine(AppPath.ToText(source.GetName()));
                    Directory.Move(AppPath.ToText(source), AppPath.ToText(target));
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            OnErrorOccurred(ex.Message);
            RestoreBackup(false);
        }
        return false;
    }

    private void RestoreBackup(bool nonExistingFilesOnly)
    {
        try
        {
            AppPath dataFolder = Folders.DataFolder;
            string backupFolder = AppPath.ToText(dataFolder.Combine(Strings.eju(195)));
            RestoreFolder(dataFolder, backupFolder, nonExistingFilesOnly);
        }
        catch (Exception ex)
        {
            OnErrorOccurred(ex.Message);
        }
    }

    /// <summary>
    /// Moves items from the backup back into the target. When nonExistingFilesOnly is true,
    /// existing files are kept and existing folders are merged recursively. When it is false,
    /// existing items are deleted and replaced. Because items are moved, only the skipped ones
    /// remain in the backup. An error stops the current folder level and raises ErrorOccurred.
    /// </summary>
    private void RestoreFolder(AppPath restoreFolder, string backupFolder, bool nonExistingFilesOnly)
    {
        try
        {
            string[] files = Directory.GetFiles(backupFolder);
            string[] dirs = Directory.GetDirectories(backupFolder);
            foreach (string file in files)
            {
                AppPath source = AppPath.Create(file);
                AppPath target = restoreFolder.Combine(AppPath.ToText(source.GetName()));
                if (File.Exists(AppPath.ToText(target)))
                {
                    if (nonExistingFilesOnly)
                    {
                        continue;
                    }
                    File.Delete(AppPath.ToText(target));
                }
                File.Move(AppPath.ToText(source), AppPath.ToText(target));
            }
            foreach (string dir in dirs)
            {
                AppPath source = AppPath.Create(dir);
                AppPath target = restoreFolder.Combine(AppPath.ToText(source.GetName()));
                if (Directory.Exists(AppPath.ToText(target)))
                {
                    if (nonExistingFilesOnly)
                    {
                        RestoreFolder(target, AppPath.ToText(source), true);
                        continue;
                    }
                    Directory.Delete(AppPath.ToText(target), true);
                }
                Directory.Move(AppPath.ToText(source), AppPath.ToText(target));
            }
        }
        catch (Exception ex)
        {
            OnErrorOccurred(ex.Message);
        }
    }

    /// <summary>
    /// Reports whether System.IO.Compression is available. The type reference sits in a separate
    /// method, so a missing assembly shows up as FileNotFoundException at this call, where it is
    /// caught.
    /// </summary>
    private static bool IsZipSupported()
    {
        try
        {
            GetZipArchiveType();
            return true;
        }
        catch (FileNotFoundException)
        {
            return false;
        }
    }

    internal static Type GetZipArchiveType()
    {
        return ZipArchiveMode.Create.GetType();
    }

    private IEnumerable<string> guidFilesToSave
    {
        get { return mGuidFilesToSave; }
        set { mGuidFilesToSave = value; }
    }

    /// <summary>
    /// Writes to the scheduled files if processGuidList scheduled any. Otherwise it writes to the
    /// standard GUID path unless that path is the one a fast load came from.
    /// </summary>
    public void SaveGuidList()
    {
        if (guidFilesToSave == null && loadedGuidFile != AppPaths.GuidFilePath())
        {
            guidFilesToSave = new[] { AppPaths.GuidFilePath() };
        }
        if (guidFilesToSave != null)
        {
            writeGuidFiles(guidFilesToSave);
        }
    }

    /// <summary>
    /// Serializes the selected GUIDs as consecutive 16-byte blocks and writes the same bytes to
    /// each listed file. Nothing is written when the dictionary is null or empty. A file is written
    /// only if it exists or its name ends with the plain GUID file name. Other names get the data
    /// in the suffixed target instead of the main file.
    /// </summary>
    private void writeGuidFiles(IEnumerable<string> filesList)
    {
        if (mSelectedGuids != null && mSelectedGuids.Count > 0)
        {
            MemoryStream guidStream = new MemoryStream();
            foreach (var guidBytes in mSelectedGuids.Where(item => item.Value).Select(guid => guid.Key.ToByteArray()))
            {
                guidStream.Write(guidBytes, 0, guidBytes.Length);
            }
            // Declared outside the loop, so a new file takes the time kept from the last existing
            // file handled before it, or DateTime's default when there was none.
            var lastWriteTime = new DateTime();
            foreach (string fileName in filesList)
            {
                if (File.Exists(fileName) || fileName.EndsWith(mGuidFileName))
                {
                    try
                    {
                        string targetFile = fileName;
                        if (!fileName.EndsWith(mGuidFileName))
                        {
                            targetFile = fileName + mGuidStreamSuffix;
                        }
                        var isNewFile = true;
                        if (File.Exists(fileName))
                        {
                            // The host file's write time is read before writing and set back
                            // afterwards, so storing the list does not change the visible
                            // modification time.
                            lastWriteTime = File.GetLastWriteTimeUtc(fileName);
                            isNewFile = false;
                        }
                        using (var fileStream = SafeFile.Open(targetFile, FileMode.OpenOrCreate,
                            FileAccess.ReadWrite, FileShare.Read))
                        {
                            if (fileStream.Length > 0)
                            {
                                // Any old content is removed so a shorter list leaves no stale
                                // GUIDs behind.
                                fileStream.SetLength(0);
                            }
                            guidStream.WriteTo(fileStream);
                        }
                        File.SetLastWriteTimeUtc(fileName, lastWriteTime);
                        if (isNewFile)
                        {
                            File.SetCreationTimeUtc(fileName, lastWriteTime);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(200));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads 16-byte GUID blocks from each candidate location in the order GetGuidFileLocations
    /// gives and marks each GUID selected. Trailing bytes shorter than 16 are ignored. With fast
    /// set, it stops after the first file once a dictionary exists and records that file. Otherwise
    /// every file adds to the same dictionary.
    /// </summary>
    public void LoadGuidsFromFiles(bool fast)
    {
        var guidBytes = new byte[16];
        foreach (string filename in GetGuidFileLocations())
        {
            if (File.Exists(filename))
            {
                try
                {
                    string streamSuffix = "";
                    if (!filename.EndsWith(mGuidFileName))
                    {
                        // For a host file other than the plain GUID file, the data lives in the
                        // stream whose name ends with the suffix. A file that reports only one
                        // stream has no such data and is skipped.
                        List<string> streamNames = GuidFileReader.GetStreamNames(filename);
                        if (streamNames.Count == 1)
                        {
                            continue;
                        }
                        streamSuffix = StringHelpers.EmptyIfNull(streamNames.FirstOrDefault(name => name.EndsWith(mGuidStreamSuffix)));
                        if (StringHelpers.IsNullOrEmpty(streamSuffix))
                        {
                            continue;
                        }
                    }
                    using (var fs = SafeFile.Open(filename + streamSuffix, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        while (fs.Read(guidBytes, 0, guidBytes.Length) == guidBytes.Length)
                        {
                            var guid = new Guid(guidBytes);
                            if (mSelectedGuids == null)
                            {
                                mSelectedGuids = new Dictionary<Guid, bool>();
                            }
                            mSelectedGuids[guid] = true;
                        }
                    }

                    if (fast && mSelectedGuids != null)
                    {
                        loadedGuidFile = filename;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(201));
                }
            }
        }
    }

    /// <summary>
    /// Returns a copy of the selected GUIDs, so callers can iterate while the dictionary is
    /// replaced on the dispatcher.
    /// </summary>
    public IEnumerable<Guid> GetSelectedGuids()
    {
        if (mSelectedGuids != null && mSelectedGuids.Count > 0)
        {
            return mSelectedGuids.Where(item => item.Value).Select(item => item.Key).ToList();
        }
        return Enumerable.Empty<Guid>();
    }

    /// <summary>
    /// The order sets the search priority for fast loading: the standard path, data-folder matches
    /// for the first pattern, all files in the GUID lists folder, two more patterns, a common
    /// application data path, and the local folder file. If a step throws, the locations gathered
    /// so far are returned.
    /// </summary>
    private IEnumerable<string> GetGuidFileLocations()
    {
        var locations = new List<string>();
        try
        {
            locations.Add(AppPaths.GuidFilePath());

            string dataFolder = AppPath.ToText(Folders.DataFolder);
            locations.AddRange(FileSearch.GetFiles(dataFolder, Strings.eju(202)));
            locations.AddRange(FileSearch.GetAllFiles(Path.Combine(dataFolder, AppConstants.GuidListsFolder)));
            locations.AddRange(FileSearch.GetFiles(dataFolder, Strings.eju(203)));
            locations.AddRange(FileSearch.GetFiles(dataFolder, Strings.eju(204)));
            locations.Add(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Strings.eju(205)));
            locations.Add(AppPath.ToText(AppPath.LocalFolder().Combine(mGuidFileName)));
        }
        catch (Exception ex)
        {
            Logger.Error(Strings.eju(11) + ex.Message + Strings.eju(206));
        }
        return locations;
    }

    /// <summary>
    /// Accepts the server list only when it starts with the expected header. Trimmed lines of at
    /// least 32 characters (the length of a GUID without hyphens) are parsed, a bad line is logged
    /// and skipped, and duplicates collapse into one key.
    /// </summary>
    private void processGuidList(string text)
    {
        if (text == null)
        {
            return;
        }
        try
        {
            if (!text.StartsWith(mGuidListHeader))
            {
                return;
            }
            string[] lines = text.Split(new[] { Strings.eju(183), "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<Guid, bool> guids = new Dictionary<Guid, bool>();
            foreach (string line in lines.Select(s => s.Trim()).Where(s => s.Length >= 32))
            {
                try
                {
                    Guid guid = new Guid(line);
                    guids[guid] = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Concat(Strings.eju(11), ex.Message, Strings.eju(207)));
                }
            }
            bool changed = false;
            if (selectedGuids != null)
            {
                // A change is detected only when a previous list existed: a different count or any
                // new GUID missing from it. For example, old {A, B} and new {A, C} count as
                // changed because C is new. A first load never schedules a save.
                changed = selectedGuids.Count != guids.Count || guids.Keys.Any(guid => !selectedGuids.ContainsKey(guid));
            }
            selectedGuids = guids;
            if (changed)
            {
                // Schedules a write to every known location. writeGuidFiles later skips locations
                // that neither exist nor end with the plain GUID file name.
                guidFilesToSave = GetGuidFileLocations();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(string.Concat(Strings.eju(11), ex.Message, Strings.eju(207)));
        }
    }

    /// <summary>
    /// Posts the report with both culture names synchronously and returns the decoded reply. A
    /// network failure throws to the caller.
    /// </summary>
    public static string SendErrorReport(string errorReport)
    {
        var postParams = new NameValueCollection
        {
            { Strings.eju(208), errorReport },
            { Strings.eju(209), CultureInfo.CurrentCulture.ToString() },
            { Strings.eju(210), CultureInfo.CurrentUICulture.ToString() },
        };

        return PostAndDecode(CombineUriString(mServerUrl, mErrorReportPath), postParams);
    }

    /// <summary>
    /// Logs at fatal level through Logger.ikd when LicenseChecker.asc() returns false, and logs any
    /// exception from that call instead of throwing it.
    /// </summary>
    public static bool InitializeLicense()
    {
        try
        {
            if (!(licenseInitialized = LicenseChecker.asc()))
            {
                Logger.ikd.Fatal(Strings.eju(211));
            }
        }
        catch (Exception ex)
        {
            Logger.Error(Strings.eju(212) + ex.Message);
        }
        licenseInitialized = true;
        return licenseInitialized;
    }

    private void OnErrorOccurred(string message)
    {
        ErrorOccurred?.Invoke(message);
    }

    /// <summary>
    /// Synchronous; WebClient throws WebException on HTTP or network failure.
    /// </summary>
    public static string DownloadString(string uri)
    {
        using (var wc = new WebClient())
        {
            return wc.DownloadString(uri);
        }
    }

    /// <summary>
    /// Takes the file name from the filename= part of one response header. For example, attachment;
    /// filename=setup.zip gives setup.zip. The name is null when the header or that part is
    /// missing.
    /// </summary>
    public static DownloadResult DownloadFile(string uri)
    {
        using (var wc = new WebClient())
        {
            byte[] data = wc.DownloadData(uri);

            WebHeaderCollection hdrs = wc.ResponseHeaders;
            string filename = null;
            if (hdrs != null)
                filename = StringHelpers.EmptyIfNull(hdrs.Get(Strings.eju(143)))
                    .Split(';').Select(s => s.Trim()).Where(s => s.StartsWith("filename="))
                    .Select(s => s.Replace("filename=", "")).FirstOrDefault();

            return new DownloadResult(data, filename);
        }
    }

    /// <summary>
    /// Posts the form fields and takes the file name from a separate response header. RequestFile
    /// rejects a reply without that name.
    /// </summary>
    public static DownloadResult PostForFile(string uri, NameValueCollection postParams)
    {
        using (var wc = new WebClient())
        {
            byte[] responseArray = wc.UploadValues(uri, postParams);
            WebHeaderCollection hdrs = wc.ResponseHeaders;
            string filename = null;
            if (hdrs != null)
                filename = hdrs.Get(Strings.eju(125));

            return new DownloadResult(responseArray, filename);
        }
    }

    /// <summary>
    /// A null field collection is replaced by an empty one so the post still goes out. The response
    /// headers are returned through the out parameter.
    /// </summary>
    public static byte[] PostValues(string uri, NameValueCollection pairs, out WebHeaderCollection responseHeaders)
    {
        if (pairs == null)
            pairs = new NameValueCollection();
        using (var wc = new WebClient())
        {
            byte[] responseArray = wc.UploadValues(uri, pairs);
            responseHeaders = wc.ResponseHeaders;
            return responseArray;
        }
    }

    /// <summary>
    /// Decodes the body only when the Content-Type header starts with the expected type, using its
    /// charset= part when present; for example text/plain; charset=utf-8 gives utf-8. Every other
    /// reply, including a missing header, comes back as an empty string.
    /// </summary>
    public static string PostAndDecode(string uri, NameValueCollection pairs)
    {
        WebHeaderCollection responseHeaders;
        byte[] responseArray = PostValues(uri, pairs, out responseHeaders);

        if (responseHeaders != null)
        {
            string contentType = StringHelpers.EmptyIfNull(responseHeaders[Strings.eju(213)]);
            if (contentType.StartsWith(Strings.eju(214)))
            {
                string charset = contentType.Split(';')
                    .Select(s => s.Trim())
                    .Where(s => s.StartsWith("charset="))
                    .Select(s => s.Replace("charset=", ""))
                    .FirstOrDefault();

                return GetResponseDataCharset(responseArray, charset);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// A missing charset falls back to a fixed encoding name. A name that Encoding.GetEncoding
    /// rejects with ArgumentException leaves UTF-8 in use.
    /// </summary>
    private static string GetResponseDataCharset(byte[] data, string charset)
    {
        if (data == null)
            return string.Empty;
        var encoding = Encoding.UTF8;
        try
        {
            encoding = Encoding.GetEncoding(charset ?? Strings.eju(148));
        }
        catch (ArgumentException)
        { }
        return encoding.GetString(data);
    }

    /// <summary>
    /// Uses standard relative URI resolution: a base path ending in a/b combined with c gives a/c,
    /// while a base ending in a/b/ gives a/b/c. An absolute second argument replaces the base.
    /// </summary>
    public static Uri CombineUri(string baseUri, string relativeOrAbsoluteUri)
    {
        return new Uri(new Uri(baseUri), relativeOrAbsoluteUri);
    }

    public static string CombineUriString(string baseUri, string relativeOrAbsoluteUri)
    {
        return new Uri(new Uri(baseUri), relativeOrAbsoluteUri).ToString();
    }

    /// <summary>
    /// Reads the GuidAttribute of the assembly that contains this class. Returns null when the
    /// attribute is absent, in which case the field is posted with a null value.
    /// </summary>
    private string GetAssemblyGuid()
    {
        var guidAttrib = (GuidAttribute)GetType().Assembly.GetCustomAttributes(typeof(GuidAttribute), true).FirstOrDefault();
        if (guidAttrib == null)
        {
            return null;
        }
        return StringHelpers.Trim(guidAttrib.Value);
    }

    /// <summary>
    /// Returns an empty string for a missing or unreadable file, and callers treat that as unknown
    /// content.
    /// </summary>
    private static string GetFileSha1(string fileName)
    {
        try
        {
            if (File.Exists(fileName))
            {
                return GetSha1Hash(File.ReadAllBytes(fileName));
            }
        }
        catch (Exception) { }

        return string.Empty;
    }

    /// <summary>
    /// Produces 40 uppercase hex digits without separators. Callers compare hashes ignoring case,
    /// so the server's letter case does not matter.
    /// </summary>
    internal static string GetSha1Hash(byte[] data)
    {
        if (data == null)
            return string.Empty;
        using (var sha1 = new SHA1CryptoServiceProvider())
        {
            return BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", "");
        }
    }

    /// <summary>
    /// Walks the elements of AppPaths.lwo.bzb and sets bzc from a comparison of derived numbers
    /// with fixed constants. tmpId records how far the text check got (1 start, 2 marker found, 3
    /// enough characters, 4 parsed, 0 matched) and tmpSt records the reflection fallback steps.
    /// Neither is reset between elements, so the last element examined decides what is reported.
    /// </summary>
    public static void VerifyLicenseKey()
    {
        int tmpId = 1;
        int tmpSt = 0;
        Exception tmpEx = null;
        string tmpStr = null;
        try
        {
            foreach (object element in AppPaths.lwo.bzb)
            {
                if (element != null)
                {
                    tmpStr = element.ToString();
                    string hsprefgui = Encoding.ASCII.GetString(Convert.FromBase64String(Strings.eju(215)));

                    int tmpInd = tmpStr.IndexOf(hsprefgui, StringComparison.Ordinal);
                    // The marker must appear after index 0, and the 16 characters following it are
                    // read as a hexadecimal 64-bit number.
                    if (tmpInd > 0)
                    {
                        tmpId = 2;
                        if (tmpStr.Length >= (tmpInd + hsprefgui.Length + 16))
                        {
                            tmpId = 3;
                            if (ulong.TryParse(tmpStr.Substring(
                                tmpInd + hsprefgui.Length, 16), NumberStyles.HexNumber,
                                CultureInfo.InvariantCulture, out var result))
                            {
                                tmpId = 4;
                                AppPaths.lwo.bzc =
                                    (result ^ 0xFFFFFFFFFFFFFFFE) == 10393885954458269165;
                                if (AppPaths.lwo.bzc)
                                {
                                    tmpId = 0;
                                }
                            }
                        }
                        // When the text check did not match, the fallback calls a public instance
                        // method by name through reflection and compares the first 8 bytes it
                        // returns as a UInt64.
                        if (tmpId > 0)
                        {
                            try
                            {
                                tmpSt = 1;
                                Type elementType = element.GetType();
                                tmpSt = 2;
                                var rawData = elementType.InvokeMember(Strings.eju(216),
                                    BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
                                    null, element, null) as byte[];
                                if (rawData != null)
                                {
                                    tmpSt = 3;
                                    AppPaths.lwo.bzc = (
                                        BitConverter.ToUInt64(rawData, 0)
                                        ^ 0xFFFFFFFFFFFFFFFE) == 17020625640224734865;
                                }
                            }
                            catch (Exception ex)
                            {
                                tmpEx = ex;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            tmpEx = ex;
        }

        // When no check succeeded, two diagnostic texts are built from the step counters, the last
        // exception and the last element text. SendPendingErrorReport sends bzf later.
        if (!AppPaths.lwo.bzc)
        {
            AppPaths.lwo.bze = string.Format(Strings.eju(217), tmpId, tmpSt, tmpEx);

            AppPaths.lwo.bzf = string.Format(Strings.eju(218), tmpId, tmpStr);
        }
        // A match reached only through the reflection fallback also stores a diagnostic text.
        if (AppPaths.lwo.bzc && tmpId != 0 && tmpSt == 3)
        {
            AppPaths.lwo.bzf = string.Format(Strings.eju(219), tmpId, tmpStr);
        }
    }

    /// <summary>
    /// Sends the stored diagnostic text once. The sent flag is set only after a successful post, so
    /// a failed send is retried on the next call.
    /// </summary>
    public static void SendPendingErrorReport()
    {
        if (StringHelpers.IsNotNullOrEmpty(AppPaths.lwo.bzf) && !AppPaths.lwo.PendingReportSent)
        {
            try
            {
                SendErrorReport(AppPaths.lwo.bzf);
                AppPaths.lwo.PendingReportSent = true;
            }
            catch (Exception)
            {
            }
        }
    }

    private static string mServerUrl = Strings.eju(220);
    private static string[] mServerUrlAliases = new string[] { Strings.eju(220), Strings.eju(221), Strings.eju(222) };
    private static string mHistoryPath = Strings.eju(223);
    private static string mUpdateInfoPath = Strings.eju(224);
    private static string mFileRequestPath = Strings.eju(225);
    private static string mErrorReportPath = Strings.eju(226);
    public static readonly string PrimaryMarker = Strings.eju(227);
    /// <summary>
    /// Reads the same string index as PrimaryMarker, so both hold the same text.
    /// </summary>
    public static readonly string SecondaryMarker = Strings.eju(227);
    public static readonly string ThirdMarker = Strings.eju(228);

    /// <summary>
    /// Holds a response body and its file name. Empty has both set to null.
    /// </summary>
    public class DownloadResult
    {
        private readonly byte[] mBinaryData;
        private readonly string mFilename;

        public byte[] Content
        {
            get { return mBinaryData; }
        }

        public string FileName
        {
            get { return mFilename; }
        }

        public DownloadResult(byte[] data, string filename)
        {
            mBinaryData = data;
            mFilename = filename;
        }

        private DownloadResult()
        {
        }

        public static readonly DownloadResult Empty = new DownloadResult();
    }
}
