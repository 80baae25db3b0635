using System;
using System.Diagnostics;
using System.Windows;
using DraroRel.Util;
using BrariVo.Util;

namespace DraroRel
{
    /// <summary>
    /// Interaction logic for App.xaml.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// OnStartup handler.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup( StartupEventArgs e )
        {
            // Get a local copy
            int region_geoid = RegionHelper.GetUserGeoId();

            // Force a resource style over-ride based upon location
            var local_region_styles = new ResourceDictionary();
            // The geo ID picks the style dictionary: 45 loads China.xaml, 122 loads Japan.xaml,
            // and anything else loads Other.xaml.
            local_region_styles.Source = (region_geoid == 45 ? new Uri( @"/Resources/Regions/China.xaml", UriKind.RelativeOrAbsolute ) : 
                                         (region_geoid == 122 ? new Uri(@"/Resources/Regions/Japan.xaml", UriKind.RelativeOrAbsolute) : 
                                                                new Uri(@"/Resources/Regions/Other.xaml", UriKind.RelativeOrAbsolute)));
            // Merged before base.OnStartup, so the StartupUri window picks up these styles when it
            // is created.
            this.Resources.MergedDictionaries.Add( local_region_styles );
            Trace.TraceInformation( "Loaded region ResourceDictionary at {0}", local_region_styles.Source.ToString() );

            // Extract a potential culture (language) over-ride
            string[] args = e.Args;

            // Testing for error on entry
            var error_mutex = true;

            foreach (var arg in args)
            {
                // The prefix match ignores case, so "lc:fr-FR" passes "fr-FR". Only the text
                // between the first and second colon is used, and a later lc: argument replaces an
                // earlier one.
                if( arg.StartsWith( "lc:", StringComparison.InvariantCultureIgnoreCase ) )
                {
                    var tokens = arg.Split( ':' );
                    if( tokens.Length > 1 )
                    {
                        CultureHelper.Instance.SetCulture( tokens[1] );
                        Trace.TraceInformation( "Command-line culture over-ride set to {0}", tokens[1] );
                    }
                }

                // Testing for no mutexing on testing
                if (arg.Contains("err") || // Need not start containing "err", for example /silent_install_err?48
                    arg.Contains("warn")) // Need not start containing "warn", for example /silent_install_warn?48 
                { 
                    // The substring test is case-sensitive. Any argument containing "err" or
                    // "warn" turns off the single-instance check for this run.
                    error_mutex = false; 
                }

            }

            // Quit if detected mutex
            if (error_mutex)
            {
                // The Open mutex is the single-instance lock. If another copy holds it, Shutdown
                // is requested, but base.OnStartup still runs below.
                if (!MutexHelper.RegisterMessage(MutexHelper.Messages.Open))
                {
                    Trace.TraceInformation("Mutex '{0}' already exists - exiting", MutexHelper.Messages.Open);
                    Shutdown();
                }
            }
            else
            {
                Trace.TraceInformation("Error or warn command line arguments found, skipped mutexing.");
            }

            base.OnStartup( e );
        }

        /// <summary>
        /// OnExit handler.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit( ExitEventArgs e )
        {
            // Releases every mutex this process registered through MutexHelper.
            MutexHelper.ReleaseAll();
            base.OnExit( e );
        }
    }
}
