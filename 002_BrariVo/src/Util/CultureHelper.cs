using System.Globalization;
using System.Threading;

namespace BrariVo.Util
{
    /// <summary>
    /// Singelton object used to access data about culture and localization info
    /// </summary>
    public sealed class CultureHelper
    {
        private static volatile CultureHelper instance;
        private static object syncRoot = new object();
        private static CultureObject curCulture = null;

        private CultureHelper()
        {
        }

        /// <summary>
        /// Public property singelton access point
        /// </summary>
        public static CultureHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CultureHelper();

                            // Built from the current UI culture on first access; SetCulture later
                            // replaces it.
                            curCulture = new CultureObject();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Property that retrieves the culture object.
        /// </summary>
        public CultureObject CultureObject
        {
            get
            {
                return curCulture;
            }
        }
        public void SetCulture(string fullname)
        {
            curCulture = new CultureObject(fullname);
        }
    }

    /// <summary>
    /// Object used to access the currently running cultures localization info
    /// </summary>
    public class CultureObject
    {
        public string FullNameCode { get; private set; }
        public string LanguageCode { get; private set; }
        public string CultureCode { get; private set; }

        public CultureObject()
        {
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            // "en-US" splits into "en" and "us"; "zh-Hant-HK" gives "zh" and "hant", and a name
            // with no region part, such as "fr", gives "fr" for both.
            string[] l_codes = ci.Name.Split(new char[] { '-' });

            FullNameCode = ci.Name;
            LanguageCode = l_codes[0].ToLowerInvariant();
            CultureCode = l_codes[l_codes.Length > 1 ? 1 : 0].ToLowerInvariant();

            // Both norwegian languages
            if (LanguageCode.Equals("nb") || LanguageCode.Equals("nn"))
            {
                FullNameCode = string.Format("{0}-{1}", CultureCode, LanguageCode);
                string l_temp = LanguageCode;
                LanguageCode = CultureCode;
                CultureCode = l_temp;
            }
            // Map Hong Kong to 'zh-tw'
            else if (LanguageCode.Equals("zh") && CultureCode.Equals("hk"))
            {
                // "zh-HK" is reported as "zh-tw".
                CultureCode = "tw";
                FullNameCode = string.Format("{0}-{1}", LanguageCode, CultureCode);
            }
        }

        /// <summary>
        /// The current-culture values are computed first, so a name with zero or three or more
        /// parts keeps them.
        /// </summary>
        public CultureObject(string fullname) : this()
        {
            string[] l_codes = fullname.Split(new char[] { '-' });
            if(l_codes.Length == 2)
            {
                // FullNameCode keeps the caller's casing, e.g. "de-AT", while both codes are
                // lower-cased.
                FullNameCode = fullname;
                LanguageCode = l_codes[0].ToLowerInvariant();
                CultureCode = l_codes[1].ToLowerInvariant();
            }
            else if(l_codes.Length == 1)
            {
                LanguageCode = CultureCode = l_codes[0].ToLowerInvariant();
                // "fr" becomes "fr-fr", with both codes set to "fr".
                FullNameCode = string.Format("{0}-{1}", CultureCode, LanguageCode);
            }
        }
    }
}
