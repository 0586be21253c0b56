/*
 * Checks the wizard's opening state. It starts on step 1 with Next disabled and texts from the
 * zh-CN resources that WizardTest sets. It also checks that an address is filled in from an open
 * browser window whose program is IEXPLORE.EXE and whose page is a login page.
 */
using System.Windows.Forms;
using SHDocVw;
using Xunit;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    public class StartTests : WizardTest
    {
        [Fact]
        public void OpensOnStep1WithNextDisabledAndSimplifiedTexts()
        {
            using (Deployment form = Wizard.Start())
            {
                // Step 1 must be visible, and Next stays disabled until an address is checked.
                Assert.True(form.Get<Panel>("panStep1").Visible);
                Assert.False(form.Get<Button>("btnNext").Enabled);
                Assert.Equal("第一步：检测系统网址", form.Get<GroupBox>("gbMain").Text);
                Assert.Equal("请确定网路是连通状态，并输入OnlineERP的网址，进行检测。", form.Get<Label>("lblStep1Title").Text);
            }
        }

        [Fact]
        public void AnInternetExplorerWindowOnTheLoginPagePrefillsTheAddress()
        {
            // A window of another program, also on a login page, must be ignored.
            ShellWindows.Windows.Add(new InternetExplorer { FullName = @"C:\Program Files\Mozilla Firefox\firefox.exe", LocationURL = "http://OTHER/ERPWEB/login.aspx" });
            ShellWindows.Windows.Add(new InternetExplorer { FullName = @"C:\Program Files\Internet Explorer\IEXPLORE.EXE", LocationURL = "http://HOST/ERPWEB/login.aspx" });
            using (Deployment form = Wizard.Start())
                Assert.Equal("http://host/erpweb/", form.Get<TextBox>("txtStep1Address").Text);
        }
    }
}
