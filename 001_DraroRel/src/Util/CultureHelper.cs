using System;
using System.Threading;
using System.Windows;

namespace DraroRel.Util
{
    /// <summary>
    /// Process-wide holder of the active CultureObject. Callers go through Instance, and SetCulture
    /// replaces the culture for every later reader.
    /// </summary>
    public sealed class CultureHelper
    {
        private CultureHelper()
        {

        }

        #region Thread Safe Singleton with double-checked locking

        private static volatile CultureHelper instance;
        private static object syncRoot = new Object();
        private static CultureObject curCulture = null;

        /// <summary>
        /// Returns the one instance for the lifetime of the UI process. 
        /// If multiple threads request the instance they all receive the same instance instance.
        /// The language and culture  identified when this instance is first created.
        /// Use the SetCulture method to create a new CultureObject with a different language and culture.
        /// </summary>
        /// <returns>The CultureHelper instance</returns>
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
                            //need to do this way because of this private constructor
                            instance = new CultureHelper();

                            // Captures the thread's UI culture when the singleton is first built.
                            curCulture = new CultureObject();
                        }
                    }
                }

                return instance;
            }
        }

        public CultureObject CultureObject
        {
            get
            {
                return curCulture;
            }
        }

        /// <summary>
        /// Replaces the shared culture. Anyone holding the previous CultureObject keeps that
        /// object, which is not changed.
        /// </summary>
        public void SetCulture(string fullname)
        {
            curCulture = new CultureObject(fullname);
        }

        #endregion
    }
}
