/*
 * Runs the Deployment form as the application's main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Priratec.Windows.Forms.ClientDeployment {
    public class Program {
        [STAThread]
        static void Main() {
            Application.Run(new Deployment());
        }
    }
}
