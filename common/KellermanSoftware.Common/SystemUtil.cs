namespace KellermanSoftware.Common
{
	/// <summary>
	/// System helpers (for 006's test generator).
	/// </summary>
	public static class SystemUtil
	{
		/// <summary>
		/// The company name: the given name, or the user's domain when none is given
		/// </summary>
		public static string GetCompanyName(string companyName)
		{
			return string.IsNullOrEmpty(companyName) ? System.Environment.UserDomainName : companyName;
		}
	}
}
