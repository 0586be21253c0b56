// Stand-in for mdac.exe, the MDAC 2.8 (Microsoft Data Access Components) installer, which cannot run
// here. Run as the setup wizard runs it (-Q, quiet), it records MDAC 2.8 SP1 as installed where the
// wizard looks for it.
using Microsoft.Win32;

class Mdac
{
    static void Main()
    {
        using (RegistryKey dataAccess = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\DataAccess"))
            dataAccess.SetValue("FullInstallVer", "2.81.1117.0");
    }
}
