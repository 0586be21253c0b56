/*
 * Prepares a machine folder and an HTTP site for the wizard, once per test run, in the static
 * constructor. It also resets what each test may have changed. The folder holds caspol.exe under
 * the Framework path, and the process's working directory is moved into it. The site serves a copy
 * of Version.xml rewritten to point at a free local port, plus the two installer programs. A
 * background thread serves files from SiteFolder until the process ends. Reset and Installed write
 * the registry keys that the wizard reads to decide which steps to show.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    /// <summary>
    /// The stand-in Windows machine the tests run the wizard on (as start.sh lays it out: the working
    /// directory holds Microsoft.NET\Framework\v2.0.50727\caspol.exe) and the stand-in ERP site,
    /// a copy of stubs/erpweb served on 127.0.0.1 whose Version.xml names this server.
    /// </summary>
    internal static class StandIns
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER. Reset recreates it empty before and after each
        /// WizardTest.
        /// </summary>
        public const string ZoneMap = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap";
        public static readonly string Machine = Path.Combine(Path.GetTempPath(), "clientdeployment-tests");
        public static readonly string Framework = Path.Combine(Machine, "Microsoft.NET/Framework/v2.0.50727");
        public static readonly string SiteFolder = Path.Combine(Machine, "erpweb");
        public static readonly string Site;

        static StandIns()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The folder is removed first so files from an earlier run, such as an old policy.txt,
            // cannot affect this one.
            if (Directory.Exists(Machine)) Directory.Delete(Machine, true);
            Directory.CreateDirectory(Framework);
            File.Copy(Path.Combine(bin, "caspol.exe"), Path.Combine(Framework, "caspol.exe"));
            // The working directory becomes Machine, where the Framework path with caspol.exe
            // lies.
            Directory.SetCurrentDirectory(Machine);

            // Binding port 0 lets the system choose a free port. It is read and then released so
            // that HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Site = "http://127.0.0.1:" + port + "/";
            Directory.CreateDirectory(SiteFolder);
            string version = File.ReadAllText(Path.Combine(bin, "../../../../stubs/erpweb/Version.xml"));
            // Version.xml names a fixed local address; this rewrites it to the chosen port, so the
            // links it lists reach this server.
            File.WriteAllText(Path.Combine(SiteFolder, "Version.xml"), version.Replace("http://127.0.0.1:8765/", Site));
            Directory.CreateDirectory(Path.Combine(SiteFolder, "Tools"));
            // The site serves the .NET installer under the name dotnetfx2.0.exe.
            File.Copy(Path.Combine(bin, "dotnetfx.exe"), Path.Combine(SiteFolder, "Tools/dotnetfx2.0.exe"));
            File.Copy(Path.Combine(bin, "mdac.exe"), Path.Combine(SiteFolder, "Tools/mdac.exe"));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Site);
            // A localhost prefix is added so SetTests can reach the same site by host name.
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            // A background thread does not keep the test process alive once the tests end.
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
        }

        static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // The URL path maps straight onto SiteFolder. For example, /Tools/mdac.exe becomes
                // SiteFolder/Tools/mdac.exe.
                string file = Path.Combine(SiteFolder, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else context.Response.StatusCode = 404;
                // Closing the response sends it; without it the client would keep waiting.
                context.Response.Close();
            }
        }

        /// <summary>Removes what a test left: registry keys, the caspol policy, open browser windows.</summary>
        public static void Reset()
        {
            // Removes both the .NET and the MDAC records.
            Installed(false, null);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Priratec", false);
            // Deleting and then recreating ZoneMap leaves the key present but empty, so each test
            // starts without earlier zone entries.
            Registry.CurrentUser.DeleteSubKeyTree(ZoneMap, false);
            Registry.CurrentUser.CreateSubKey(ZoneMap).Close();
            // File.Delete does not throw when policy.txt is absent.
            File.Delete(Path.Combine(Framework, "policy.txt"));
            SHDocVw.ShellWindows.Windows.Clear();
        }

        /// <summary>Records what the stand-in machine has installed, as the real installers do.</summary>
        public static void Installed(bool dotNet20, string mdacVersion)
        {
            // The existence of this key is what counts as .NET 2.0 being installed; no values are
            // written to it.
            const string policy = @"SOFTWARE\Microsoft\.NETFramework\policy\v2.0";
            if (dotNet20) Registry.LocalMachine.CreateSubKey(policy).Close();
            else Registry.LocalMachine.DeleteSubKeyTree(policy, false);
            const string dataAccess = @"SOFTWARE\Microsoft\DataAccess";
            // The key is always removed first, so a null version leaves MDAC unrecorded rather
            // than keeping an older value.
            Registry.LocalMachine.DeleteSubKeyTree(dataAccess, false);
            if (mdacVersion != null)
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(dataAccess)) key.SetValue("FullInstallVer", mdacVersion);
        }
    }
}
