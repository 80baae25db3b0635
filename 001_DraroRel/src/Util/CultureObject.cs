using System.Globalization;
using System.Threading;
using System.Windows;

namespace DraroRel.Util
{
    public class CultureObject
    {

        public string FullNameCode { get; private set; }

        public string LanguageCode { get; private set; }

        public string CultureCode { get; private set; }

        /// <summary>
        /// "en-US" gives language "en" and culture "us"; a name with no region part, such as "fr",
        /// gives "fr" for both.
        /// </summary>
        public CultureObject()
        {
            //get the thread's current ui culture and split to pieces
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            string[] parts = ci.Name.Split('-');

            //extract the language and culture strings and force to lower case
            FullNameCode = ci.Name;
            LanguageCode = parts[0].ToLowerInvariant();
            CultureCode = parts[parts.Length > 1 ? 1 : 0].ToLowerInvariant();

            // Norwegian names are turned around: "nb-NO" becomes FullNameCode "no-nb", language
            // "no", culture "nb".
            if (LanguageCode.Equals("nb") || LanguageCode.Equals("nn"))
            {
                FullNameCode = string.Format("{0}-{1}", CultureCode, LanguageCode);
                var tmpLanguage = LanguageCode;
                LanguageCode = CultureCode;
                CultureCode = tmpLanguage;
            }
            else if (LanguageCode.Equals("zh") && CultureCode.Equals("hk"))
            {
                // Map the '-hk' culture code to '-tw'
                CultureCode = "tw";
                // "zh-HK" yields FullNameCode "zh-tw" and culture "tw".
                FullNameCode = string.Format("{0}-{1}", LanguageCode, CultureCode);
            }
        }

        /// <summary>
        /// Runs the thread-culture constructor first, so an argument with three or more parts keeps
        /// those values unchanged.
        /// </summary>
        public CultureObject(string fullname) : this()
        {
            var cultureTokens = fullname.Split('-');
            
            // Argument has both language and culture identifiers.
            if (cultureTokens.Length == 2)
            {
                // Keeps the argument's original casing; only the two codes are lowered.
                FullNameCode = fullname;
                LanguageCode = cultureTokens[0].ToLowerInvariant();
                CultureCode = cultureTokens[1].ToLowerInvariant();

                return;
            }

            // Argument has just the language identifier; use it for the culture identifier as well.
            if (cultureTokens.Length == 1)
            {
                // "fr" becomes language and culture "fr" and FullNameCode "fr-fr".
                LanguageCode = CultureCode = cultureTokens[0].ToLowerInvariant();
                FullNameCode = string.Format("{0}-{1}", CultureCode, LanguageCode);
            }
        }
    }
}
