// Stand-in for SHDocVw, Internet Explorer's COM library (shdocvw.dll): there is no Internet
// Explorer and no COM here. It holds only what the wizard calls: the list of open browser windows.
using System.Collections;
using System.Collections.Generic;

namespace SHDocVw
{
    /// <summary>
    /// The open browser windows. No browser runs here, so the list starts empty; a test adds to
    /// <see cref="Windows"/> what a real user would have open.
    /// </summary>
    public class ShellWindows : IEnumerable
    {
        public static readonly List<InternetExplorer> Windows = new List<InternetExplorer>();

        public IEnumerator GetEnumerator()
        {
            return Windows.GetEnumerator();
        }
    }

    /// <summary>One browser window: the path of the program that shows it and the address it shows.</summary>
    public class InternetExplorer
    {
        public string FullName { get; set; }
        public string LocationURL { get; set; }
    }
}
