/*
 * Covers the photo picture edits: the sepia and grayscale tints, and the crop page with its two
 * corner dots and the window between them. The helpers read dot positions and the window size from
 * the crop page while it is the frame's content. Pixels are compared with Near against the colours
 * below.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CollageMaker.ViewModels;
using Xunit;

namespace CollageMaker.Tests
{
    public class PictureTests : PhoneTest
    {
        /// <summary>
        /// The plain photo colour and its sepia and gray versions at the sampled point.
        /// </summary>
        private const uint Colour = 0xFFC86432, Sepia = 0xFFA59372, Gray = 0xFF7C7C7C;

        /// <summary>
        /// Dot positions are stored as a translate transform on the named dot.
        /// </summary>
        private Point Dot(string name)
        {
            var t = (TranslateTransform)((UIElement)((CropingPage)App.RootFrame.Content).FindName(name)).RenderTransform;
            return new Point(t.X, t.Y);
        }

        private (double, double) Window()
        {
            var window = (Border)((CropingPage)App.RootFrame.Content).FindName("cropWindow");
            return (window.Width, window.Height);
        }

        [Fact]
        public void SepiaAndGrayscaleTintTheSelectedPhotoAndTheSameButtonTurnsItBack()
        {
            AddPhoto();
            Phone.Do("tap photo 1", "click Sepia");
            Near(Sepia, Pixel(PhotoAt(0).Picture, 900, 700));
            Phone.Do("click Grayscale");
            Near(Gray, Pixel(PhotoAt(0).Picture, 900, 700));
            Assert.Equal(PhotoViewModel.ColorMode.GRAYSCALE, PhotoAt(0).currentColorMode);
            Phone.Do("click Grayscale");
            Near(Colour, Pixel(PhotoAt(0).Picture, 900, 700));
            Assert.Equal(PhotoViewModel.ColorMode.NORMAL, PhotoAt(0).currentColorMode);
            // picSource keeps the untinted picture, while Picture carries the tint.
            Near(Colour, Pixel(PhotoAt(0).picSource, 900, 700));
        }

        [Fact]
        public void AcceptCutsThePhotoToTheWindowKeepingItsWidthCentreAndTint()
        {
            AddPhoto();
            Phone.Do("tap photo 1", "click Sepia", "click Crop");
            // The window starts between (100, 380) and (700, 100), which makes it 600 by 280.
            Assert.Equal(new Point(100, 380), Dot("dot1"));
            Assert.Equal(new Point(700, 100), Dot("dot2"));
            Assert.Equal((600.0, 280.0), Window());
            Phone.Do("click Accept");
            var photo = PhotoAt(0);
            Assert.Same(Main, App.RootFrame.Content);
            // Accept replaces the source with the window's 600 by 280 pixels.
            Assert.Equal((600, 280), (photo.picSource.PixelWidth, photo.picSource.PixelHeight));
            // 600 pixels at 1/3 scale keep the photo 200 units wide.
            Assert.Equal(1 / 3.0, photo.Transform.ScaleX, 6);
            Assert.Equal((100.0, 100.0), (photo.Transform.TranslateX, photo.Transform.TranslateY));
            Near(0xFFFFFFFF, Pixel(photo.picSource, 395, 10));
            Near(Colour, Pixel(photo.picSource, 405, 10));
            // The sepia mode is applied again to the cropped picture.
            Near(Sepia, Pixel(photo.Picture, 405, 270));
        }

        [Fact]
        public void TheDotsFollowDragsAndPinchesInsideTheImageAndCancelKeepsThePhoto()
        {
            AddPhoto();
            Phone.Do("tap photo 1", "click Crop", "drag dot1 -150 0");
            // 100 - 150 = -50 is held at the image's left edge, 0, so the window widens to 700.
            Assert.Equal(new Point(0, 380), Dot("dot1"));
            Assert.Equal((700.0, 280.0), Window());
            Phone.Do("drag cropWindow 50 10");
            // Dragging the window moves both dots by the same (50, 10).
            Assert.Equal(new Point(50, 390), Dot("dot1"));
            Assert.Equal(new Point(750, 110), Dot("dot2"));
            Phone.Do("pinch page 2000 -10 300 300 1 0");
            // The pinch's touch points become the dots, held inside the 1000-pixel image: (2000,
            // -10) becomes (1000, 0) and (300, 300) stays, giving a 700 by 300 window.
            Assert.Equal(new Point(1000, 0), Dot("dot1"));
            Assert.Equal((700.0, 300.0), Window());
            Phone.Do("click Cancel");
            Assert.Same(Main, App.RootFrame.Content);
            // Cancel returns to the main page and leaves the full 1000-pixel-wide source
            // untouched.
            Assert.Equal(1000, PhotoAt(0).picSource.PixelWidth);
        }
    }
}
