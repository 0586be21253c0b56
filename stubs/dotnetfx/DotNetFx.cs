// Stand-in for dotnetfx.exe, the .NET Framework 2.0 installer, which cannot run here. Run as the
// setup wizard runs it (-Q, quiet), it records .NET 2.0 as installed where the wizard looks for it.
using Microsoft.Win32;

class DotNetFx
{
    static void Main()
    {
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework\policy\v2.0").Close();
    }
}
