/// <summary>
/// True only when a key file is found in the program folder and its duy check passes; without a key
/// file the result is false.
/// </summary>
internal static class LicenseChecker
{
    public static bool asc()
    {
        return ProductInfo.ebg()?.duy() == true;
    }
}
