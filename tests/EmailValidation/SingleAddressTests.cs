using System.Linq;
using TortaliaSoftware.NetEmailValidation;
using Xunit;

namespace Tests.EmailValidation
{
    public class SingleAddressTests
    {
        [Fact]
        public void DefaultLevelsPassAnExistingMailboxAndFailAnUnknownOne()
        {
            var validation = MailServers.Create();

            Result good = validation.ValidEmail("Valid@EmailCheck.net");
            Assert.True(good.IsValid, good.Log);
            Assert.Equal(ValidationStatus.PassedAllRequestedValidation, good.Status);
            Assert.Equal("localhost", good.MailServer);
            Assert.Contains("Pass : Mailbox Check", good.Log);

            Result unknown = validation.ValidEmail("someone@emailcheck.net");
            Assert.False(unknown.IsValid, unknown.Log);
            Assert.Equal(ValidationStatus.FailedMailboxCheck, unknown.Status);
            Assert.Contains("does not have a valid mailbox", unknown.UserMessage);
        }
    }
}
