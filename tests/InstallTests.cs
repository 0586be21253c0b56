/*
 * Drives the install steps. From step 2, it clicks the links that download and run the .NET and
 * MDAC installers, then re-checks until the wizard reaches step 4. It also runs the DownLoad
 * dialog on its own, both for a file that exists and for a missing one. The installers served here
 * are the dotnetfx and mdac programs, which only write the registry keys that the re-check reads.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    public class InstallTests : WizardTest
    {
        /// <summary>
        /// The downloaded installers land in the user's Templates folder. The tests assert that
        /// they are gone once they have run.
        /// </summary>
        static readonly string Templates = Environment.GetFolderPath(Environment.SpecialFolder.Templates);

        /// <summary>
        /// After Reset neither .NET nor MDAC is recorded, so Next from a checked step 1 must land
        /// on step 2.
        /// </summary>
        static Deployment OnStep2()
        {
            Deployment form = Wizard.Start();
            form.Check(StandIns.Site);
            form.Press("btnNext");
            Assert.True(form.Get<Panel>("panStep2").Visible);
            return form;
        }

        [Fact]
        public void TheSystemSiteLinksDownloadRunAndDeleteTheInstallersThenRecheckSucceeds()
        {
            using (Deployment form = OnStep2())
            {
                // Before anything is installed, the step 2 check answers with the
                // download-and-install message, formatted with version 2.0.
                Assert.Equal(new[] { string.Format(CResourceManager.GetValue("DEPLOYMENT.DOWNLOADANDINSTALLDOTNET"), "2.0") }, form.Press("btnStep2Check"));
                // Downloads Tools/dotnetfx2.0.exe from the site and runs it. That creates the .NET
                // 2.0 policy key, which is why the re-check that follows succeeds.
                form.Follow("lblStep2LocalFile");
                Assert.False(File.Exists(Path.Combine(Templates, "dotnetfx.exe")));
                Assert.Equal(new[] { CResourceManager.GetValue("DEPLOYMENT.CHECKSUCCEED") }, form.Press("btnStep2Check"));
                form.Press("btnNext");

                Assert.Equal(new[] { string.Format(CResourceManager.GetValue("DEPLOYMENT.DOWNLOADANDINSTALLMDAS"), "2.8") }, form.Press("btnStep3Check"));
                form.Follow("lblStep3LocalFile");
                Assert.False(File.Exists(Path.Combine(Templates, "mdac.exe")));
                Assert.Equal(new[] { CResourceManager.GetValue("DEPLOYMENT.CHECKSUCCEED") }, form.Press("btnStep3Check"));
                form.Press("btnNext");
                Assert.True(form.Get<Panel>("panStep4").Visible);
            }
        }

        /// <summary>
        /// The Microsoft links take their addresses from the site's Version.xml. StandIns rewrote
        /// those addresses to this local server, so they download the same files.
        /// </summary>
        [Fact]
        public void TheMicrosoftLinksInstallFromTheAddressesOfVersionXml()
        {
            using (Deployment form = OnStep2())
            {
                form.Follow("lblStep2MSFile");
                form.Press("btnStep2Check");
                form.Press("btnNext");
                form.Follow("lblStep3MSFile");
                form.Press("btnStep3Check");
                form.Press("btnNext");
                Assert.True(form.Get<Panel>("panStep4").Visible);
            }
        }

        [Fact]
        public void DownLoadRunsToTheEndAndReturnsOkTouchingItsControlsOnlyFromTheirThread()
        {
            // The downloads folder does not exist yet, so DownLoad must create the path it writes
            // to.
            string localFile = Path.Combine(StandIns.Machine, "downloads/mdac.exe");
            // With this flag set, any access to a control from a thread other than its own throws.
            // Reaching OK therefore shows the download only touched its controls from their
            // thread.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                // ShowDialog blocks until the download finishes and the dialog closes itself with
                // its result.
                using (DownLoad downLoad = new DownLoad { RemotingFile = StandIns.Site + "Tools/mdac.exe", LocalFile = localFile })
                    Assert.Equal(DialogResult.OK, downLoad.ShowDialog());
            }
            finally { Control.CheckForIllegalCrossThreadCalls = false; }
            // The saved file must match the served file byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(StandIns.SiteFolder, "Tools/mdac.exe")), File.ReadAllBytes(localFile));
        }

        [Fact]
        public void AMissingRemoteFileCancelsLeavesNoFileAndSaysSoInTheUsersLanguage()
        {
            string localFile = Path.Combine(StandIns.Machine, "downloads/missing.exe");
            // An old file at the target path must be deleted when the download fails, not kept.
            Directory.CreateDirectory(Path.GetDirectoryName(localFile));
            File.WriteAllText(localFile, "left from before");
            // Set to zh-TW so the error must come from the Traditional resources.
            // WizardTest.Dispose restores the culture that was in force when the test was created.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
            DialogResult result = DialogResult.None;
            using (DownLoad downLoad = new DownLoad { RemotingFile = StandIns.Site + "Tools/missing.exe", LocalFile = localFile })
                Assert.StartsWith("無法更新程序", Assert.Single(Wizard.Answering(() => result = downLoad.ShowDialog(), 1)));
            Assert.Equal(DialogResult.Cancel, result);
            Assert.False(File.Exists(localFile));
        }
    }
}
