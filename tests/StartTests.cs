using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    public class StartTests
    {
        [Fact]
        public void OpensOnStep1WithNextDisabledAndSimplifiedTexts()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            using (Deployment form = Wizard.Start())
            {
                Assert.True(form.Get<Panel>("panStep1").Visible);
                Assert.False(form.Get<Button>("btnNext").Enabled);
                Assert.Equal("第一步：检测系统网址", form.Get<GroupBox>("gbMain").Text);
                Assert.Equal("请确定网路是连通状态，并输入OnlineERP的网址，进行检测。", form.Get<Label>("lblStep1Title").Text);
            }
        }
    }
}
