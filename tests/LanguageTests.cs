/*
 * Checks the lookup in CResourceManager. The culture picks the resource set, and key case is
 * ignored. Every key that the source passes as a literal to GetValue must resolve under both zh-CN
 * and zh-TW. The class is not a WizardTest, so InCulture sets and restores the thread culture
 * itself.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Priratec.Windows.Forms.ClientDeployment.Tests
{
    public class LanguageTests
    {
        static string InCulture(string culture, string key)
        {
            // The culture is restored in finally, so a throwing lookup cannot leak zh-TW or zh-CN
            // into later tests.
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            try { return CResourceManager.GetValue(key); }
            finally { Thread.CurrentThread.CurrentCulture = before; }
        }

        [Fact]
        public void ZhTwPicksTraditionalAndKeysIgnoreCase()
        {
            Assert.Equal("第一步：檢測系統網址", InCulture("zh-TW", "deployment.step1"));
            // zh-HK is expected to fall back to the same text the zh-CN tests see, and the
            // mixed-case key must still match.
            Assert.Equal("第一步：检测系统网址", InCulture("zh-HK", "Deployment.Step1"));
        }

        [Fact]
        public void EveryKeyTheCodeAsksForIsInBothResources()
        {
            // The source folder sits four levels above the test binaries.
            string src = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../src");
            // Only keys written as string literals inside GetValue(...) are found; keys built at
            // run time are not checked.
            string[] keys = Directory.GetFiles(src, "*.cs")
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"GetValue\(""([^""]+)""\)").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToArray();
            // A known key must be among the matches, so a wrong path or pattern cannot make the
            // loop pass on no keys.
            Assert.Contains("DOWNLOAD.CANCEL", keys);
            foreach (string key in keys)
            {
                // A lookup that returns null or echoes the key back counts as a missing entry.
                Assert.False(InCulture("zh-CN", key) == null || InCulture("zh-CN", key) == key, key);
                Assert.False(InCulture("zh-TW", key) == null || InCulture("zh-TW", key) == key, key);
            }
        }
    }
}
