using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Data;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;
using System.Linq;
using BrariVo.Pages;
using BrariVo.Util;
using System.Management;
using Microsoft.Win32;
using System.Security.Principal;

namespace BrariVo
{
    /// <summary>
    /// Values follow declaration order from 0, so reordering changes the numbers.
    /// </summary>
    public enum ExitCodes
    {
        Success,
        WarnPrimaryButton,
        WarnSecondaryButton,
        QuitTryLater
    }

    /// <summary>
    /// Parameterless; pages raise it to tell the window to show the next page.
    /// </summary>
    public delegate void PageClosedEventHandler();
}

namespace BrariVo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, ICoreUI
    {
        /// <summary>
        /// Start must stay first (value 0), because a failed parse falls back to it.
        /// </summary>
        private enum Pages
        {
            Start,
            Install,
            Finished,
            Restart
        }

        /// <summary>
        /// Names are matched case-sensitively against the -cmd text. none must stay first (value
        /// 0), because a failed parse yields it.
        /// </summary>
        private enum StartUpCommands
        {
            none,    // start from the top!
            jump,    // jump to somewhere
            warn,    //show a warning message
            err      //show an error message
        }

        private Win32Helper _winHelper;
        public bool skipFileLockedFlag = false; 
        private MainWindow.StartUpCommands _startupCommand = MainWindow.StartUpCommands.none;
        public bool FileLocked = false;
        /// <summary>
        /// Empty until read from the registry; an empty value makes IsFileLocked return false.
        /// </summary>
        public string installLocation;

        #region IUserInterface
        public bool InstallInProgress
        {
            get { return (bool)GetValue(InstallInProgressProperty); }
            set { SetValue(InstallInProgressProperty, value); }
        }
        #endregion

        public string EULAFileLocation
        {
            get { return (string)GetValue(EULAFileLocationProperty); }
            set { SetValue(EULAFileLocationProperty, value); }
        }

        //END: IUserInterface

        /// <summary>
        /// Used to place popup underneath VisualReferences and above form contents. Align inside-upper-right corner of popup with right-edge of window.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // offset is ignored. A 400-wide target and a 150-wide popup give X = 250, and the
            // popup's bottom edge sits 6 units above the target's top.
            CustomPopupPlacement RightEdgeAlignTop = new CustomPopupPlacement(
                new Point(
                    /* X: */ targetSize.Width - popupSize.Width,
                    /* Y: */ -6.0 - popupSize.Height),
                PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { RightEdgeAlignTop };
        }

        /// <summary>
        /// Used to place popup underneath form contents. Align inside-upper-right corner of popup with bottom-right corner of window.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Example: a 400 by 300 target and a 150-wide popup give the point (250, 306), just
            // below the bottom-right corner.
            CustomPopupPlacement RightEdgeAlignBottom = new CustomPopupPlacement(
                new Point(
                    /* X: */ targetSize.Width - popupSize.Width,
                    /* Y: */ targetSize.Height + 6.0),
                PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { RightEdgeAlignBottom };
        }

        /// <summary>
        /// Used to place popup underneath form contents. Align inside-upper-left corner of popup with bottom-left corner of window.
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Fixed small offsets; only the target height is used.
            CustomPopupPlacement LeftEdgeAlignBottom = new CustomPopupPlacement(
                new Point(
                    /* X: */ -2.0,
                    /* Y: */ targetSize.Height + 2.0),
                PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { LeftEdgeAlignBottom };
        }

        public MainWindow Actual
		{
			get { return this; }
		}

        // BEGIN: logging for debug   
        public static void LogEvent(string strLogEntry)
        {
            string strEventTarget = "- - - - -     GarlanixCapture UN Installer: MainWindow: " + strLogEntry + "\r\n";

            string sysTempPath = System.IO.Path.GetTempPath();
            string strFileTarget = (sysTempPath + "GarlanixCapture.log");
            try
            {
                // Each call opens, appends and closes the file in UTF-16. Errors are swallowed so
                // that logging can never stop the uninstaller.
                File.AppendAllText(strFileTarget, strEventTarget, Encoding.Unicode);
            }
            // Continue on these errors that may be encountered on whole file exceptions
            catch (Exception) { }
        }
        // END: loggin for debug

        string _cmdLineParam = "";

        public static readonly DependencyProperty InstallInProgressProperty = DependencyProperty.Register(
	        "InstallInProgress", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty EULAFileLocationProperty = DependencyProperty.Register(
	        "EULAFileLocation", typeof(string), typeof(MainWindow), new PropertyMetadata(""));

        public MainWindow()
        {
            LogEvent("constructor: at the start");

            Trace.TraceInformation("Mainwindow ctor");
            InitializeComponent();
            Trace.TraceInformation("Mainwindow initialized");

            // XAML page bindings, and the Inline Runs built below, resolve against this window.
            DataContext = this;//bind our IPage elements to this instance of MainWindow

            // Initialize related (effectively singletons)
            Application.Current.MainWindow.Name = "BrariVo";

            CultureObject currentCultureObj = CultureHelper.Instance.CultureObject; // grab the user's current language settings
            string exeDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location); //the exe's directory i.e. bin
            // Same value as exeDirectory; only the subfolder differs in the paths below.
            string backupProductionDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);  //production assets should be in .exe's directory
            string defaultLocalizedFilename = string.Format("{0}\\Strings\\{1}", exeDirectory, currentCultureObj.FullNameCode);  //development machines dump loc assets into string directory
            string partialLocalizedFilename = string.Format("{0}\\Strings\\{1}", exeDirectory, currentCultureObj.LanguageCode); //development machines dump loc assets into string directory
            string defaultFilename = string.Format("{0}\\Strings\\{1}", exeDirectory, "en"); //development machines dump loc assets into string directory
            string backupLocalizedFilename = string.Format("{0}\\Resources\\Strings\\{1}", backupProductionDir, currentCultureObj.FullNameCode); //production machines dump loc assets next to the .exe i.e. ../../../bin
            string backupPartialLocalizedFilename = string.Format("{0}\\Resources\\Strings\\{1}", backupProductionDir, currentCultureObj.LanguageCode); //production machines dump loc assets next to the .exe i.e. ../../../bin
            string backupDefaultFilename = string.Format("{0}\\Resources\\Strings\\{1}", backupProductionDir, "en"); //production machines dump loc assets next to the .exe i.e. ../../../bin
            const string modelName = "coreui";  //name of this installer's string model

            string stringDictOutputPath;
            // The candidates are tried in this order, most specific culture first, and the folder
            // where the model was found is returned through stringDictOutputPath.
            StringDictionary coreUiStrings = ModelFactory<StringDictionary>.CreateModel(modelName, out stringDictOutputPath,
                        defaultLocalizedFilename, //try /bin/language-country first on development machines i.e. bin/en-US
                        partialLocalizedFilename, //try /bin/language on development machines i.e. bin/en
                        defaultFilename, //try /bin on development machines
                        backupLocalizedFilename, // try /ResourceStrings/language-country
                        backupPartialLocalizedFilename, //try /ResourceStrings/en
                        backupDefaultFilename);

            //load the localized licenses
            //
            //development machine scenario is /bin/License_calvara.rtf or /bin/License.rtf
            //production machine runtime i.e. never seen directory is .exe's directory (which is the also the directory above the installer's /bin for now, until prod is more mature
            //bin/Licence_calvara.rtf in Japan
            int geoId = RegionHelper.GetUserGeoId();
            // The model's output path is used as a folder. "C:\App\Strings\en-US" gives
            // "C:\App\Strings\en-US\License.rtf", or License_calvara.rtf when geoId is 122 and the
            // language is en.
            stringDictOutputPath = string.Format("{0}\\License{1}.rtf", stringDictOutputPath,
                    (geoId == 122 && currentCultureObj.LanguageCode == "en") ? "_calvara" : "");

            // If the file is missing, EULAFileLocation keeps its default of "".
            if (File.Exists(stringDictOutputPath))
            {
                EULAFileLocation = stringDictOutputPath;
            }

            //apply localized resources into the framework
            if (coreUiStrings != null)
            {
                List<string> specialStrings = null;
                ResourceDictionary dict = new ResourceDictionary();
                
                foreach (StringDictionaryElement element in coreUiStrings.Strings)
                {
                    //there's some extra stuff....process the %%key%% references
                    bool applyingSpecialStrings = false;
                    if (element.Text != null && element.Text.Contains("%%"))
                    {
                        StringBuilder strBuilder = new StringBuilder();
                        // Splitting on "%%" alternates literal text and keys. "A %%x%% B" gives
                        // ["A ", "x", " B"], and "x" is replaced by its looked-up text, or by "x"
                        // itself if missing.
                        Queue<string> tokenQueue = new Queue<string>(element.Text.Split(new string[] { "%%" }, StringSplitOptions.None));

                        while (tokenQueue.Count > 0)
                        {
                            strBuilder.Append(tokenQueue.Dequeue());
                            if (tokenQueue.Count > 0)
                            {
                                string currentKey = tokenQueue.Dequeue();
                                if (tokenQueue.Count > 0)
                                {
                                    strBuilder.Append(coreUiStrings.GetText(currentKey, currentKey));
                                }
                                else
                                {
                                    // A final segment with no closing marker is kept as literal
                                    // text. "50%% off" becomes "50 off".
                                    strBuilder.Append(currentKey);
                                }
                            }
                        }

                        element.Text = strBuilder.ToString();
                    }

                    // There is some extra stuff like: %locNSIS-PageReinstallDesc% that needs to be swapped out.
                    if (element.Text != null && element.Text.Contains("%"))
                    {
                        // A name holds no space or '%', so "50% and 20%" is left as it is.
                        Regex regex = new Regex("%([^%\\s]+)%");
                        MatchCollection matches = regex.Matches(element.Text);

                        // If we don't do this, we might swap out a locString before we swap out the locString that contains %locString%.
                        foreach (Match match in matches)
                        {
                            GroupCollection groups = match.Groups;// Item 1 is what we are looking for.
                            // The name is escaped so that regex metacharacters in a key match
                            // literally. Replace swaps every occurrence of that token, not just
                            // the current match.
                            Regex r = new Regex(string.Format("%{0}%", Regex.Escape(groups[1].Value)));
                            // TryFindResource searches this window and application resources. dict
                            // is merged only after the loop, so keys from this same string file
                            // are not found here.
                            string value = TryFindResource(groups[1].Value) as string;
                            if (value == null)
                            {
                                // An unresolved name keeps the bare word without its percent
                                // signs. "%DeviceName%" becomes "DeviceName", which the Span step
                                // below then splits on.
                                value = groups[1].Value;
                            }

                            element.Text = r.Replace(element.Text, value);
                        }

                        applyingSpecialStrings = true;
                    }

                    //dynamically create a Span element to hold weird binds like: "You must close the following Calbelia applications: %DeviceName%"
                    if (element.Text != null)
                    {
                        if (applyingSpecialStrings)
                        {
                            // Find the strings that need replaced.
                            specialStrings = new List<string>();
                            specialStrings.Add("DeviceName");
                            specialStrings.Add("DeviceList");

                            foreach (string bindName in specialStrings)
                            {
                                if (element.Text != null && element.Text.Contains(bindName))
                                {
                                    Span span = new Span();
                                    // Each occurrence of bindName becomes a Run bound one-way to
                                    // the same-named property on this window. "Close: DeviceList"
                                    // gives ["Close: ", Run(DeviceList), ""].
                                    Queue<string> inlineQueue = new Queue<string>(element.Text.Split(new string[] { bindName }, StringSplitOptions.None));
                                    while (inlineQueue.Count > 0)
                                    {
                                        span.Inlines.Add(inlineQueue.Dequeue());
                                        if (inlineQueue.Count > 0)
                                        {
                                            Run run = new Run();
                                            Binding binding = new Binding(bindName);
                                            binding.Source = this;
                                            binding.Mode = BindingMode.OneWay;
                                            run.SetBinding(Run.TextProperty, binding);
                                            span.Inlines.Add(run);
                                        }
                                    }

                                    // The indexer replaces an entry of the same key, so a text
                                    // holding both names keeps the later one's span.
                                    dict[element.Key + "Inline"] = span;
                                }
                            }
                        }
                    }

                    // A duplicate key in the string file throws here and aborts the constructor.
                    dict.Add(element.Key, element.Text);
                }

                this.Resources.MergedDictionaries.Add(dict);
            }
            // there is no try catch for Resources .TryFindResource() because it won't break. you'll get a null string back.





            //Getting cmd line param
            string[] arguments = Environment.GetCommandLineArgs();
            string passedInCommandName = "";
            
            //First command line argument is always executable path
            if (arguments.Length>1)
            {
                Trace.TraceInformation("Found command line argument {0}", arguments[1]);

                ///<summary>
                ///Use Command line argument to orchestrate switch on screen
                ///Launching the Installer in any state (in either direction) by itself
                ///Install Screen: MainWindow.exe -cmd:jump -param:Install
                ///Finished Screen: MainWindow.exe -cmd:jump -param:Finished
                ///Restart Screen: MainWindow.exe -cmd:jump -param:Restart
                ///Start Screen: DEFAULT since no cmd-line params. Set here explicitly: MainWindow.exe -cmd:jump -param:Start
                /// <example>
                /// \n <CODE>MainWindow.exe -cmd:jump -param:Install</CODE>
                /// or
                /// \n <CODE>MainWindow.exe -cmd:warn -param:"This is a warning message"</CODE> 
                /// </example>///
                try
                {
                    // Arguments are matched by substring, and the loop includes arguments[0], the
                    // executable path. If a name repeats, the last one wins.
                    foreach (string parm in arguments)
                    {
                        if (parm.Contains("cmd"))
                        {
                            // Split(':')[1] keeps only the text between the first and second
                            // colon; a parameter keeps all the text after the first, so
                            // "-param:a:b" yields "a:b". A matching argument with no colon
                            // throws, and the catch below keeps whatever was already read.
                            passedInCommandName = parm.Split(':')[1];
                        }
                        else if (parm.Contains("param"))
                        {
                            _cmdLineParam = parm.Split(new char[] { ':' }, 2)[1];
                        }
                    }
                
                    //Parse out the command
                    if (passedInCommandName != "")
                    {
                        // Enum.TryParse here is case-sensitive, so "-cmd:Jump" fails. A failed
                        // parse sets the command to none (value 0), which shows the start screen.
                        Enum.TryParse(passedInCommandName, out _startupCommand);
                    }
                }
                catch (Exception)
                {
                    Trace.TraceError("Error in finding resource {0}", string.Format("Error:{0}", arguments[1]));
                }
            }

            //hook up page-closed callbacks here
            MyStartScreen.PageClosedCallback += new PageClosedEventHandler(MyStartScreen_Closed);
            MyInstallScreen.PageClosedCallback += new PageClosedEventHandler(MyInstallScreen_Closed);

            /*
             * determination of Capture Install Location is from HKEY_LOCAL_MACHINE.
             */

            RegistryKey _HKLMInstallLocationRegistryKey = null;

            string regKey = @"SOFTWARE\Calbelia\Capture";
            string value_name = "InstallLocation";

            _HKLMInstallLocationRegistryKey = Registry.LocalMachine.OpenSubKey(regKey);
            LogEvent("IsFileLocked: _HKLMInstallLocationRegistryKey = " + _HKLMInstallLocationRegistryKey);

            installLocation = "";

            if (_HKLMInstallLocationRegistryKey != null)
            {
                // GetValue falls back to "" when the value is absent, and "as string" gives null
                // for a non-string value. Directory.Exists returns false for both.
                installLocation = _HKLMInstallLocationRegistryKey.GetValue(value_name,"") as string;
                _HKLMInstallLocationRegistryKey.Close();
                LogEvent("IsFileLocked: installLocation = " + installLocation);
            }  

        } // End of MainWindow constructor


        void MyStartScreen_Closed()
        {
            LogEvent("MyStartScreen_Closed: display Install page");
        
            MyInstallScreen.Run();
            MyInstallScreen.IsHitTestVisible = false;
        }
        void MyInstallScreen_Closed()
        {
            // Any file or subfolder still present under the install location routes to the Restart
            // page instead of Finished.
            if (IsFileLocked() == true)
            {
                LogEvent("MyInstallScreen_Closed: display Restart page");

                MyRestartScreen.Run();
                MyRestartScreen.IsHitTestVisible = false;
            }
            else
            {
                LogEvent("MyInstallScreen_Closed: display Finished page");

                MyFinishedScreen.Run();
                MyFinishedScreen.IsHitTestVisible = false;
            }
        }

        //BEGIN: chrome button handlers
        #region ChromeButtonClicks

        private void OnMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            LogEvent("OnClose");

            Close();
        }

        private void BeginDrag(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion //ChromeButtonClicks
        //END: chrome button handler
        
        /// <summary>
        /// Add startup actions here or return them from the start screen to MainWindow
        /// </summary>
        private void MainWindowActual_Loaded(object sender, RoutedEventArgs e)
        {
            LogEvent("MainWindowActual_Loaded: at the start");

            _winHelper = new Win32Helper();
            Trace.TraceInformation("MainWindowLoaded.Actual()");

            Pages myPage = Pages.Start; //default action

            switch (_startupCommand)
            {
                // err and warn show only their message page, and the start screen is never run.
                case MainWindow.StartUpCommands.err:
                    Trace.TraceInformation("There is an error message {0}. Launching error message screen.",_cmdLineParam);
                    MyErrorScreen.Run(_cmdLineParam);
                    break;
                case MainWindow.StartUpCommands.warn:
                    Trace.TraceInformation("There is a warning message {0}. Launching warning message screen.",_cmdLineParam);
                    MyWarningScreen.Run(_cmdLineParam);
                    break;
                case MainWindow.StartUpCommands.jump:

                    // A name not in Pages leaves myPage as Start (value 0), so the inner default
                    // shows the start screen.
                    Enum.TryParse(_cmdLineParam, out myPage);
                
                    switch (myPage)
                    {
                        case Pages.Install:
                                MyInstallScreen.Run();
                                break;
                        case Pages.Finished:
                                MyFinishedScreen.Run();
                                break;
                        case Pages.Restart:
                                MyRestartScreen.Run();
                                break;
                        case Pages.Start:
                        default:
                            MyStartScreen.Run();
                            break;
                    }
                    break;
                case MainWindow.StartUpCommands.none:
                default:
                    Trace.TraceInformation("No error, warning, or jump message. Launching start screen.");
                    MyStartScreen.Run();
                    break;
            }
        }

        //When in middle of Install, don't allow the window to close
        private void MainWindowActual_Closing(object sender, CancelEventArgs e)
        {

            // Closing fires for the chrome close button too, so every close is refused while an
            // install runs.
            if (InstallInProgress)
            {
                // Patience is a virtue
                e.Cancel = true;
            }
        }

        private string GetCurrentUserSID()
        {
            string CurrentlyLoggedInSID = null;
            try
            {
                string WinQuery = "SELECT * FROM Win32_ComputerSystem";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(WinQuery);

                ManagementObjectCollection mObject = searcher.Get();

                // If several instances are returned, the last one wins. An empty result leaves the
                // value null, whereas an exception gives "".
                foreach (ManagementObject obj in mObject)
                {
                    // When no user is logged on interactively, username is null, the ToString call
                    // throws, and the method returns "".
                    string CurrentUserName = obj["username"].ToString();
                    NTAccount NT = new NTAccount(CurrentUserName);
                    SecurityIdentifier SID = (SecurityIdentifier)NT.Translate(typeof(SecurityIdentifier));
                    CurrentlyLoggedInSID = SID.ToString();
                }
            }
            catch (Exception)
            {
                CurrentlyLoggedInSID = "";
            }

            return CurrentlyLoggedInSID;
        }

        /// <summary>
        /// Returns true as soon as the install folder holds any file or subfolder. A missing
        /// folder, an empty path or an empty folder gives false.
        /// </summary>
        public bool IsFileLocked()
        {
            LogEvent("IsFileLocked: at the start");
            
            if (Directory.Exists(installLocation) == false)
            {
                LogEvent ("IsFileLocked: directory does not exist, returning false");
                return false;
            }

            var installDirectory = new DirectoryInfo(installLocation);

            foreach (var subDir in installDirectory.EnumerateDirectories())
            {
                LogEvent("IsFileLocked: there are subdirectory exists, returning true");
                return true; 
            }

            foreach (var file in installDirectory.EnumerateFiles())
            {                
                LogEvent("IsFileLocked: there are files exists, returning true");
                return true;
            }

            return false;
        }
    }
}
