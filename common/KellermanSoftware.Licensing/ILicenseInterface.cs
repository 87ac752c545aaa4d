namespace KellermanSoftware.Common
{
    /// <summary>
    /// What the nag and registration windows need of a licence check.
    /// </summary>
    public interface ILicenseInterface
    {
        string AdditionalInfo { get; }
        string UserName { get; set; }
        string LicenseKey { get; set; }
        bool CheckLicense();
    }
}
