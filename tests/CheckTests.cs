/*
 * Tests the Check button of step 1. An address served over HTTP and a local folder holding the
 * same files both connect and enable Next. An empty address and one the server answers with 404
 * each show one message box, leave Next disabled and save nothing. Each test starts from the
 * registry and culture that WizardTest resets.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    public class CheckTests : WizardTest
    {
        [Fact]
        public void CheckOverHttpConnectsKeepsTheVersionsAndSavesTheAddress()
        {
            using (Deployment form = Wizard.Start())
            {
                // Check returns the texts of the message boxes that the click showed, so a success
                // must produce exactly one box: the connected message.
                Assert.Equal(new[] { CResourceManager.GetValue("DEPLOYMENT.CONNECTTED") }, form.Check(StandIns.Site));
                // The step titles are format strings. After a successful check they must carry the
                // .NET version 2.0 and the MDAC version 2.8.
                Assert.Equal(string.Format(CResourceManager.GetValue("DEPLOYMENT.STEP2TITLE"), "2.0"), form.Get<Label>("lblStep2Title").Text);
                Assert.Equal(string.Format(CResourceManager.GetValue("DEPLOYMENT.STEP3TITLE"), "2.8"), form.Get<Label>("lblStep3Title").Text);
                // A successful check writes the address to the current user's registry under the
                // value name LastestAddress, spelled as it stands.
                Assert.Equal(StandIns.Site, Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Priratec\Online ERP").GetValue("LastestAddress"));
                Assert.True(form.Get<Button>("btnNext").Enabled);
            }
        }

        [Fact]
        public void CheckOfALocalFolderConnects()
        {
            using (Deployment form = Wizard.Start())
            {
                Assert.Equal(new[] { CResourceManager.GetValue("DEPLOYMENT.CONNECTTED") }, form.Check(StandIns.SiteFolder));
                Assert.True(form.Get<Button>("btnNext").Enabled);
            }
        }

        [Fact]
        public void AnEmptyAndAnUnreachableAddressEachGiveTheirMessage()
        {
            using (Deployment form = Wizard.Start())
            {
                // An address of only the scheme counts as empty, not as unreachable.
                Assert.Equal(new[] { CResourceManager.GetValue("DEPLOYMENT.ADDRESSEMPTY") }, form.Check("http://"));
                // The folder nothing/ does not exist under the served site, so the request gets a
                // 404.
                string message = Assert.Single(form.Check(StandIns.Site + "nothing/"));
                // The error box holds the fixed error text, then CRLF, then further detail that is
                // not checked.
                Assert.StartsWith(CResourceManager.GetValue("DEPLOYMENT.ADDRESSERROR") + "\r\n", message);
                Assert.False(form.Get<Button>("btnNext").Enabled);
                // A failed check saves no address, so the key that Reset deleted must still be
                // absent.
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Priratec\Online ERP"));
            }
        }
    }
}
