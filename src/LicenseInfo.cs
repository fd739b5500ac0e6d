using System;
using System.IO;
using System.Xml.Linq;

internal class LicenseInfo
{
    private readonly byte[] mKeyData;
    private readonly XElement mKey;

    public LicenseInfo(string keyFile)
    {
        mKeyData = File.ReadAllBytes(keyFile);
        mKey = XDocument.Load(new MemoryStream(mKeyData)).Root;
    }

    public string dvk()
    {
        return StringHelpers.EmptyIfNull((string)mKey.Attribute("kind"));
    }

    public bool dvh()
    {
        return StringHelpers.IsNotNullOrEmpty(dva());
    }

    public string dva()
    {
        return (string)mKey.Attribute("owner");
    }

    public string dvb()
    {
        return (string)mKey.Attribute("email");
    }

    public bool dve()
    {
        return (bool?)mKey.Attribute("trial") ?? false;
    }

    public DateTime dvd()
    {
        return ((DateTime?)mKey.Attribute("date"))?.ToUniversalTime() ?? DateTime.MinValue;
    }

    public string dvj()
    {
        return UpdateChecker.GetSha1Hash(mKeyData);
    }

    // Keys are signed by the maker, and the maker's key is not here: no key can be verified, so none is valid.
    public bool duy()
    {
        return false;
    }
}
