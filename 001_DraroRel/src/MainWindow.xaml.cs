/*
 * Runs a WPF setup wizard in which the window builds its localized string resources, reads its
 * command line and chains page controls, so that each page's close callback starts the next page.
 * At construction, strings are loaded from a list of culture folders. Their "%%key%%" and "%name%"
 * tokens are expanded, and DeviceName or DeviceList become live bindings before the set is merged
 * into Resources. MainWindowActual_Loaded then starts the first page from the parsed command. The
 * close handlers choose later pages from shared state: the LWS flag, skipFileLockedFlag, the
 * FileLocked and InfInstallError properties, registry values, codec probes and a ping. Static
 * helpers log to a temp file and read or write registry flags, and the window refuses to close
 * while InstallInProgress is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;

using DraroRel.Util;
using DraroRel.Pages;
using BrariVo.Util;


namespace DraroRel
{
    /// <summary>
    /// Exit codes for a user's quit; they follow the Warning page's 1 and 2.
    /// </summary>
    public enum InstallError
    {
        UserQuit = 3,
        /// <summary>
        /// Takes the value 4, one above UserQuit, since no value is given.
        /// </summary>
        UserQuitStartPanel
    }

    /// <summary>
    /// Signature of each page's PageClosedCallback; the constructor chains the pages by adding a
    /// handler here that starts the next page.
    /// </summary>
    public delegate void PageClosedEventHandler();


    public partial class MainWindow : Window, ICoreUI
    {
        /// <summary>
        /// The jump parameter is matched against these names by Enum.TryParse in its case-sensitive
        /// form; numeric text parses too, so "5" gives Install.
        /// </summary>
        private enum Pages {Splash, Welcome, Analytics, LWS_UnInstall, NoInternetConnection, Install, CloseApps, Restart, Finished};
        /// <summary>
        /// Lower-case so that the text after "cmd:" parses directly, for example "cmd:warn"; none
        /// is 0 and is what a failed parse leaves.
        /// </summary>
        private enum StartUpCommands {none, jump, warn, err};
        
        /// <summary>
        /// Created only once the window has loaded, not in the constructor.
        /// </summary>
        private Win32Helper _winHelper = null;

        /// <summary>
        /// Set from a "cmd" argument in the constructor and acted on once in
        /// MainWindowActual_Loaded.
        /// </summary>
        private StartUpCommands _startupCommand = StartUpCommands.none;
        /// <summary>
        /// Text after the first ':' of a "param" argument. For err and warn it is passed to the
        /// message page, and for jump it names a Pages value.
        /// </summary>
        private string _cmdLineParam = "";
        /// <summary>
        /// Set when any argument contains "LWSInstalled". It routes the flow through the
        /// LWS_UnInstall page and makes the Install page end on the Restart page.
        /// </summary>
        private bool bLWS_is_Installed = false;

        /// <summary>
        /// Once true, IsFileLocked returns false without checking, and the Install page's close
        /// goes straight to the Restart page, ahead of every later case.
        /// </summary>
        public bool skipFileLockedFlag = false;

        /// <summary>
        /// Read once from the registry in the constructor; IsFileLocked appends "\bin" to it. It is
        /// empty when the key or value is missing.
        /// </summary>
        private static string _installLocation = null;
        /// <summary>
        /// Probe arguments that IsCodecInstalled tries in this order; the first probe that exits
        /// with code 2 ends the search.
        /// </summary>
        private static List<string> codecList = new List<string>() { "h264nvenc_probe", "h264qs2enc_probe", "h264openenc_probe" };

        // Callback from ICoreUI interface, used by Popup control to determine its placement and offset
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // Setting x to the target width minus the popup width lines the right edges up, and y
            // = -6 - popup height puts the popup's bottom 6 units above the target. For a 200-wide
            // target and a 120 by 40 popup, the point is (80, -46).
            CustomPopupPlacement VerticalAlignTop = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, -6 - popupSize.Height), PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] Positions = new CustomPopupPlacement[1]
            {
                VerticalAlignTop
            };

            return Positions;
        }

        // Callback from ICoreUI interface, used by Popup control to determine its placement and offset
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Uses the same right-edge alignment, but y = target height + 6 starts the popup 6
            // units below the target, so a 30-high target gives y = 36.
            CustomPopupPlacement VerticalAlignBottom = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6), PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] Positions = new CustomPopupPlacement[1]
            {
                 VerticalAlignBottom
            };
            return Positions;
        }

        // Callback from ICoreUI interface, used by Popup control to determine its placement and offset
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // The left edges nearly line up (x = -2), and the popup starts 2 units below the
            // target, so a 30-high target gives (-2, 32).
            CustomPopupPlacement VerticalAlignBottom = new CustomPopupPlacement(new Point(-2, targetSize.Height + 2), PopupPrimaryAxis.Vertical);

            CustomPopupPlacement[] Positions = new CustomPopupPlacement[1]
            {
                 VerticalAlignBottom
            };

            return Positions;
        }


        /// <summary>
        /// The InstallInProgressProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty InstallInProgressProperty =
            DependencyProperty.Register("InstallInProgress", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the InstallInProgress property.
        /// </summary>
        public bool InstallInProgress
        {
            // While this is true, MainWindowActual_Closing cancels every close request, including
            // the one from OnClose.
            get { return (bool)GetValue(InstallInProgressProperty); }
            set { SetValue(InstallInProgressProperty, value); }
        }


        /// <summary>
        /// The FileLockedProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty FileLockedProperty =
            DependencyProperty.Register("FileLocked", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the FileLocked property.
        /// </summary>
        public bool FileLocked
        {
            // Read in MyInstallScreen_Closed; when it is true and skipFileLockedFlag is false, the
            // Close Apps page is shown instead of a final page.
            get { return (bool)GetValue(FileLockedProperty); }
            set { SetValue(FileLockedProperty, value); }
        }


        /// <summary>
        /// The InfInstallErrorProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty InfInstallErrorProperty =
            DependencyProperty.Register("InfInstallError", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the InfInstallError property.
        /// </summary>
        public bool InfInstallError
        {
            // Cleared in the constructor and read in MyInstallScreen_Closed, where it selects the
            // error page with "Win7Res" unless a locked-file case is taken first.
            get { return (bool)GetValue(InfInstallErrorProperty); }
            set { SetValue(InfInstallErrorProperty, value); }
        }


        /// <summary>
        /// The EULAFileLocationProperty Dependency Property
        /// </summary>
        public static readonly DependencyProperty EULAFileLocationProperty =
            DependencyProperty.Register("EULAFileLocation", typeof(string), typeof(MainWindow), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets the EULAFileLocation property.
        /// </summary>
        public string EULAFileLocation
        {
            // Stays "" unless the constructor finds the License .rtf file in the strings folder.
            get { return (string)GetValue(EULAFileLocationProperty); }
            set { SetValue(EULAFileLocationProperty, value); }
        }

        public MainWindow Actual
        {
            get
            {
                // Returns the window itself, so a binding can reach the window through this
                // property.
                return this;
            }
        }

        /// <summary>
        /// Appends one line, with a fixed prefix and a CRLF ending, to EvroTra.log in the user's
        /// temp folder in UTF-16 (Encoding.Unicode). Any write failure is swallowed, so logging
        /// never stops the installer, and because the method is static the static helpers can use
        /// it too.
        /// </summary>
        public static void LogEvent(string strLogEntry)
        {
            string logMessage = "- - - - -     EvroTraInstaller: " + strLogEntry + "\r\n";
            string tempFileFolder = System.IO.Path.GetTempPath();
            string logFile = tempFileFolder + "EvroTra.log";
            try
            {
                File.AppendAllText(logFile, logMessage, System.Text.Encoding.Unicode);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the window in a fixed order: XAML controls first, then localized strings merged
        /// into Resources, then command-line parsing, then page callbacks and the install location.
        /// No page is started here; the first one starts in MainWindowActual_Loaded.
        /// </summary>
        public MainWindow()
        {
            LogEvent("MainWindow: at the start");

            Trace.TraceInformation("Mainwindow ctor");
            // Must run first, because the named page controls and the Resources used below exist
            // only after it.
            InitializeComponent();
            Trace.TraceInformation("Mainwindow initialized");

            // Set the window as its own data context. All subordinate controls should inherit this value
            DataContext = this;

            // Explicitly set the Name property on the App
            Application.Current.MainWindow.Name = "DraroRelUI";

            //
            //  Localization
            //
           CultureObject culture = CultureHelper.Instance.CultureObject;

            InfInstallError = false;

			// Both bases are the folder of the running assembly, so the two search trees differ
			// only by the Resources subfolder.
			string assystem = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			string assInstallerUI = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

			// If FullNameCode is "fr-FR" and LanguageCode is "fr", these are <dir>\Strings\fr-FR,
			// <dir>\Strings\fr and <dir>\Strings\en.
			string cultureFolderLocation = String.Format("{0}\\Strings\\{1}", assystem, culture.FullNameCode);
			string languageFolderLocation = String.Format("{0}\\Strings\\{1}", assystem, culture.LanguageCode);
			string strDefaultFolderLocation = String.Format("{0}\\Strings\\{1}", assystem, "en");

			string cultureFolderLocation2 = String.Format("{0}\\Resources\\Strings\\{1}", assInstallerUI, culture.FullNameCode);
			string languageFolderLocation2 = String.Format("{0}\\Resources\\Strings\\{1}", assInstallerUI, culture.LanguageCode);
			string strDefaultFolderLocation2 = String.Format("{0}\\Resources\\Strings\\{1}", assInstallerUI, "en");

			//look for the strings dictionary in 2 possible locations
            //	<app dir>\Strings\<language>\strings.xml
            //	<app dir>\Resources\Strings\<language>\strings.xml

            string path;
            // The six folders are passed most specific first, and each tree ends in English. The
            // path that comes back is used below as the folder holding the License file.
            StringDictionary stringDictionary = ModelFactory<StringDictionary>.CreateModel("coreui", out path, 
																		new string[] {
																		cultureFolderLocation,
																		languageFolderLocation,
																		strDefaultFolderLocation,
																		cultureFolderLocation2,
																		languageFolderLocation2,
																		strDefaultFolderLocation2
			});

			// Look to see if there is a local version of the EULA for the current culture,
			// and set the EULAFileLocation var if so
			path = String.Format("{0}\\License{1}.rtf", path,
				(RegionHelper.GetUserGeoId()==122 && culture.LanguageCode == "en")
					? "_calvara"
					: "");
			// The file tested is License.rtf, or the suffixed name chosen above when the user's
			// geo ID is 122 and the language is en.
			if (File.Exists(path))
            {
                EULAFileLocation = path;
            }

 			// Load the strings
			if (stringDictionary != null)
			{
				// Collects every processed string under its Key, plus the bound spans under Key +
				// "Inline". It is merged into Resources only after the loop ends.
				ResourceDictionary stringsDictionary = new ResourceDictionary();
				foreach (StringDictionaryElement element in stringDictionary.Strings)
				{
					// Set only by the single-'%' step; only texts that went through that step are
					// scanned for DeviceName and DeviceList.
					bool bChanged = false;

					// Look for constants delimited with '%%'
					if (element.Text != null && element.Text.Contains("%%"))
                    {
                        StringBuilder sb = new StringBuilder();

                        // Look for constants delimited with '%%'
                        Queue<string> queue = new Queue<string>(element.Text.Split(new string[] { "%%" }, StringSplitOptions.None));

                        // Each pass appends a literal part and then takes a key. A key is replaced
                        // by GetText(key, key) only if another part follows it, meaning its
                        // closing "%%" was found. "a%%b" splits into ["a", "b"] and becomes "ab",
                        // with the key kept as plain text.
                        while (queue.Count > 0)
                        {
                            sb.Append(queue.Dequeue());

                            if (queue.Count > 0)
                            {
                                string key = queue.Dequeue();
                                if (queue.Count > 0)
                                {
                                    sb.Append(stringDictionary.GetText(key, key));
                                }
                                else
                                {
                                    sb.Append(key);
                                }
                            }
                        }

                        // The element's text is changed in place; substituted text is not scanned
                        // again for "%%".
                        element.Text = sb.ToString();
					}

					// Look for local resource constants (e.g. colors) delimited with '%'
					if (element.Text != null && element.Text.Contains("%"))
					{
						// A name holds no space or '%', so the percent signs of an ordinary
						// sentence stay. For example, "%a%b%c%" yields "a" and "c", and "b" stays
						// as literal text.
						Regex regex = new Regex("%([^%\\s]+)%");
						// Matches are taken from the text as it was before any replacement, so
						// each token is visited once even though element.Text changes inside the
						// loop.
						MatchCollection matches = regex.Matches(element.Text);
						foreach (Match match in matches)
						{
							GroupCollection groups = match.Groups;
							// The name is escaped so it matches literally, and Replace changes
							// every copy of the token at once; a later match with the same name
							// then finds nothing left to replace.
							Regex regex2 = new Regex(String.Format("%{0}%", Regex.Escape(groups[1].Value)));
							// TryFindResource searches from this window up to the application's
							// resources. A resource that is not a string, such as a Color, gives
							// null through 'as', and the bare name is used instead, so "%Accent%"
							// becomes "Accent".
							string s = TryFindResource(groups[1].Value) as string;
							if (s == null)
							{
								s = groups[1].Value;
							}

							element.Text = regex2.Replace(element.Text, s);
						}

						// Set whenever the text holds any '%', even with no token, so "50% off" is
						// also scanned for the special names below.
						bChanged = true;
					}

					// Bind known field names to the right object
					if (element.Text != null && bChanged)
					{

						// A text such as "%DeviceName%" with no string resource of that name
						// becomes "DeviceName" in the step above, and is turned here into a span
						// with a live binding in its place.
						List<string> specialCases = new List<string>();
						specialCases.Add("DeviceName");
						specialCases.Add("DeviceList");

						foreach (string specialCase in specialCases)
						{
							if (element.Text != null && element.Text.Contains(specialCase))
							{
								Span span = new Span();
								// Splitting on the name leaves the text around it, so "Found
								// DeviceName now" gives ["Found ", " now"], and a bound Run is put
								// between each pair.
								Queue<string> queue = new Queue<string>(element.Text.Split(new string[] { specialCase }, StringSplitOptions.None));

								while (queue.Count > 0)
								{
									span.Inlines.Add(queue.Dequeue());

                                    if (queue.Count > 0)
                                    {
                                        
                                        Run run = new Run();
                                        // One-way binding with the window as source and the name
                                        // as path, so the Run shows that property's current value
                                        // and never writes back.
                                        Binding binding = new Binding(specialCase);
                                        binding.Source = this;
                                        binding.Mode = BindingMode.OneWay;
                                        run.SetBinding(Run.TextProperty, binding);
                                        span.Inlines.Add(run);
                                    }
								}

								// The bound span is stored under Key + "Inline"; a text holding both
								// names keeps the later one's span. The plain text is still stored
								// under Key below.
								stringsDictionary[element.Key + "Inline"] = span;
							}
						}
					}

                    // Every element is stored under its Key as its final text, whether or not it
                    // changed.
                    stringsDictionary.Add(element.Key, element.Text);
				}

				// Add it to the combined set of resources
				Resources.MergedDictionaries.Add(stringsDictionary);
			}



 

            // Handle command-line params
            {
                // Element 0 is the executable path, so parsing happens only when at least one more
                // argument exists.
                string[] commandLineArgs = System.Environment.GetCommandLineArgs();
                string startupCommandString = "";

                if (commandLineArgs.Length > 1)
                {

                    Trace.TraceInformation("Found command line argument {0}", commandLineArgs[1]);

                    try
                    {
                        // Every argument is scanned, including the executable path in element 0.
                        // An argument containing "cmd" is tested before "param". A command keeps
                        // the text between the first and second ':', a parameter all the text
                        // after the first, so "param:Install" gives "Install".
                        foreach (string entry in commandLineArgs)
                        {
                            // Contains is a substring test, so any argument holding "cmd" counts.
                            // An argument with no ':' makes Split return a single part, index 1
                            // throws, and the catch below skips all remaining arguments.
                            if (entry.Contains("cmd"))
                            {
                                startupCommandString = entry.Split(':')[1];
                            }
                            else if (entry.Contains("param"))
                            {
                                // Split into at most two parts, so any further ':' stays in the
                                // value; "param:a:b" gives "a:b".
                                _cmdLineParam = entry.Split(new char[] { ':' }, 2)[1];
                            }
                            else if (entry.Contains("LWSInstalled"))
                            {
                                bLWS_is_Installed = true;
                            }
                        }
                        // Try to parse it string as startup command type
                        if (startupCommandString != "")
                        {
                            // A name that is not a StartUpCommands member leaves _startupCommand
                            // at none, because TryParse sets its out value to the default on
                            // failure.
                            Enum.TryParse(startupCommandString, out _startupCommand);
                        }
                    }
                    catch (Exception)
                    {
                        // Logs the first argument whichever entry failed; startup goes on with
                        // whatever was parsed before the failure.
                        Trace.TraceError("Error in finding resource {0}", String.Format("Error:{0}", commandLineArgs[1]));
                    }
                }

                // Register PageClosedEventHandlers

                this.MySplashScreen.PageClosedCallback += new PageClosedEventHandler(MySplashScreen_Closed);
                // Each page's close starts the next: Splash, then Welcome, then Analytics, then No
                // Internet, LWS_UnInstall or Install, with the handlers below holding the choices.
                // Restart, Finished, Error and Warning get no handler in this constructor.
                this.MyLWS_UnInstallScreen.PageClosedCallback += new PageClosedEventHandler(MyLWS_UnInstallScreen_Closed);
                this.MyWelcomeScreen.PageClosedCallback += new PageClosedEventHandler(MyWelcomeScreen_Closed);
                this.MyCloseAppsScreen.PageClosedCallback += new PageClosedEventHandler(MyCloseAppsScreen_Closed);
                this.MyAnalyticsScreen.PageClosedCallback += new PageClosedEventHandler(MyAnalyticsScreen_Closed);
                this.MyInstallScreen.PageClosedCallback += new PageClosedEventHandler(MyInstallScreen_Closed);
                this.MyNoInternetConnectionScreen.PageClosedCallback += new PageClosedEventHandler(MyNoInternetConnectionScreen_Closed);

                // Read here so that IsFileLocked has a folder to test once the install page
                // closes.
                _installLocation = GetInstallLocation();
            }
        }

        private void MySplashScreen_Closed()
        {
            LogEvent("MainWindow: splash screen closed: bLWS_is_Installed = " + bLWS_is_Installed);
            // Starts the Welcome page and then turns off its hit testing; every page change in the
            // handlers below uses the same pair of steps.
            MyWelcomeScreen.Run();
            MyWelcomeScreen.IsHitTestVisible = false;
            return;
        }

        private void MyLWS_UnInstallScreen_Closed()
        {
            LogEvent("MainWindow: LWS UnInst screen closed");
            MyInstallScreen.Run();
            MyInstallScreen.IsHitTestVisible = false;
            return;
        }

        /// <summary>
        /// Reads the DeveloperMode value as an int, and any failure gives false. Registry.GetValue
        /// returns null when the key is missing, so the cast throws and false is returned; a value
        /// that is not a DWORD fails the cast the same way.
        /// </summary>
        private bool IsDeveloperMode()
        {
            int iDeveloperMode = 0;
            try
            {
                //look in the registry for hkey_local_machine if it is SYSTEM user
                //look in the registry for hkey_current_user if it is other user
                string strRegistryPath;
                // An empty SID, which comes from a failed WMI lookup, falls back to
                // HKEY_CURRENT_USER.
                string SID = GetCurrentUserSID();
                if (SID.CompareTo("") != 0)
                {
                    strRegistryPath = @"HKEY_USERS\" + SID + @"\SOFTWARE\Calbelia\Capture";
                }
                else
                {
                    strRegistryPath = @"HKEY_CURRENT_USER\SOFTWARE\Calbelia\Capture";
                }
                string strVarName = "DeveloperMode";
                iDeveloperMode = (int)Registry.GetValue(strRegistryPath, strVarName, 0);
                return iDeveloperMode != 0;
            }
            catch
            {
                return false;
            }
        }

        private void MyWelcomeScreen_Closed()
        {
            LogEvent("MainWindow: Welcome screen closed");
            {
                LogEvent("MainWindow: Welcome screen closed: display Analytics page");
                // The Welcome page always leads to the Analytics page.
                MyAnalyticsScreen.Run();
                MyAnalyticsScreen.IsHitTestVisible = false;
            }
            return;
        }

        private void MyAnalyticsScreen_Closed()
        {
            LogEvent("MainWindow: MyAnalyticsScreen_Closed");
            
            // The ping runs only when no codec is found, since && stops at the first false. Both
            // checks block the caller, taking up to three 5000 ms probes and one 3000 ms ping.
            if (!IsCodecInstalled() && !IsServerRunning())
            {
                LogEvent("MainWindow: MyAnalyticsScreen_Closed: display no internet connection page");
                // No Internet is shown only when neither a codec nor the server is found; its
                // close then makes the same LWS or Install choice.
                MyNoInternetConnectionScreen.Run();
                MyNoInternetConnectionScreen.IsHitTestVisible = false;
            }
            else if (bLWS_is_Installed)
            {
                LogEvent("MainWindow: MyAnalyticsScreen_Closed: display LWS UnInstall page");
                // LWS_UnInstall comes before Install when the LWSInstalled argument was given, and
                // its close starts Install.
                MyLWS_UnInstallScreen.Run();
                MyLWS_UnInstallScreen.IsHitTestVisible = false;
            }
            else
            {
                LogEvent("MainWindow: MyAnalyticsScreen_Closed: display Install page");
                MyInstallScreen.Run();
                MyInstallScreen.IsHitTestVisible = false;
            }
        }

        private void MyCloseAppsScreen_Closed()
        {
            // Close Apps always returns to Install, so the two pages alternate while FileLocked
            // stays true and skipFileLockedFlag stays false.
            LogEvent("MainWindow: MyCloseAppsScreen_Closed: display Install page");
            MyInstallScreen.Run();
            MyInstallScreen.IsHitTestVisible = false;
        }

        private void MyInstallScreen_Closed()
        {
            bool bTellUserRestart = false;
            string tell_user_restart = "no";
            RegistryKey _HKLMRestartRegistryKey = null;
            string strRestartRegistryPath = @"SOFTWARE\Calbelia\Capture\Restart";
            string strRestartRegistryVarName = "TellUserRestart";

            // CreateSubKey opens the Restart key, creating it if it is missing. Only the exact
            // string "yes" counts, and a value of another type yields null through 'as'.
            _HKLMRestartRegistryKey = Registry.LocalMachine.CreateSubKey(strRestartRegistryPath, RegistryKeyPermissionCheck.ReadSubTree);
            if (_HKLMRestartRegistryKey != null)
            {
                tell_user_restart = _HKLMRestartRegistryKey.GetValue(strRestartRegistryVarName, "no") as string;
                _HKLMRestartRegistryKey.Close();
                if (tell_user_restart == "yes")
                {
                    bTellUserRestart = true;
                }
            }

            // The order of these tests sets the priority. A locked file comes first, then the skip
            // flag sends the flow to Restart before InfInstallError is checked. Next comes the
            // error page, then Restart for LWS or the registry flag, and Finished otherwise.
            if (FileLocked && !skipFileLockedFlag)
            {
                LogEvent("MainWindow: MyInstallScreen_Closed: display filelock page");
                MyCloseAppsScreen.Run();
                MyCloseAppsScreen.IsHitTestVisible = false;

            }
            else if (skipFileLockedFlag)
            {
                LogEvent("MyInstallScreen_Closed: display Restart page");
                MyRestartScreen.Run();
                MyRestartScreen.IsHitTestVisible = false;
            }
            else if (InfInstallError)
            {
                LogEvent("MainWindow: MyInstallScreen_Closed: display error page");
                // The error page gets the fixed identifier "Win7Res" rather than a command-line
                // value.
                MyErrorScreen.Run("Win7Res");
            }
            else if ((bLWS_is_Installed == true) || (bTellUserRestart == true))
            {
                LogEvent("MainWindow: MyInstallScreen_Closed: display restart page");
                MyRestartScreen.Run();
                MyRestartScreen.IsHitTestVisible = false;
            }
            else
            {
                LogEvent("MainWindow: MyInstallScreen_Closed: display Finish page");
                MyFinishedScreen.Run();
                MyFinishedScreen.IsHitTestVisible = false;
            }
        }

        private void MyNoInternetConnectionScreen_Closed()
        {
            // Makes the same choice the Analytics close makes after its connection check.
            if (bLWS_is_Installed)
            {
                LogEvent("MainWindow: MyNoInternetConnectionScreen_Closed: display LWS UnInstall page");
                MyLWS_UnInstallScreen.Run();
                MyLWS_UnInstallScreen.IsHitTestVisible = false;
            }
            else
            {
                LogEvent("MainWindow: MyNoInternetConnectionScreen_Closed: display Install page");
                MyInstallScreen.Run();
                MyInstallScreen.IsHitTestVisible = false;
            }
        }

        void OnMinimize(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        void OnClose(object sender, RoutedEventArgs e)
        {
            LogEvent("MainWindow: OnClose");
            // Goes through MainWindowActual_Closing, so nothing happens while InstallInProgress is
            // true.
            this.Close();
        }

        void BeginDrag(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void MainWindowActual_Loaded(object sender, RoutedEventArgs e)
        {
            LogEvent("MainWindow: MainWindowActual_Loaded");
            _winHelper = new Win32Helper();
            Trace.TraceInformation("MainWindowLoaded.Actual()");

            // Parse the command line startup options and take action
            switch (_startupCommand)
            {

                // err and warn show only the message page for _cmdLineParam; the wizard chain is
                // not entered from here.
                case StartUpCommands.err:
                    Trace.TraceInformation("There is an error message {0}. Launching error message screen.", _cmdLineParam);
                    MyErrorScreen.Run(_cmdLineParam);
                    break;

                case StartUpCommands.warn:
                    Trace.TraceInformation("There is a warning message {0}. Launching warning message screen.", _cmdLineParam);
                    MyWarningScreen.Run(_cmdLineParam);
                    break;

                case StartUpCommands.jump:
                    // Splash is the fallback, so a missing or unknown page name starts the wizard
                    // from the beginning; TryParse also resets the value to Splash (0) when it
                    // fails.
                    Pages eStartPage = Pages.Splash;
                    Enum.TryParse(_cmdLineParam, out eStartPage);

                    switch (eStartPage)
                    {
                        case Pages.LWS_UnInstall:
                            // Pages started by a jump keep their hit testing, unlike the pages
                            // started from the close handlers.
                            MyLWS_UnInstallScreen.Run();
                            break;

                        case Pages.Welcome:
                            MyWelcomeScreen.Run();
                            break;

                        case Pages.CloseApps:
                            MyCloseAppsScreen.Run();
                            break;

                        case Pages.Analytics:
                            MyAnalyticsScreen.Run();
                            break;

                        case Pages.Install:
                            MyInstallScreen.Run();
                            break;

                        case Pages.NoInternetConnection:
                            MyNoInternetConnectionScreen.Run();
                            break;

                        case Pages.Finished:
                            MyFinishedScreen.Run();
                            break;

                        case Pages.Restart:
                            MyRestartScreen.Run();
                            break;
                        case Pages.Splash:
                        default:
                            MySplashScreen.Run();
                            break;
                    }
                    break;

                case StartUpCommands.none:
                default:
                    Trace.TraceInformation("No error, warning, or jump message. Launching splash screen.");
                    // The normal start: with no "cmd" argument, or an unknown one, the wizard
                    // begins at Splash.
                    MySplashScreen.Run();
                    break;
            }
        }

        private void MainWindowActual_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the window from closing, by any route, while InstallInProgress is set.
            if (InstallInProgress)
            {
                e.Cancel = true;
            }
        }

        private String GetCurrentUserSID()
        {
            String SID = null;
            try
            {
                string qLocation = "SELECT * FROM Win32_ComputerSystem";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(qLocation);
                ManagementObjectCollection col = searcher.Get();

                foreach (ManagementObject mo in col)
                {
                    string userName = mo["username"].ToString();
                    NTAccount acc = new NTAccount(userName);
                    SecurityIdentifier id = (SecurityIdentifier)acc.Translate(typeof(SecurityIdentifier));
                    SID = id.ToString();
                }
            }
            catch (Exception)
            {
                SID = "";
            }
            return SID;
        }


        /// <summary>
        /// Pings the host of a fixed address with a 3000 ms timeout. Only a Success reply gives
        /// true; any exception, such as a failed name lookup, gives false.
        /// </summary>
        public static bool IsServerRunning()
        {
            Uri loginURL = new Uri("http://www.calbelia.com");
            bool result = false;
            try
            {
                Ping p = new Ping();
                PingReply reply = p.Send(loginURL.Host, 3000);
                if (reply.Status == IPStatus.Success)
                {
                    return true;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Runs the probe executable from the application base directory once per codecList entry
        /// and records the outcome as CodecInstalled in the machine hive.
        /// </summary>
        public static bool IsCodecInstalled()
        {
            LogEvent("MainWindow: IsCodecInstalled function");
            bool result = false;
            RegistryKey _HKLMCodecRegistryKey = null;
            string strRegistryPath = @"SOFTWARE\Calbelia\CalbeliaCapture";
            string strVarName = "CodecInstalled";

            // The key is opened writable and created if absent. The value is rewritten after every
            // probe, so it ends at 1 if any probe exits with 2 and at 0 if none do.
            _HKLMCodecRegistryKey = Registry.LocalMachine.CreateSubKey(strRegistryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            foreach (string codec in codecList)
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "VHMultiWriterExt2.exe";
                    LogEvent("MainWindow: check codec:" + process.StartInfo.FileName);
                    process.StartInfo.Arguments = codec;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    // Each probe is given at most 5000 ms before its exit code is read; one still
                    // running then has no exit code and counts as not installed.
                    bool exited = process.WaitForExit(5000);
                    LogEvent("MainWindow: check codec:" + process.StartInfo.FileName + " " + codec + " ExitCode = " + (exited ? process.ExitCode.ToString() : "none, still running"));
                    // Exit code 2 is the only success. If the first probe exits with 0 and the
                    // second with 2, the value goes to 0 and then 1, the third probe is never
                    // started, and true is returned.
                    if (exited && process.ExitCode == 2)
                    {
                        if (_HKLMCodecRegistryKey != null)
                        {
                            _HKLMCodecRegistryKey.SetValue(strVarName, 1);
                        }
                        result = true;
                        LogEvent("MainWindow: codec " + codec + " installed. Set registry to 1.");
                        break;
                    }
                    else
                    {
                        if (_HKLMCodecRegistryKey != null)
                        {
                            _HKLMCodecRegistryKey.SetValue(strVarName, 0);
                        }
                    }
                }
            }
            if (_HKLMCodecRegistryKey != null)
            {
                _HKLMCodecRegistryKey.Close();
            }
            return result;
        }

        /// <summary>
        /// Writes LaunchApp as the string "1" or "0" under the current user's Capture key, creating
        /// the key if needed. Nothing is written if the key comes back null.
        /// </summary>
        public static void TellInstallerToLaunchApp(bool bLaunch)
        {
            LogEvent("MainWindow: TellInstallerToLaunchApp: bLaunch = " + bLaunch);
            RegistryKey _HKCULaunchAppRegistryKey = null;
            string strRegistryPath = @"SOFTWARE\Calbelia\Capture";
            string strVarName = "LaunchApp";

            _HKCULaunchAppRegistryKey = Registry.CurrentUser.CreateSubKey(strRegistryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            LogEvent("MainWindow: TellInstallerToLaunchApp: _HKCULaunchAppRegistryKey = " + _HKCULaunchAppRegistryKey + " path = " + strRegistryPath + " variable = " + strVarName);


            if (bLaunch)
            {
                LogEvent("MainWindow: TellInstallerToLaunchApp: set flag to 1");
                if (_HKCULaunchAppRegistryKey != null)
                {
                    _HKCULaunchAppRegistryKey.SetValue(strVarName, "1");
                }
            }
            else
            {
                LogEvent("MainWindow: TellInstallerToLaunchApp: set flag to 0");
                if (_HKCULaunchAppRegistryKey != null)
                {
                    _HKCULaunchAppRegistryKey.SetValue(strVarName, "0");
                }
            }
        }

        /// <summary>
        /// Tests for a lock by renaming the bin folder to bin_1 and back, taking any failed rename
        /// as a lock. A missing folder counts as unlocked.
        /// </summary>
        public bool IsFileLocked()
        {
            LogEvent("MainWindow: IsFileLocked function");

            if (skipFileLockedFlag)
            {
                LogEvent("User clicked Continue, no need to check file locked anymore");
                return false;
            }

            String bin_folder = _installLocation + "\\bin";
            LogEvent("MainWindow: installLocation is: " + bin_folder);

            if (!Directory.Exists(bin_folder))
            {
                LogEvent("MainWindow: installLocation does not exist.");
                return false;
            }
            
            try
            {
                LogEvent("MainWindow: try to rename directory");
                // rename it to check wheteher it is locked
                Directory.Move(bin_folder, bin_folder + "_1");
            }
            catch (System.Exception e)
            {
                LogEvent("MainWindow: can't rename folder: " + bin_folder + " error code: " + e.Message);
                return true;
            }

            try
            {
                LogEvent("MainWindow: try to rename directory back");
                // rename it back
                Directory.Move(bin_folder + "_1", bin_folder);

            }
            catch (System.Exception e)
            {
                LogEvent("MainWindow: can't rename folder back: " + bin_folder + " error code: " + e.Message);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads InstallLocation from the machine hive with read-only access. A missing key or
        /// value gives "", and a value that is not a string gives null through 'as'.
        /// </summary>
        private string GetInstallLocation()
        {
            RegistryKey _HKLMInstallLocationRegistryKey = null;
            string strRegistryPath = @"SOFTWARE\Calbelia\Capture";
            string strVarName = "InstallLocation";

            _HKLMInstallLocationRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegistryPath);
            string installLocation = "";
            if (_HKLMInstallLocationRegistryKey != null)
            {
                installLocation = _HKLMInstallLocationRegistryKey.GetValue(strVarName, "") as string;
                _HKLMInstallLocationRegistryKey.Close();
            }

            return installLocation;
        }
    }
}
