/*
 * Model objects of any type are loaded from and saved to XML with XmlSerializer. The path-based
 * CreateModel tries each base folder in order for "<base>\<name>.xml" and returns the first file
 * that yields a non-null model, the stream-based CreateModel reads a caller's stream, and
 * SerializeModel writes "<basePath>\<name>.xml". Both readers go through CreateSafeReader. Read
 * errors are swallowed and give default(MODEL), while write errors are logged and give false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DraroRel.Util
{
    public class ModelFactory<MODEL>
    {
        public static MODEL CreateModel( string name, out String filePath, params string[] basePaths )
        {
            // Test in order
            for( short i = 0; i < basePaths.Length && basePaths[i] != null; ++i )
            {
                // The model is reset on each pass so a failed parse never returns a model from an
                // earlier folder.
                MODEL model = default( MODEL );

                // Test the file
                XmlSerializer serializer = new XmlSerializer( typeof( MODEL ) );

                FileStream stream = null;

                String localization_file_path = string.Format( @"{0}\{1}.xml", basePaths[i], name );

                if( !File.Exists( localization_file_path ) )
                {
                    continue;
                }

                // filePath receives the folder, not the full file path; with base paths "C:\a" and
                // "C:\b" where only the file under "C:\b" parses, the model is returned and
                // filePath is "C:\b".
                filePath = basePaths[i];

                try
                {
                    stream = new FileStream(localization_file_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // Any exception, such as malformed XML or a DTD, is discarded; model stays
                    // default and the loop moves on to the next folder.
                    model = (MODEL)serializer.Deserialize(CreateSafeReader(stream));
                }
                catch
                {
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }

                if( model != null )
                {
                    return model;
                }
            }

            // Sadface
            filePath = "";
            // Reached when no folder yields a model, including an empty basePaths or one whose
            // first entry is null.
            return default( MODEL );
        }

        /// <summary>
        /// The stream is neither closed nor disposed here, so the caller keeps ownership of it.
        /// </summary>
        public static MODEL CreateModel( Stream stream )
        {
            MODEL model = default( MODEL );
            XmlSerializer serializer = new XmlSerializer( typeof( MODEL ) );

            try
            {
                model = (MODEL)serializer.Deserialize(CreateSafeReader(stream));
            }
            catch
            {
            }

            return model == null ? default( MODEL ) : model;
        }

        public static Boolean SerializeModel( MODEL model, string name, String basePath )
        {
            XmlSerializer serializer = new XmlSerializer( typeof( MODEL ) );
            FileStream stream = null;

            String localization_file_path = string.Format( @"{0}\{1}.xml", basePath, name );
            Boolean success = true;

            try
            {
                // CreateDirectory builds any missing folders and does nothing if the folder
                // already exists.
                Directory.CreateDirectory( basePath );

                // FileMode.Create truncates an existing file, so a failure during Serialize can
                // leave a partly written file behind.
                stream = new FileStream(localization_file_path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                serializer.Serialize(stream, model);
            }
            catch (Exception exc)
            {
                Trace.TraceWarning("SerializeModel<{0}> Caught Exception - {1}", typeof(MODEL).Name , exc.Message);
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

        private static XmlReader CreateSafeReader( Stream stream )
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Prohibit makes any DOCTYPE throw, which the callers' catch blocks turn into a
            // default model; a null resolver stops external resources from being loaded.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return XmlReader.Create( stream, settings );
        }
    }
}
