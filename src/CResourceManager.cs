/*
 * Looks up localized strings by key from one of two embedded resource sets, choosing the Taiwan
 * set for the zh-TW culture and the other set for every other culture, and returns the key itself
 * when a lookup throws.
 */
using System;
using System.Resources;
using System.Text;

namespace Priratec.Windows.Forms.ClientDeployment {
    internal class CResourceManager {
        private static ResourceManager _resourceMng_CN = null;
        private static ResourceManager _resourceMng_TW = null;
        static CResourceManager() {
            System.Reflection.Assembly myAssembly;
            myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            _resourceMng_CN = new ResourceManager("Priratec.Windows.Forms.ClientDeployment.ResourceMng.CResourceData_CN", myAssembly);
            _resourceMng_TW = new ResourceManager("Priratec.Windows.Forms.ClientDeployment.ResourceMng.CResourceData_TW", myAssembly);
        }

        private CResourceManager() {}

        internal static string GetValue(string key) {
            string szRet = key;
            try {
                // Keys are upper-cased invariantly, so "title" and "Title" both look up "TITLE".
                string SearchKey = key.ToUpperInvariant();            
                string szCurNation = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
                //預設語系為CN
                //如果為TW將另作處理
                switch (szCurNation) {
                    case "zh-tw":
                        szRet = _resourceMng_TW.GetString(SearchKey);
                        break;
                    default:
                        szRet = _resourceMng_CN.GetString(SearchKey);
                        break;
                }
            } catch {
                // GetString returns null for a missing key instead of throwing, so this fallback
                // covers only thrown errors, such as an unloadable resource set.
                szRet = key;
            }
            return szRet;
        }
    }
}
