namespace KellermanSoftware.Common
{
    /// <summary>
    /// What the nag and registration windows need of a licence check.
    /// </summary>
    public interface ILicenseInterface
    {
        string AdditionalInfo { get; }
        bool CheckLicense();
    }
}
