using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    /// <summary>Drives the real wizard form the way a user does.</summary>
    internal static class Wizard
    {
        /// <summary>Creates the form as Program.Main does and shows it.</summary>
        public static Deployment Start()
        {
            Deployment form = new Deployment();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Starts the wizard on a machine that has MDAC but not .NET 2.0 and goes on as a user does:
        /// Check, Next to step 2, .NET installed, Re-check, Next (to step 4).
        /// </summary>
        public static Deployment StartAndPassStep2()
        {
            StandIns.Installed(false, "2.81.1117.0");
            Deployment form = Start();
            form.Check(StandIns.Site);
            form.Press("btnNext");
            StandIns.Installed(true, "2.81.1117.0");
            form.Press("btnStep2Check");
            form.Press("btnNext");
            return form;
        }

        public static T Get<T>(this Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Runs a user action; every message box it shows (Mono's MessageBoxForm) is read and closed. A box that another
        /// thread shows may come after the action: it waits for that many boxes (5 s at most).
        /// </summary>
        public static List<string> Answering(Action action, int boxes = 0)
        {
            List<string> texts = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                action();
                for (DateTime end = DateTime.Now.AddSeconds(5); texts.Count < boxes && DateTime.Now < end; Thread.Sleep(10))
                    Application.DoEvents();
            }
            return texts;
        }

        public static List<string> Press(this Form form, string button)
        {
            return Answering(() => form.Get<Button>(button).PerformClick());
        }

        /// <summary>Clicks a link label.</summary>
        public static List<string> Follow(this Form form, string link)
        {
            LinkLabel label = form.Get<LinkLabel>(link);
            MethodInfo onLinkClicked = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
            return Answering(() => onLinkClicked.Invoke(label, new object[] { new LinkLabelLinkClickedEventArgs(label.Links[0]) }));
        }

        /// <summary>Types the address in step 1 and clicks Check.</summary>
        public static List<string> Check(this Form form, string address)
        {
            form.Get<TextBox>("txtStep1Address").Text = address;
            return form.Press("btnStep1Check");
        }
    }

    /// <summary>
    /// A test of the wizard on the stand-in machine, under the default (Simplified) language; what
    /// it leaves in the registry, the caspol policy and the browser list is removed after it.
    /// </summary>
    public abstract class WizardTest : IDisposable
    {
        readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        protected WizardTest()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            StandIns.Reset();
        }

        public void Dispose()
        {
            StandIns.Reset();
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
