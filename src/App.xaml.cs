using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using CleverSoftware.Framework.Services.License;
using CleverSoftware.Framework.Utils;
using CollageMaker.ViewModels;
using FBSoft.Phone.Framework;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;

namespace CollageMaker
{
    public partial class App : Application
    {
        /// <summary>
        /// Random id created on the first run and kept in isolated storage under "uniq"; sent with
        /// every stats request.
        /// </summary>
        public static string INSTALL_ID;
        public static string DATA_TO_LOAD;

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Set true once the first navigation completes and read then cleared by MainPage on load.
        /// </summary>
        private bool loadFromStorage;
        /// <summary>
        /// Flag that indicates, that need or not to load content
        /// from storage. Will be equal false if the game
        /// is continued from background mode (ApplicationService is not null) or
        /// load happens
        /// </summary>
        public bool LoadFromStorage
        {
            get { return this.loadFromStorage; }
            set { this.loadFromStorage = value; }
        }

        private Board boardRef;
        /// <summary>
        /// Accessor for last instance of 'Board' class, that
        /// displayes 'ComicImage' elements on the screen
        /// </summary>
        public Board ImageBoard
        {
            get { return boardRef; }
            set { boardRef = value; }
        }

        private WriteableBitmap lastBoardRender;

        public WriteableBitmap LastBoardRender
        {
          get { return lastBoardRender; }
          set { lastBoardRender = value; }
        }
        
        /// <summary>
        /// Accessor for MainViewModel of current page
        /// </summary>
        public MainViewModel MainViewModel
        {
            // Returns null when the current page is not MainPage, so callers must check for null.
            get
            {
                var page = RootFrame.Content as MainPage;
                return page != null ? page.mainViewModel : null;
            }
        }

        private PhotoViewModel imgToCrop;

        public PhotoViewModel ImageToCrop
        {
            get { return imgToCrop; }
            set { imgToCrop = value; }
        }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            this.loadFromStorage = false;

            if (System.Diagnostics.Debugger.IsAttached)
            {
            }

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

        }

        #region Application lifetime management methods

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {

        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // The collage is saved on both deactivation and closing so work survives either way
            // the app leaves the foreground.
            if (MainViewModel != null)
                MainViewModel.SerializeCollage();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            if (MainViewModel != null)
                MainViewModel.SerializeCollage();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }
        #endregion

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Every unhandled exception is reported with message and stack trace, whether or not a
            // debugger is attached.
            var request = new StatsRequest(null);
            request.SetData(StatsRequest.RequestType.EXCEPTION, INSTALL_ID,
                e.ExceptionObject.Message + "\n " + e.ExceptionObject.StackTrace);
            request.BeginSend();

            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;

            string uniqueID;
            
            // An empty or missing value counts as a first run and creates a new id.
            IsolatedStorageSettings.ApplicationSettings.TryGetValue("uniq", out uniqueID);

            if (!String.IsNullOrEmpty(uniqueID))
            {
                INSTALL_ID = uniqueID;
            }
            else
            {
                INSTALL_ID = Guid.NewGuid().ToString();

                // The install is reported only when a new id is made.
                var request = new StatsRequest(null);
                request.SetData(StatsRequest.RequestType.INSTALL, INSTALL_ID, null);
                request.BeginSend();

                IsolatedStorageSettings.ApplicationSettings["uniq"] = INSTALL_ID;
                IsolatedStorageSettings.ApplicationSettings.Save();

            }

            string version;
            // An update is reported only when a stored version exists and differs; a first run
            // stores the version without reporting.
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("ver", out version))
            {
                if (version != WmAppHelper.GetVersion())
                {
                    var request = new StatsRequest(null);
                    request.SetData(StatsRequest.RequestType.UPDATE, INSTALL_ID,
                        WmAppHelper.GetVersion());
                    request.BeginSend();
                }
            }

            // The current version is always stored so the next start compares against it.
            IsolatedStorageSettings.ApplicationSettings["ver"] = WmAppHelper.GetVersion();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;

            // Content loading needed
            this.loadFromStorage = true;
        }
        #endregion
    }
}
