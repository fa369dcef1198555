/*
 * Drives the collage editing page. It owns one MainViewModel as its data context and sends touch
 * gestures either to the selected photo or, when none is selected, to the board. Taps, holds,
 * drags and pinch starts pick a photo by walking from the touched Image to its Grid's
 * PhotoViewModel, and a drag end or a tap elsewhere clears the selection. A hold on a photo opens
 * a radial menu that is added to the canvas on show and removed when its hide animation ends.
 * Toolbar buttons edit the selected photo, and the save and crop buttons pass data through App
 * before navigating.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using CollageMaker.Resources;
using Microsoft.Phone.Tasks;
using CollageMaker.Elements;
using CollageMaker.ViewModels;

namespace CollageMaker
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Public because App.MainViewModel reads it from the current page to serialize the collage
        /// on deactivation and closing.
        /// </summary>
        public MainViewModel mainViewModel;
        public PhotoChooserTask photoChooser;
        private bool menuVisible;
        private RoundMenu roundMenu;

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            menuVisible = false;

            this.DataContext = mainViewModel = new MainViewModel();
            roundMenu = new RoundMenu();
            // The menu is added to the canvas on every ShowMenu call, so it must be taken off
            // again once its hide animation finishes.
            roundMenu.RoundHide.Completed += new EventHandler(RoundHide_Completed);
            roundMenu.MainPage = this;

            // Created once per page; results arrive in photoChooser_Completed rather than as a
            // return value.
            photoChooser = new PhotoChooserTask();
            photoChooser.ShowCamera = true;
            photoChooser.Completed += new EventHandler<PhotoResult>(photoChooser_Completed);
        }

        void RoundHide_Completed(object sender, EventArgs e)
        {
            canvas.Children.Remove(roundMenu);
        }

        void photoChooser_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed choice adds nothing.
            if (e.TaskResult == TaskResult.OK)
            {
                mainViewModel.AddPhoto(e.ChosenPhoto);
            }
        }

        #region Events
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Tutorial.Visibility = Visibility.Collapsed;
            try
            {
                // Any exception from Show is written to debug output and swallowed, so the page
                // stays usable.
                photoChooser.Show();
            }
            catch (Exception ite)
            {
                Debug.WriteLine(ite.Message);
            }
        }

        public void Remove_Click(object sender, RoutedEventArgs e)
        {
            mainViewModel.RemovePhoto(mainViewModel.selectedPhoto);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Saving needs at least one photo; the board is rendered before the save page is
            // opened.
            if (this.mainViewModel.PhotoList.Count > 0)
            {
                MainViewModel.MakeBoardRender();
                try
                {
                    this.NavigationService.Navigate(new Uri("/SaveCollage.xaml", UriKind.Relative));
                }
                catch (Exception ioe)
                {
                    Debug.WriteLine(ioe.ToString());
                }
            }
            else
            {
                MessageBox.Show("Before you save your collage add" +
                    " some photos to it. You can do it by taping the 'Add'" +
                    " button on the left side.");
            }
        }

        /// <summary>
        /// A selection made at drag start lasts only until the drag ends.
        /// </summary>
        private void gestures_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            if (this.mainViewModel.IsPhotoSelected)
            {
                this.mainViewModel.Unselect();
            }
        }

        private void gestures_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // While the radial menu is open, drags move neither the photo nor the board.
            if (!this.menuVisible)
            {
                if (this.mainViewModel.IsPhotoSelected)
                {
                    var transform = this.mainViewModel.selectedPhoto.Transform;
                    // The finger delta is divided by the board scale so the photo tracks the
                    // finger: at scale 2, a 100 px drag adds 50 to TranslateX, which shows as 100
                    // px on the scaled board.
                    transform.TranslateX += e.HorizontalChange / this.board.TTrans.ScaleX;
                    transform.TranslateY += e.VerticalChange / this.board.TTrans.ScaleY;

                    this.mainViewModel.selectedPhoto.Transform = transform;
                }
                else
                {
                    // With no photo selected, a drag pans the whole board.
                    this.board.Move(new Point(e.HorizontalChange, e.VerticalChange));
                }
            }
        }

        private void gestures_DragStarted(object sender, DragStartedGestureEventArgs e)
        {
            if (!this.mainViewModel.IsPhotoSelected)
            {
                this.TryToSelectObject(e.OriginalSource);
            }
        }

        #region RadialMenu

        /// <summary>
        /// Display the radial menu and center it on the 'where'
        /// parameter
        /// </summary>
        /// <param name="where">Mouse coordinates</param>
        private void ShowMenu(Point where)
        {
            canvas.Children.Add(roundMenu);
            this.roundMenu.RoundShow.Begin();
            this.roundMenu.UpdateSelections();
            this.DarkenScreen.Begin();

            where.X = Math.Max(140, Math.Min(660, where.X));
            where.Y = Math.Max(140, Math.Min(340, where.Y));

            // The position was clamped to 140–660 horizontally and 140–340 vertically, so a hold
            // at (50, 400) places the menu at (140, 340).
            Canvas.SetTop(roundMenu, where.Y);
            Canvas.SetLeft(roundMenu, where.X);

            menuVisible = true;
        }

        /// <summary>
        /// Hide (eventually) the menu begin
        /// </summary>
        private void HideMenu()
        {
            // Guarded so repeated calls do not replay the hide animation; the menu leaves the
            // canvas in RoundHide_Completed.
            if (menuVisible)
            {
                this.roundMenu.RoundHide.Begin();
                this.LightenScreen.Begin();
                menuVisible = false;
            }
        }
        #endregion

        /// <summary>
        /// Selects a photo only when the target is an Image inside a Grid whose DataContext is a
        /// PhotoViewModel, and returns true only then. Any other target, such as the board
        /// background, leaves the selection as it is.
        /// </summary>
        private bool TryToSelectObject(object target)
        {
            if (target is Image)
            {
                var img = target as Image;
                if (img.Parent is Grid)
                {
                    var grid = img.Parent as Grid;
                    if (grid.DataContext is PhotoViewModel)
                    {
                        var photoViewModel = grid.DataContext as PhotoViewModel;
                        photoViewModel.DoSelect();

                        // The Grid's parent is the photo's ComicImage, which is raised above the
                        // other photos.
                        this.board.MoveChildToTop(grid.Parent as ComicImage);
                        return true;
                    }
                }
            }

            return false;
        }

        // Gestures

        private void gestures_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // The selection is cleared first, so tapping an empty area just deselects, while
            // tapping a photo switches to it.
            this.HideMenu();
            this.mainViewModel.Unselect();
            this.TryToSelectObject(e.OriginalSource);
        }

        private void gestures_PinchDelta(object sender, PinchGestureEventArgs e)
        {
            // ApplyManipulation gets totals measured from the pinch start, which StartManipulation
            // marked.
            if (this.mainViewModel.IsPhotoSelected)
            {
                // do image transformation
                this.mainViewModel.selectedPhoto.ApplyManipulation(
                    e.TotalAngleDelta,
                    e.DistanceRatio);
            }
            else
            {
                this.board.ApplyScale(e.DistanceRatio);
                // The zoom label shows the scale to one decimal place, e.g. a scale of 2 reads
                // "2.0x".
                this.zoomTxt.Text = String.Format("{0:0.0}x", this.board.TTrans.ScaleX);
                this.board.Move(new Point(0, 0));
            }
        }

        private void gestures_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            this.HideMenu();
            // The selection is not cleared here, so a photo that is already selected keeps
            // receiving the pinch even when it starts elsewhere.
            this.TryToSelectObject(e.OriginalSource);

            if (this.mainViewModel.IsPhotoSelected)
            {
                this.mainViewModel.selectedPhoto.StartManipulation();
            }
            else
            {
                var origin = e.GetPosition(board, 0);
                var origin2 = e.GetPosition(board, 1);

                // Scaling is centred midway between the two touch points: fingers at (100, 200)
                // and (300, 400) give an origin of (200, 300).
                origin.X += (origin2.X - origin.X) / 2;
                origin.Y += (origin2.Y - origin.Y) / 2;

                this.board.StartScaling(origin);
            }
        }

        private void gestures_DoubleTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            this.HideMenu();
            this.mainViewModel.Unselect();
        }
        #endregion

        #region PageEvents
        /// <summary>
        /// Static, so the open or closed state of the tools menu is shared by every MainPage
        /// instance.
        /// </summary>
        static bool toolsVisible = false;

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.board.Init();
            if (CleverSoftware.Framework.Services.License.LicenseInfo.IsTrial)
            {
                AdMobAd.Visibility = Visibility.Visible;
            }
            else
            {
                AdMobAd.Visibility = Visibility.Collapsed;
            }

            App currentApp = Application.Current as App;
            // Registers this page's board with App so other code can reach it through
            // App.ImageBoard.
            currentApp.ImageBoard = this.board;

            if (currentApp.LoadFromStorage)
            {
                // App sets this flag after its first navigation; clearing it here means the load
                // prompt appears only on the first Loaded event, not when returning from other
                // pages.
                currentApp.LoadFromStorage = false;
                if (MainViewModel.IsSavedCollage() &&
                    MessageBox.Show("Would you like to load your previous collage?",
                    "Load Collage", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    string err;
                    // On failure the error text is reported as an exception stats request tagged
                    // with the install id before the user is told.
                    if (!this.mainViewModel.TryToDeserializeCollage(out err))
                    {
                        var req = new FBSoft.Phone.Framework.StatsRequest(null);
                        req.SetData(FBSoft.Phone.Framework.StatsRequest.RequestType.EXCEPTION,
                            App.INSTALL_ID, err);
                        req.BeginSend();

                        MessageBox.Show("Photo Collage was unable to read saved collage. Sorry!",
                        "Error appears!", MessageBoxButton.OK);
                    }
                }
            }
        }

        private void toolsBtn_Click(object sender, RoutedEventArgs e)
        {
            if (toolsVisible)
            {
                this.menuClose.Begin();
            }
            else
            {
                this.menuOpen.Begin();
            }
            // The flag flips after the animation starts, so it records the state the menu is
            // moving to.
            toolsVisible = !toolsVisible;
        }

        #endregion

        #region ToolStrip
        public void Sepia_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected photo the colour buttons do nothing.
            if (this.mainViewModel.IsPhotoSelected)
            {
                this.mainViewModel.selectedPhoto.ToggleColorMode(PhotoViewModel.ColorMode.SEPIA);
            }
        }

        public void Grayscale_Click(object sender, RoutedEventArgs e)
        {
            if (this.mainViewModel.IsPhotoSelected)
            {
                this.mainViewModel.selectedPhoto.ToggleColorMode(PhotoViewModel.ColorMode.GRAYSCALE);
            }
        }

        public void MoveUnder_Click(object sender, RoutedEventArgs e)
        {
            if (this.mainViewModel.IsPhotoSelected)
            {
                // If no board child is found for the selected photo, the button does nothing.
                var visual = this.board.FindChildren(this.mainViewModel.selectedPhoto);
                if (visual != null)
                {
                    this.board.MoveChildToBottom(visual);
                }
            }
        }
        public void Crop_Click(object sender, RoutedEventArgs e)
        {
            if (this.mainViewModel.IsPhotoSelected)
            {
                (Application.Current as App).ImageToCrop = this.mainViewModel.selectedPhoto;
                this.NavigationService.Navigate(new Uri("/CropingPage.xaml", UriKind.Relative));
            }
        }
        #endregion

        #region Very Unnecessary Methods (read: Very Bad Methods)

        private void gestures_Hold(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // Removes the menu at once, without the hide animation, before a new one may be shown;
            // ShowMenu sets menuVisible and darkens the screen again.
            if (this.menuVisible)
            {
                this.canvas.Children.Remove(this.roundMenu);
                this.LightenScreen.Begin();
                this.menuVisible = false;
            }

            // Clearing the selection means a hold on an empty area ends with nothing selected and
            // no menu.
            this.mainViewModel.Unselect();

            this.TryToSelectObject(e.OriginalSource);

            // The menu opens only when the hold landed on a photo, at a position relative to the
            // canvas.
            if (this.mainViewModel.IsPhotoSelected)
            {
                var where = e.GetPosition(canvas);
                ShowMenu(where);
            }
        }

        #endregion

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only trial users are asked. Choosing OK opens the store page and cancels the back
            // navigation, while Cancel lets it go ahead.
            if (CleverSoftware.Framework.Services.License.LicenseInfo.IsTrial)
            {
                if (MessageBox.Show("Buy 'Collage Maker' to remove ads and watermarks. Do you want to do it now?",
                    "Trial version", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    var mdt = new MarketplaceDetailTask();
                    mdt.Show();
                    e.Cancel = true;
                }
            }
        }
    }
}
