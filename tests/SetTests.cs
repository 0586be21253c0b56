/*
 * Checks what the settings write. They write a FullTrust code group in the caspol policy file, and
 * a Trusted Sites zone entry for the site's host. An IP address goes under ZoneMap Ranges; a host
 * name goes under Domains. A missing ZoneMap makes the settings fail until Set is pressed after
 * the key is back.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    public class SetTests : WizardTest
    {
        /// <summary>
        /// With both installed, Check and one Next run the settings before the form is disposed.
        /// </summary>
        static void SetUp(string address)
        {
            using (Deployment form = Wizard.Start())
            {
                form.Check(address);
                form.Press("btnNext");
            }
        }

        [Fact]
        public void SetGrantsTheSiteOneCodeGroupAndTrustsItsHost()
        {
            StandIns.Installed(true, "2.81.1117.0");
            SetUp(StandIns.Site);
            // Running the settings twice must still leave exactly one code group for the site.
            SetUp(StandIns.Site);
            // The caspol program writes policy.txt beside itself, which is the Framework folder.
            string[] groups = File.ReadAllLines(Path.Combine(StandIns.Framework, "policy.txt"));
            string name = "Online_" + StandIns.Site.ToUpper().Replace("HTTP://", "").Replace("/", "_") + "Access";
            // The fields follow caspol's tab-separated line: name, parent All_Code, the site with
            // * appended, FullTrust, then the description.
            Assert.Equal(1, groups.Count(group => group.StartsWith(name + "\tAll_Code\t" + StandIns.Site + "*\tFullTrust\t")));

            RegistryKey ranges = Registry.CurrentUser.OpenSubKey(StandIns.ZoneMap + @"\Ranges");
            // An IP host is stored as a Ranges subkey whose :Range value is the address. The http
            // value 2 is the Trusted Sites zone.
            Assert.Contains(ranges.GetSubKeyNames().Select(range => ranges.OpenSubKey(range)),
                range => (string)range.GetValue(":Range") == "127.0.0.1" && (int)range.GetValue("http") == 2);

            // The same site reached as localhost goes under Domains\localhost instead of Ranges.
            SetUp(StandIns.Site.Replace("127.0.0.1", "localhost"));
            Assert.Equal(2, Registry.CurrentUser.OpenSubKey(StandIns.ZoneMap + @"\Domains\localhost").GetValue("http"));
        }

        [Fact]
        public void WithoutZoneMapStep4ShowsTheErrorInRedUnticksAndSetRetries()
        {
            // Without ZoneMap the settings that step 4 runs on arrival fail.
            Registry.CurrentUser.DeleteSubKeyTree(StandIns.ZoneMap);
            using (Deployment form = Wizard.StartAndPassStep2())
            {
                Label error = form.Get<Label>("lblStep4Error");
                Assert.StartsWith(CResourceManager.GetValue("DEPLOYMENT.DOTNETCONFIGURATIONERROR"), error.Text);
                Assert.Equal(Color.Red, error.ForeColor);
                Assert.Empty(form.Get<CheckedListBox>("chkStep4Content").CheckedItems);
                Assert.False(form.Get<Button>("btnNext").Enabled);

                // Recreating the key lets the retry through Set succeed.
                Registry.CurrentUser.CreateSubKey(StandIns.ZoneMap).Close();
                form.Press("btnStep4Set");
                // A successful retry clears the error text, ticks both items and enables Next.
                Assert.Equal("", error.Text);
                Assert.Equal(2, form.Get<CheckedListBox>("chkStep4Content").CheckedItems.Count);
                Assert.True(form.Get<Button>("btnNext").Enabled);
            }
        }
    }
}
