/*
 * Saves the last rendered collage from App.LastBoardRender either to the phone's picture library
 * or to Facebook, naming it from txtFilename or falling back to DEFAULT_COLLAGE_NAME. Each save
 * attempt first increments a per-destination counter in isolated storage settings and sends both
 * counts in a stats request. The saving flag blocks repeat taps until navigation back completes.
 * The static fbLoginClicked flag survives the trip to the login page, so Loaded can start the
 * upload on return.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using FBSoft.Phone.Framework;
using FacebookTools.Helpers;
using System.Net.NetworkInformation;
using System.IO.IsolatedStorage;

namespace CollageMaker
{
    public partial class SaveCollage : PhoneApplicationPage
    {
        public const string DEFAULT_COLLAGE_NAME = "My Collage";
        private const string APP_FB_SAVES = "fb_saves";
        private const string APP_LIB_SAVES = "lib_saves";
        /// <summary>
        /// Static, so it is shared by every instance of this page.
        /// </summary>
        private static bool fbLoginClicked = false;
        private CleverSoftware.Framework.Services.IBusyService _busyService = null;

        public SaveCollage()
        {
            InitializeComponent();
            _busyService = new CleverSoftware.Framework.Services.RootPanelBusyService(LayoutRoot);
            saving = false;
         
        }
        private bool saving;
        private void SaveToLib_Click(object sender, RoutedEventArgs e)
        {
            // saving guards against double taps; it is cleared once navigation back
            // completes.
            if (saving)
                return;
        // The counter is increased before the save itself runs.
        IncreaseImgCountAndUpload(APP_LIB_SAVES);
            saving = true;
            _busyService.ShowBusy("Saving image...");
            WriteableBitmap target = (Application.Current as App).LastBoardRender;
            MemoryStream stream = new MemoryStream();
            // Encoded as JPEG at quality 90, then rewound so SavePicture reads from the start.
            target.SaveJpeg(stream, target.PixelWidth, target.PixelHeight, 0,90);
            stream.Seek(0, SeekOrigin.Begin);
            MediaLibrary library = new MediaLibrary();
            library.SavePicture(string.IsNullOrEmpty(txtFilename.Text) ? DEFAULT_COLLAGE_NAME : txtFilename.Text, stream);
            _busyService.HideBusy();
            NavigationService.GoBack();
            // The Navigated handler clears saving and then unsubscribes itself.
            NavigationService.Navigated += new NavigatedEventHandler(NavigationService_Navigated);
        }

        void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            // Removing with a new delegate instance works because delegates compare by target and
            // method.
            NavigationService.Navigated -= new NavigatedEventHandler(NavigationService_Navigated);
            saving = false;
        }
        private void IncreaseImgCountAndUpload(string type)
        {
            // A missing key leaves its count at 0. Example: stored fb 2 and lib 5, saving to the
            // library stores 2 and 6 and sends {"fb_saves":2,"lib_saves":6}. Any other type string
            // only resends the current counts.
            int fbCount = 0, libCount = 0;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<int>(APP_FB_SAVES, out fbCount);
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<int>(APP_LIB_SAVES, out libCount);
            if (type == APP_LIB_SAVES)
                libCount++;
            else if (type == APP_FB_SAVES)
                fbCount++;
            IsolatedStorageSettings.ApplicationSettings[APP_FB_SAVES] = fbCount;
            IsolatedStorageSettings.ApplicationSettings[APP_LIB_SAVES] = libCount;
            IsolatedStorageSettings.ApplicationSettings.Save();
            // The doubled braces are escapes, so the output has single literal braces around the
            // JSON object.
            string data = string.Format("{{\"{0}\":{1},\"{2}\":{3}}}", APP_FB_SAVES, fbCount, APP_LIB_SAVES, libCount);
            StatsRequest request = new StatsRequest(null);
            request.SetData(StatsRequest.RequestType.Saves, App.INSTALL_ID, "image upload", data);
            request.BeginSend();
        }
        private void SaveToFB_Click(object sender, RoutedEventArgs e)
        {
            if (saving)
                return;
            IncreaseImgCountAndUpload(APP_FB_SAVES);
            saving = true;
            // The counter was already incremented, so an offline attempt is still counted.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show("You must have an active internet connection in order to upload Your collage to facebook.", "Sorry!", MessageBoxButton.OK);
                saving = false;
                return;
            }
            if (!FacebookTools.FBLogin.IsLoggedIn)
            {
                // Tells Loaded, after the login page returns, that this page started the login and
                // should upload.
                fbLoginClicked = true;
                NavigationService.Navigate(new Uri("/FBSoft.Phone.Framework;component/Facebook/FBLogin.xaml", UriKind.Relative));
            }
            else
            {
                _busyService.ShowBusy("Uploading to Facebook...");
                PostToFB();
            }
        }

        /// <summary>
        /// Re-encodes the stored render and hands it to the poster as a BitmapImage, with the same
        /// caption rule as the library save.
        /// </summary>
        private void PostToFB()
        {
            WriteableBitmap target = (Application.Current as App).LastBoardRender;
            MemoryStream stream = new MemoryStream();
            target.SaveJpeg(stream, target.PixelWidth, target.PixelHeight, 0,90);
            stream.Seek(0, SeekOrigin.Begin);
            FBPhotoPost post = new FBPhotoPost();
            post.PostStatus += new FBPhotoPost.PostStatusEventHandler(post_PostStatus);
            post.ResetBoundaryString();
            post.AccessToken = FacebookTools.FBLogin.AccessToken;
            post.PhotoCaption = string.IsNullOrEmpty(txtFilename.Text) ? DEFAULT_COLLAGE_NAME : txtFilename.Text;
            post.PhotoToPost = new BitmapImage();
            post.PhotoToPost.SetSource(stream);
            post.PostPhoto();
        }

        /// <summary>
        /// Runs for whatever status the post reports; closing the box with OK resets both flags and
        /// goes back.
        /// </summary>
        void post_PostStatus(object sender, FBPhotoPost.PostStatusEventArgs e)
        {
            _busyService.HideBusy();
            if (MessageBox.Show("Upload completed!") == MessageBoxResult.OK)
            {
                fbLoginClicked = false;
                saving = false;
                NavigationService.GoBack();
                NavigationService.Navigated += new NavigatedEventHandler(NavigationService_Navigated);
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs both on first display and on return from the login page; only a
            // completed login that this page requested triggers the upload.
            if (FacebookTools.FBLogin.IsLoggedIn && fbLoginClicked)
            {
                _busyService.ShowBusy("Uploading to Facebook...");
                PostToFB();
            }
            else
            {
                // Back from the login page without logging in: the buttons save again.
                saving = false;
            }
        }

        private void txtFilename_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter moves focus from the text box to btnSave.
                btnSave.Focus();
            }
        }
    }
}
