/*
 * At startup, merges a region resource dictionary chosen from the user's nation geo ID and applies
 * any culture given as an lc: argument. Unless an argument mentions err or warn, it then registers
 * the Open message through MutexHelper and asks the app to shut down when that registration fails.
 * On exit every registered mutex is released.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;

using BrariVo.Util;

namespace BrariVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            int geoId = RegionHelper.GetUserGeoId();
            ResourceDictionary resourceDict = new ResourceDictionary();
            // Geo IDs 45 and 122 select the China and Japan dictionaries; any other ID falls back
            // to Other.xaml.
            resourceDict.Source = ( 45 == geoId ) ? new Uri("/Resources/Regions/China.xaml", UriKind.RelativeOrAbsolute) :
                                  ( 122 == geoId ) ? new Uri("/Resources/Regions/Japan.xaml", UriKind.RelativeOrAbsolute) :
                                  new Uri("/Resources/Regions/Other.xaml", UriKind.RelativeOrAbsolute);
            // Merging rather than replacing Resources keeps the resources declared in App.xaml
            // available alongside the region ones.
            this.Resources.MergedDictionaries.Add(resourceDict);
            Trace.TraceInformation("Loaded region ResourceDictionary at {0}", resourceDict.Source.ToString());

            // Parse command line args.
            string[] commandLineArgs = e.Args;
            bool mutex = true;
            foreach (string commandLineArg in commandLineArgs)
            {
                if (commandLineArg.StartsWith("lc:", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: lc:fr-FR splits into lc and fr-FR, and only fr-FR is passed on;
                    // text after any further colon is dropped.
                    string[] locales = commandLineArg.Split(new char[] { ':' });
                    if (locales.Length > 1)
                    {
                        BrariVo.Util.CultureHelper.Instance.SetCulture(locales[1]);
                        Trace.TraceInformation("Command-line culture over-ride set to {0}", locales[1]);
                    }
                }
                // Contains is a case-sensitive substring test, so any argument holding err or warn
                // anywhere, such as an lc: value, turns off the mutex check.
                if (commandLineArg.Contains("err") || commandLineArg.Contains("warn"))
                {
                    mutex = false;
                }
            }

            if (mutex)
            {
                if (!DraroRel.Util.MutexHelper.RegisterMessage(DraroRel.Util.MutexHelper.Messages.Open))
                {
                    Trace.TraceInformation("Mutex '{0}' already exists - exiting", DraroRel.Util.MutexHelper.Messages.Open);
                    // Shutdown only requests the exit, so the method carries on and base.OnStartup
                    // still runs.
                    Shutdown();
                }
            }
            else 
            {
                Trace.TraceInformation("Error or warn command line arguments found, skipped mutexing.");
            }

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Runs whether or not startup registered a mutex, since err or warn arguments skip
            // registration.
            DraroRel.Util.MutexHelper.ReleaseAll();
            base.OnExit(e);
        }
    }
}
