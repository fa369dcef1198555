/*
 * Lets the user pick a rectangular crop region over an image and then crops the current photo to
 * it. The two corner handles keep their positions in two TranslateTransforms. Every pinch or drag
 * writes new positions into them, CheckDots clamps them to the image's on-screen bounds, and
 * UpdateCanvas derives the darkened border's origin and the crop window's size from them.
 * Accepting converts the window into fractions of the displayed image, crops and re-encodes the
 * view model's bitmap, and corrects its board transform. Both accept and cancel play the exit
 * animation and navigate back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using CollageMaker.ViewModels;
using FBSoft.Phone.Framework.ImgLib;
using System.Windows.Resources;
using System;
using System.Windows.Input;
namespace CollageMaker
{
    public partial class CropingPage : PhoneApplicationPage
    {
        public CropingPage()
        {
            InitializeComponent();

            isWindowDrag = false;
            // AcceptClick later casts this DataContext to PhotoViewModel to crop it.
            DataContext = (Application.Current as App).ImageToCrop;
            transDot1 = new TranslateTransform();
            transDot2 = new TranslateTransform();
            transBorder = new TranslateTransform();
            // Starting handle positions; neither handle has to be a particular corner, because
            // UpdateCanvas uses Min and Abs. Loaded clamps them to the image.
            transDot1.X = 100;
            transDot1.Y = 380;
            transDot2.X = 700;
            transDot2.Y = 100;
            dot1.RenderTransform = transDot1;
            dot2.RenderTransform = transDot2;
            darkenBorder.RenderTransform = transBorder;
            AnimPageIn.Begin();
        }

        private void gestures_PinchDelta(object sender, PinchGestureEventArgs e)
        {
            // Touch points 0 and 1 become the two corners directly, so a pinch redefines the
            // rectangle rather than scaling the existing one.
            Point p1 = e.GetPosition(this, 0);
            Point p2 = e.GetPosition(this, 1);
            transDot1.X = p1.X;

            transDot1.Y = p1.Y;

            transDot2.X = p2.X;
            transDot2.Y = p2.Y;

            CheckDots();
            UpdateCanvas();
       }

        private void UpdateCanvas()
        {
            // Example: dot1 at (100,380) and dot2 at (700,100) give a border origin of (100,100)
            // and a 600x280 window.
            transBorder.X = Math.Min(transDot1.X, transDot2.X);
            transBorder.Y = Math.Min(transDot1.Y, transDot2.Y);
            cropWindow.Width = Math.Abs(transDot1.X - transDot2.X);
            cropWindow.Height = Math.Abs(transDot1.Y - transDot2.Y);

        }

        private void CheckDots()
        {
            // The image's top-left corner in page coordinates; adding ActualWidth and ActualHeight
            // gives the opposite bound.
            GeneralTransform trans = img.TransformToVisual(this);
            Point p = trans.Transform(new Point(0,0));
            Point pMax = new Point(p.X + img.ActualWidth, p.Y + img.ActualHeight);
              // Each coordinate is clamped into [p, pMax] separately: with the image spanning x
              // 40..440, a handle at 500 becomes 440 and one at 10 becomes 40. During a window
              // drag this means hitting an edge shrinks the window instead of stopping it.
              transDot1.X = Math.Max(Math.Min(pMax.X, transDot1.X), p.X);
             transDot1.Y = Math.Max(Math.Min(pMax.Y, transDot1.Y), p.Y);
             transDot2.X = Math.Max(Math.Min(pMax.X, transDot2.X), p.X);
             transDot2.Y = Math.Max(Math.Min(pMax.Y, transDot2.Y), p.Y);

        }

        /// <summary>
        /// True only from a drag that starts inside cropWindow until DragCompleted.
        /// </summary>
        private bool isWindowDrag;
        private TranslateTransform transDot1 = null;
        private TranslateTransform transDot2 = null;
        private TranslateTransform transBorder = null;
        /// <summary>
        /// Transform of the handle being dragged, or null when no handle is being dragged.
        /// </summary>
        private TranslateTransform draggedDot = null;
        private void gestures_DragStarted(object sender, DragStartedGestureEventArgs e)
        {
            // A drag that starts on a handle moves only that handle, which stays dimmed until
            // DragCompleted.
            if (e.OriginalSource == dot1 || e.OriginalSource == dot2)
            {
                draggedDot = (e.OriginalSource as UIElement).RenderTransform as TranslateTransform;
                (e.OriginalSource as UIElement).Opacity = 0.5;

            }
            else
            {
                // Otherwise the whole window moves, but only if the drag started strictly inside
                // cropWindow's rendered area.
                Point p = e.GetPosition(cropWindow);
                if (p.X > 0 && p.Y > 0 && p.X < cropWindow.RenderSize.Width && p.Y < cropWindow.RenderSize.Height)
                {
                    isWindowDrag = true;
                }
            }
        }

        private void gestures_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // A handle drag takes precedence over a window drag; with neither active, the delta is
            // ignored.
            if (draggedDot != null)
            {
                draggedDot.X += e.HorizontalChange;
                draggedDot.Y += e.VerticalChange;
            }
            else
            {
                if (isWindowDrag)
                {
                    transDot1.X += e.HorizontalChange;
                    transDot1.Y += e.VerticalChange;
                    transDot2.X += e.HorizontalChange;
                    transDot2.Y += e.VerticalChange;
                }
            }
            // Clamp before redrawing, so the border never draws outside the image.
            CheckDots();
            UpdateCanvas();
            }

        private void gestures_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            // Any drag ending resets both modes and restores full opacity on both handles.
            draggedDot = null;
            isWindowDrag = false;
            dot1.Opacity = 1;
            dot2.Opacity = 1;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Layout sizes are known by Loaded, so the constructor's initial positions are first
            // clamped here.
            CheckDots();
            UpdateCanvas();
        }

        private void AcceptClick(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            // Blocks further input while the exit animation plays.
            IsHitTestVisible = false;
            Rect rect = new Rect();

            GeneralTransform trans = img.TransformToVisual(this);
            Point p = trans.Transform(new Point(0,0));
            // The window is normalized to the displayed image. Example: image at x 40 and 400
            // wide, border at x 140 and window 200 wide give X 0.25 and Width 0.5.
            rect.X = (transBorder.X - p.X)/ img.ActualWidth;
            rect.Y = (transBorder.Y- p.Y)/ img.ActualHeight;
            rect.Width = cropWindow.Width / img.ActualWidth;
            rect.Height = cropWindow.Height / img.ActualHeight;
            PhotoViewModel vm = DataContext as PhotoViewModel;
            WriteableBitmap b =  ConvertLib.CropImage(vm.picSource, rect);
            
            // Captured before SetPictureFromStream replaces picSource.
            Size prevSize = new Size(vm.picSource.PixelWidth, vm.picSource.PixelHeight);
            MemoryStream stream = new MemoryStream();
            // JPEG at quality 100, orientation 0; the stream is rewound before it is read.
            b.SaveJpeg(stream, b.PixelWidth, b.PixelHeight, 0, 100);
            stream.Seek(0, SeekOrigin.Begin);

            vm.SetPictureFromStream(stream);
            var oldTransform = vm.Transform;
            // The scale grows by the ratio of the old width to the new width so the kept part
            // keeps its on-board size: 1000 px at 0.2, cropped to 500 px, gives 0.4. Translation
            // shifts by half the pixels removed on each axis.
            oldTransform.ScaleX = oldTransform.ScaleY = prevSize.Width * oldTransform.ScaleX / b.PixelWidth;
            oldTransform.TranslateX += (prevSize.Width - b.PixelWidth) / 2;
            oldTransform.TranslateY +=( prevSize.Height - b.PixelHeight)/2;
            vm.Transform =oldTransform ;
            // Color mode is reapplied because the picture was just replaced.
            vm.ReapplyColorMode();
            AnimPageOut.Completed += new EventHandler(AnimPageOut_Completed);
            AnimPageOut.Begin();
        }

        private void AnimPageOut_Completed(object sender, EventArgs e)
        {
            try
            {
                // Any exception from GoBack is caught and ignored.
                NavigationService.GoBack();
            }
            catch (Exception)
            {
 
            }
        }
        
        private void CancelClick(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            IsHitTestVisible = false;
            AnimPageOut.Completed += new EventHandler(AnimPageOut_Completed);
            AnimPageOut.Begin();
        }

        private void gestures_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            dot1.Opacity = 0.5;
            dot2.Opacity = 0.5;
        }

        private void gestures_PinchCompleted(object sender, PinchGestureEventArgs e)
        {
            dot1.Opacity = 1;
            dot2.Opacity = 1;
        }



    }
}
