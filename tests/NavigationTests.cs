/*
 * Follows Next and Previous through the five step panels for each installed state. Both .NET and
 * MDAC present skips straight to the settings and step 5. Without MDAC the wizard stops on step 3.
 * Without either it walks every step. Failing settings hold it on step 4. State changes mid-test
 * go through StandIns.Installed, as an installer would write them.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    public class NavigationTests : WizardTest
    {
        static void AssertOn(Deployment form, string step)
        {
            Assert.True(form.Get<Panel>(step).Visible, step);
        }

        [Fact]
        public void WithDotNetAndMdacPresentNextRunsTheSettingsShowsStep5AndFinishCloses()
        {
            StandIns.Installed(true, "2.81.1117.0");
            using (Deployment form = Wizard.Start())
            {
                form.Check(StandIns.Site);
                form.Press("btnNext");
                // With both installed, one Next from step 1 runs the settings and lands on step 5.
                AssertOn(form, "panStep5");
                // Both settings items are ticked only when both settings succeeded.
                Assert.Equal(2, form.Get<CheckedListBox>("chkStep4Content").CheckedItems.Count);
                // On the last step, Next shows the finish text.
                Assert.Equal(CResourceManager.GetValue("DEPLOYMENT.FINISHTITLE"), form.Get<Button>("btnNext").Text);
                form.Press("btnNext");
                // Pressing finish hides the form; the using block still disposes it.
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void WithDotNetPresentNextStopsOnStep3WithoutMdacAndOnStep4WhenTheSettingsFail()
        {
            // .NET is recorded but MDAC is not, so the wizard must stop on step 3.
            StandIns.Installed(true, null);
            using (Deployment form = Wizard.Start())
            {
                form.Check(StandIns.Site);
                form.Press("btnNext");
                AssertOn(form, "panStep3");
                StandIns.Installed(true, "2.81.1117.0");
                form.Press("btnStep3Check");
                form.Press("btnPrevious");
                // Removing ZoneMap makes the settings fail, so the next Next must stop on step 4
                // with the error instead of reaching step 5.
                Registry.CurrentUser.DeleteSubKeyTree(StandIns.ZoneMap);
                form.Press("btnNext");
                AssertOn(form, "panStep4");
                Assert.StartsWith(CResourceManager.GetValue("DEPLOYMENT.DOTNETCONFIGURATIONERROR"), form.Get<Label>("lblStep4Error").Text);
                // The Set button is shown so the user can retry the settings.
                Assert.True(form.Get<Button>("btnStep4Set").Visible);
            }
        }

        [Fact]
        public void WithoutDotNetAndMdacTheWizardWalksEveryStep()
        {
            using (Deployment form = Wizard.Start())
            {
                form.Check(StandIns.Site);
                form.Press("btnNext");
                AssertOn(form, "panStep2");
                // Next stays disabled on step 2 until its own check passes.
                Assert.False(form.Get<Button>("btnNext").Enabled);
                StandIns.Installed(true, null);
                Assert.Equal(new[] { CResourceManager.GetValue("DEPLOYMENT.CHECKSUCCEED") }, form.Press("btnStep2Check"));
                form.Press("btnNext");
                AssertOn(form, "panStep3");
                StandIns.Installed(true, "2.81.1117.0");
                form.Press("btnStep3Check");
                form.Press("btnNext");
                AssertOn(form, "panStep4");
                // Previous from step 4 goes back to step 1, not to step 3.
                form.Press("btnPrevious");
                AssertOn(form, "panStep1");
                // Next is enabled on step 1 again because its address was already checked.
                Assert.True(form.Get<Button>("btnNext").Enabled);
            }
        }

        [Fact]
        public void WithMdacNewEnoughStep2GoesStraightToStep4ThenStep5()
        {
            // StartAndPassStep2 records MDAC from the start, so Next after the step 2 re-check
            // skips step 3.
            using (Deployment form = Wizard.StartAndPassStep2())
            {
                AssertOn(form, "panStep4");
                form.Press("btnNext");
                AssertOn(form, "panStep5");
            }
        }
    }
}
