/*
 * Pop-up photo menu whose buttons act when a touch manipulation completes. Each button forwards to
 * the matching handler on the assigned MainPage, so MainPage must be set before any button is
 * used. UpdateSelections highlights the color mode of the selected photo.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace CollageMaker.Elements
{
    public partial class RoundMenu : UserControl
    {
        MainPage _mainPage;

        public MainPage MainPage
        {
            get { return _mainPage; }
            set { _mainPage = value; }
        }

        public RoundMenu()
        {
            InitializeComponent();
        }

        public void UpdateSelections()
        {
            // Reads the selected photo through the application's MainViewModel, so the mode lookup
            // throws if no photo is selected.
            var mvm = (Application.Current as App).MainViewModel;
            var mode = mvm.selectedPhoto.currentColorMode;

            // Both highlights are cleared first, so NORMAL shows neither and at most one is ever
            // visible.
            grayBG.Visibility = Visibility.Collapsed;
            SepiaBG.Visibility = Visibility.Collapsed;

            if (mode == CollageMaker.ViewModels.PhotoViewModel.ColorMode.GRAYSCALE)
            {
                grayBG.Visibility = Visibility.Visible;
            }

            if (mode == CollageMaker.ViewModels.PhotoViewModel.ColorMode.SEPIA)
            {
                SepiaBG.Visibility = Visibility.Visible;
            }
        }

        private void btn_sepia_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.MainPage.Sepia_Click(sender, e);   
        }

        private void btn_grayscale_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.MainPage.Grayscale_Click(sender, e);
        }

        private void btn_crop_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.MainPage.Crop_Click(sender, e);
        }
        
        private void btn_moveback_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.MainPage.MoveUnder_Click(sender, e);
        }

        private void btn_remove_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.MainPage.Remove_Click(sender, e);
        }
    }
}
