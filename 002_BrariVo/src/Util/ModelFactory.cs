/*
 * Loads and saves XML-serialized models of any type with XmlSerializer. CreateModel reads a file
 * named after the model from the first base path that yields a result, or reads from a stream;
 * SerializeModel writes a model to basePath\name.xml. Load errors are swallowed and yield
 * default(MODEL), while save errors are traced and reported as false.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;

namespace BrariVo.Util
{
    public class ModelFactory<MODEL>
    {
        /// <summary>
        /// Tries base paths in order and stops at the first null entry: with {"C:\\a", null,
        /// "C:\\b"}, "C:\\b" is never read. When a file exists but fails to deserialize, the loop
        /// moves on to the next path; when nothing loads, filePath is "" and default(MODEL) is
        /// returned.
        /// </summary>
        public static MODEL CreateModel(string name, out string filePath, params string[] basePaths)
        {
            for (short n = 0; n < basePaths.Length && basePaths[n] != null; n++)
            {
                MODEL model = default(MODEL);
                XmlSerializer serializer = new XmlSerializer(typeof(MODEL));
                FileStream stream = null;
                string path = string.Format(@"{0}\{1}.xml", basePaths[n], name);
                if (File.Exists(path))
                {
                    // Set as soon as the file exists, before parsing, but overwritten with "" if
                    // no later path succeeds.
                    filePath = basePaths[n];
                    try
                    {
                        stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        // DTDs are ignored and no resolver is set, so external entities are not
                        // fetched while parsing.
                        using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                        {
                            model = (MODEL)serializer.Deserialize(reader);
                        }
                    }
                    catch { }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Close();
                            stream.Dispose();
                        }
                    }

                    if (model != null)
                    {
                        return model;
                    }
                }
            }

            filePath = "";
            return default(MODEL);
        }

        /// <summary>
        /// The caller's stream is read from its current position; any parse error is swallowed and
        /// default(MODEL) is returned.
        /// </summary>
        public static MODEL CreateModel(Stream stream)
        {
            MODEL model = default(MODEL);
            XmlSerializer serializer = new XmlSerializer(typeof(MODEL));

            try
            {
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    model = (MODEL)serializer.Deserialize(reader);
                }
            }
            catch { }

            if (model == null)
            {
                return default(MODEL);
            }

            return model;
        }

        public static bool SerializeModel(MODEL model, string name, string basePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MODEL));
            FileStream stream = null;
            // Builds basePath\name.xml and creates basePath first if it is missing.
            string path = string.Format(@"{0}\{1}.xml", basePath, name);
            bool success = true;
            try
            {
                Directory.CreateDirectory(basePath);
                // FileMode.Create truncates an existing file, so the previous contents are
                // replaced.
                stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                serializer.Serialize(stream, model);
            }
            catch (System.Exception excep)
            {
                // A failure is logged as a trace warning with the model type name and reported
                // only through the false return value.
                Trace.TraceWarning("SerializeModel<{0}> Caught Exception - {1}", typeof(MODEL).Name, excep.Message);
                success = false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }

            return success;
        }
    }
}
