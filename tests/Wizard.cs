using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

        public static T Get<T>(this Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>Runs a user action; every message box it shows is read and closed.</summary>
        public static List<string> Answering(Action action)
        {
            List<string> texts = new List<string>();
            using (Timer timer = new Timer { Interval = 50 })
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
            }
            return texts;
        }

        public static List<string> Click(this Form form, string button)
        {
            return Answering(() => form.Get<Button>(button).PerformClick());
        }
    }
}
