using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace BrariVo.Util
{
    public class ModelFactory<MODEL>
    {
        public static MODEL CreateModel(string name, out string filePath, params string[] basePaths)
        {
            // Base paths are tried in order, and the search stops at the first null entry.
            for (short n = 0; n < basePaths.Length && basePaths[n] != null; n++)
            {
                MODEL __retVal = default(MODEL);
                XmlSerializer __xml = new XmlSerializer(typeof(MODEL));
                FileStream __fs = null;
                // For base "C:\Data" and name "Settings" this gives "C:\Data\Settings.xml".
                string path = string.Format(@"{0}\{1}.xml", basePaths[n], name);
                if (File.Exists(path))
                {
                    // Only a returned model keeps this value; if every candidate fails, it ends as
                    // "".
                    filePath = basePaths[n];
                    try
                    {
                        __fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        // DTDs are skipped and there is no resolver, so no external resources are
                        // fetched while reading.
                        using (XmlReader __reader = XmlReader.Create(__fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                        {
                            __retVal = (MODEL)__xml.Deserialize(__reader);
                        }
                    }
                    catch { }
                    finally
                    {
                        if (__fs != null)
                        {
                            __fs.Close();
                            __fs.Dispose();
                        }
                    }

                    // A file that is unreadable or fails to deserialize is skipped, and the next
                    // base path is tried.
                    if (__retVal != null)
                    {
                        return __retVal;
                    }
                }
            }

            filePath = "";
            return default(MODEL);
        }

        public static MODEL CreateModel(Stream stream)
        {
            MODEL __retVal = default(MODEL);
            XmlSerializer __xml = new XmlSerializer(typeof(MODEL));

            try
            {
                // Disposing the reader leaves the caller's stream open; the caller owns it.
                using (XmlReader __reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    __retVal = (MODEL)__xml.Deserialize(__reader);
                }
            }
            catch { }

            if (__retVal == null)
            {
                return default(MODEL);
            }

            return __retVal;
        }

        public static bool SerializeModel(MODEL model, string name, string basePath)
        {
            XmlSerializer __xml = new XmlSerializer(typeof(MODEL));
            FileStream __fs = null;
            string path = string.Format(@"{0}\{1}.xml", basePath, name);
            bool __retVal = true;
            try
            {
                // Creates any missing folders and does nothing if the folder exists.
                Directory.CreateDirectory(basePath);
                // FileMode.Create overwrites any existing file.
                __fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                __xml.Serialize(__fs, model);
            }
            catch (System.Exception excep)
            {
                // Any failure is logged as a warning and reported only through the false return.
                Trace.TraceWarning("SerializeModel<{0}> Caught Exception - {1}", typeof(MODEL).Name, excep.Message);
                __retVal = false;
            }
            finally
            {
                if (__fs != null)
                {
                    __fs.Close();
                    __fs.Dispose();
                }
            }

            return __retVal;
        }
    }
}
