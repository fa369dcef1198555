/*
 * Hosts one photo on the collage board. Its XAML is loaded by InitializeComponent, and MainPage
 * reaches it as the parent of a photo's Grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using CollageMaker.ViewModels;

namespace CollageMaker.Elements
{
    public partial class ComicImage : UserControl
    {
        public ComicImage()
        {
            InitializeComponent();
        }

        private void GestureListener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
        }
    }
}
