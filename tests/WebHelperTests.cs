/*
 * Checks UpdateChecker's web helpers against the server folder: joining URLs, downloading a file
 * by URL, posting a form for a file in the files subfolder, and posting to get decoded text.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

public class WebHelperTests
{
    [Fact]
    public void HelpersTalkToTheServer()
    {
        TestEnvironment.Reset();
        File.WriteAllText(Path.Combine(TestEnvironment.ServerFolder, "Setup-2.0.s152"), "installer");
        File.WriteAllText(Path.Combine(TestEnvironment.ServerFolder, "files", "a.txt"), "content");
        // File.WriteAllText writes UTF-8 by default, so the non-ASCII text checks that
        // PostAndDecode decodes it correctly.
        File.WriteAllText(Path.Combine(TestEnvironment.ServerFolder, "history.txt"), "Grüße");
        string server = Strings.eju(220);
        string fileUrl = UpdateChecker.CombineUriString(server, Strings.eju(225));
        // The joined URL is expected to be a plain concatenation of the two parts.
        Assert.Equal(server + Strings.eju(225), fileUrl);

        UpdateChecker.DownloadResult package = UpdateChecker.DownloadFile(string.Format(Strings.eju(188), server, Strings.eju(187)));
        Assert.Equal("Setup-2.0.s152", package.FileName);
        Assert.Equal("installer", Encoding.UTF8.GetString(package.Content));

        NameValueCollection request = new NameValueCollection { { Strings.eju(125), "a.txt" } };
        UpdateChecker.DownloadResult file = UpdateChecker.PostForFile(fileUrl, request);
        Assert.Equal("a.txt", file.FileName);
        Assert.Equal("content", Encoding.UTF8.GetString(file.Content));

        Assert.Equal("Grüße", UpdateChecker.PostAndDecode(UpdateChecker.CombineUriString(server, Strings.eju(223)), null));
        // Posting to the file URL yields no decoded text, and a name that doesn't exist makes
        // PostForFile throw WebException.
        Assert.Equal("", UpdateChecker.PostAndDecode(fileUrl, request));
        request[Strings.eju(125)] = "missing.txt";
        Assert.Throws<WebException>(() => UpdateChecker.PostForFile(fileUrl, request));
    }
}
