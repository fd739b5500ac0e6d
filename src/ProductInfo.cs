/*
 * Reads the product name from the assembly's AssemblyProduct attribute and loads the first *.key
 * file in the program folder as license data.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

internal static class ProductInfo
{
    public static readonly string ProductName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(typeof(ProductInfo).Assembly, typeof(AssemblyProductAttribute))).Product;

    public static LicenseInfo ebg()
    {
        // Without a key file the result is null; with several, whichever one Directory.GetFiles
        // lists first is used.
        string keyFile = Directory.GetFiles(AppPath.ToText(AppPaths.ProgramFolder), "*.key").FirstOrDefault();
        return keyFile == null ? null : new LicenseInfo(keyFile);
    }
}
