/*
 * Holds the user-facing text for each validation outcome in a static dictionary keyed by
 * UserMessageType, starting from a built-in default set. Callers read the current table through
 * UserMessages and may replace it with their own. The setter compares any replacement against the
 * defaults, storing it when sizes match and otherwise throwing for the first default key it lacks.
 * Several default texts carry composite format placeholders {0} and {1}.
 */
namespace TortaliaSoftware.NetEmailValidation
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Controls the messages returned from a failed validation
	/// </summary>
	public static class UserMessageLogic
	{
		#region Constructor

		/// <summary>
		/// Start with the default user messages
		/// </summary>
		static UserMessageLogic()
		{
			// Static field initializers run before this body, so _defaultMessages is already
			// filled here; the assignment goes through the setter, passes its count check and
			// stores that same default dictionary instance.
			UserMessages = _defaultMessages;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Messages returned to the user
		/// </summary>
		private static Dictionary<UserMessageType, string> _userMessages;
		/// <summary>
		/// The getter hands out the stored dictionary itself, so changes made through it alter the
		/// table that later readers see.
		/// </summary>
		public static Dictionary<UserMessageType, string> UserMessages
		{
			get
			{
				return _userMessages;
			}

			set
			{
				// A replacement is stored only when its entry count equals the default's 24; for
				// example, a 24-entry dictionary is kept as it is. A null value throws a
				// NullReferenceException at this Count access.
				if (value.Count == _defaultMessages.Count)
				{
					//All keys must be provided
					_userMessages = value;
				}
				else
				{
					//Message to indicate which key is missing
					foreach (var pair in _defaultMessages)
					{
						// With a different count, each default key is checked in the default
						// dictionary's enumeration order, and the first key absent from the
						// replacement ends the loop with an exception.
						if (!value.ContainsKey(pair.Key))
						{
							// The message names the enum member through ToString, for example
							// "Missing message for ThankYou".
							throw new Exception("Missing message for " + pair.Key.ToString());
						}
					}
				}
			}
		}

		#endregion

		#region Default User Messages

		/// <summary>
		/// Default user messages
		/// </summary>
		private static readonly Dictionary<UserMessageType, string> _defaultMessages = new Dictionary<UserMessageType, string>
		{
			{UserMessageType.ThankYou, "Thank you for entering a valid email address."},
			{UserMessageType.BlackListed, "Please enter a different email address. The domain \"{0}\" or email is on our black list."},
			{UserMessageType.EmailAddressBlank, "Email address blank.  Please enter an email address."},
			{UserMessageType.ExceptionOccurred, "An exception occurred while validating the email address \"{0}\" please notify the system administrator."},
			{UserMessageType.FailedBasicSyntax, "The format of the email address is invalid. Please check @ and periods."},
            {UserMessageType.FailedPublicWebsite, "The domain \"{0}\" does not have an associated public website. Please enter a different email address."},
			{UserMessageType.FailedCurseWords, "Curse words have been detected in your email address. This is not allowed on our system."},
            {UserMessageType.FailedDisposableEmail, "Disposable email addresses are not allowed on this system. Please enter a different email address."},
            {UserMessageType.FailedFreeEmail, "Our security policies prohibit the use of free email addresses. Please enter a different email address."},
            {UserMessageType.FailedTypo, "The domain \"{0}\" is invalid.  Please check for typos."},
            {UserMessageType.FailedFakeEmailPatternMatcher, "Fake email detected. Please enter a real email address. Fake Email Pattern Checker Rev 1.23."},
			{UserMessageType.FailedKnownDomainEnding, "The domain \"{0}\" is not a known domain. Please enter a valid email address."},
			{UserMessageType.FailedMailboxCheck, "The user \"{0}\" does not have a valid mailbox on \"{1}\". Please enter a valid email address."},
			{UserMessageType.FailedMailServerExists, "Could not find an email server for the domain \"{0}\". Please enter a valid email address."},
			{UserMessageType.FailedSmtpConnect, "Could not connect to the mail server for the domain \"{0}\". Please enter a different email address."},
			{UserMessageType.Blocked, "The domain \"{0}\" is actively blocking email from our server. Please enter a different email address."},
			{UserMessageType.MailboxQuotaExceeded, "The email address \"{0}\" currently cannot receive email.  Please enter a different email address."},
			{UserMessageType.TimeoutExceeded, "The mail server \"{0}\" did not respond in a timely manner."},
			{UserMessageType.NoMxRecordsFound, "No Mx Records Found"},
			{UserMessageType.Greylisted, "Grey Listed server, cannot determine if email is valid.  Assuming valid."},
            {UserMessageType.Restricted, "Restricted or busy server, cannot determine if email is valid. Assuming valid."},
            {UserMessageType.Unresponsive, "Unresponsive server, cannot determine if email is valid. Assuming valid."},
            {UserMessageType.OverQuota, "Mailbox over quota, assuming valid."},
			{UserMessageType.FailedCatchAllDomainCheck, "Could not perform a catch all domain check for the domain \"{0}\""}
		};

		#endregion
	}
}
