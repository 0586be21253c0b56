using System.Windows.Forms;
using Xunit;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    public class StartTests
    {
        [Fact]
        public void OpensOnStep1WithNextDisabled()
        {
            using (Deployment form = new Deployment())
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Controls.Find("panStep1", true)[0].Visible);
                Assert.False(form.Controls.Find("btnNext", true)[0].Enabled);
            }
        }
    }
}
