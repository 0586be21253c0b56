// Stand-in for caspol.exe, the .NET Framework's Code Access Security Policy tool, which exists only
// on Windows. It does the two things the setup wizard asks of it on the machine policy (-m):
//   -rg NAME                                                  removes the code group NAME
//   -ag PARENT -url URL PERMISSIONSET -name NAME -description TEXT   adds a code group
// The policy is kept in policy.txt beside this program, one code group a line:
// name, parent, url, permission set and description, separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

class Caspol
{
    static int Main(string[] args)
    {
        string policyFile = Path.Combine(Path.GetDirectoryName(typeof(Caspol).Assembly.Location), "policy.txt");
        List<string> groups = File.Exists(policyFile) ? File.ReadAllLines(policyFile).ToList() : new List<string>();
        int remove = Array.IndexOf(args, "-rg");
        int add = Array.IndexOf(args, "-ag");
        int url = Array.IndexOf(args, "-url");
        if (remove >= 0 && remove + 1 < args.Length)
        {
            groups.RemoveAll(group => group.Split('\t')[0] == args[remove + 1]);
        }
        else if (add >= 0 && url == add + 2 && url + 2 < args.Length)
        {
            groups.Add(string.Join("\t", Flag(args, "-name"), args[add + 1], args[url + 1], args[url + 2], Flag(args, "-description")));
        }
        else
        {
            Console.Error.WriteLine("usage: caspol -m -q -rg NAME | caspol -m -q -ag PARENT -url URL PERMISSIONSET -name NAME -description TEXT");
            return 1;
        }
        File.WriteAllLines(policyFile, groups);
        Console.WriteLine("Success");
        return 0;
    }

    static string Flag(string[] args, string flag)
    {
        int index = Array.IndexOf(args, flag);
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : "";
    }
}
