/*
 * Sets a user name and key that fail validation and checks that validation throws or reports false
 * depending on the option. Later entries must no longer carry their message or additional data.
 * Clearing both values afterwards returns to the trial, where entries pass through unchanged.
 */
using System;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    public class LicenceTests : LoggingTestBase
    {
        [Fact]
        public void WrongKeyIsRefusedAndReplacesEveryMessage()
        {
            var target = Use(new StringBuilderTarget { MessageFormat = "%Message%|%Additional%;" });
            Log.UserName = "Some User";
            Log.LicenseKey = "0123456789ABCDEF";
            try
            {
                Assert.ThrowsAny<Exception>(() => Log.ValidateUserNameAndKey(InvalidNotifyOptions.ThrowError));
                // LogToAllLocations returns false and writes a refusal to the targets instead of
                // throwing.
                Assert.False(Log.ValidateUserNameAndKey(InvalidNotifyOptions.LogToAllLocations));
                string refusal = target.Builder.ToString();
                Assert.NotEqual("", refusal);

                target.Builder.Clear();
                Log.Info("secret", "data");
                Assert.DoesNotContain("secret", target.Builder.ToString());
                Assert.DoesNotContain("data", target.Builder.ToString());
            }
            finally
            {
                // Log is static, so both values are reset even if an assertion fails, keeping
                // later tests out of the refused state.
                Log.UserName = null;
                Log.LicenseKey = null;
            }

            // Without a name and key the trial runs
            Assert.True(Log.ValidateUserNameAndKey(InvalidNotifyOptions.ThrowError));
            target.Builder.Clear();
            Log.Info("visible");
            // Additional data is empty here, leaving nothing between the pipe and the semicolon.
            Assert.Equal("visible|;", target.Builder.ToString());
        }
    }
}
