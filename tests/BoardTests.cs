/*
 * Drives the main page's board through the scripted phone and checks where photos land, how the
 * selection, stacking, zoom, pan and radial menu react, and what the tool buttons do. Each test
 * builds photos with AddPhoto, sends gestures as text commands through Phone.Do, and reads the
 * results back from the view-model transforms, the board's children or the page's named elements.
 * The small helpers below all read live state, so they reflect the latest command.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CollageMaker.Elements;
using CollageMaker.ViewModels;
using Xunit;

namespace CollageMaker.Tests
{
    public class BoardTests : PhoneTest
    {
        /// <summary>
        /// Reads the live transform of the photo at that list index, so it shows every gesture
        /// applied so far.
        /// </summary>
        private CompositeTransform T(int index) => PhotoAt(index).Transform;
        private string ZoomText => ((TextBlock)Main.FindName("zoomTxt")).Text;
        private Canvas Canvas => (Canvas)Main.FindName("canvas");
        /// <summary>
        /// Board children are listed from bottom to top, so the last entry is the photo drawn on
        /// top.
        /// </summary>
        private static object[] BoardOrder() => Board.Children.Select(c => ((FrameworkElement)c).DataContext).ToArray();

        /// <summary>
        /// Finds the board element bound to the photo and returns the fill of the one rectangle in
        /// its grid, which is the frame: orange while selected, white otherwise.
        /// </summary>
        private Color FrameColour(int index)
        {
            var photo = Board.Children.OfType<ComicImage>().Single(c => c.DataContext == PhotoAt(index));
            return ((SolidColorBrush)((Grid)photo.Content).Children.OfType<Rectangle>().Single().Fill).Color;
        }

        [Fact]
        public void AddingAPhotoPutsIt200UnitsWideInTheMiddleAndACancelledChooserAddsNothing()
        {
            AddPhoto();
            Assert.Equal(Visibility.Collapsed, ((UIElement)Main.FindName("Tutorial")).Visibility);
            Assert.Single(Board.Children);
            // A 1000-pixel-wide default photo scaled by 0.2 comes out 200 units wide.
            Assert.Equal(0.2, T(0).ScaleX, 6);
            Assert.Equal((-100.0, -160.0), (T(0).TranslateX, T(0).TranslateY));
            // The chooser is offered no photo this time, which stands for a cancelled pick.
            Phone.Do("click Add");
            Assert.Single(Model.PhotoList);
        }

        [Fact]
        public void NewPhotosAreCentredOnTheVisiblePartOfAZoomedBoard()
        {
            // Zooms 2x about the screen point (400, 240), which leaves (400, 240) as the centre of
            // the visible area.
            Phone.Do("pinch board 400 240 400 240 2 0");
            AddPhoto(200, 100);
            // A 200 by 100 photo centred on (400, 240) has its corner at (400 - 100, 240 - 50) =
            // (300, 190).
            Assert.Equal((300.0, 190.0), (T(0).TranslateX, T(0).TranslateY));
        }

        [Fact]
        public void TapSelectsAPhotoAndRaisesItAndTheEmptyBoardOrADoubleTapUnselects()
        {
            AddPhoto();
            AddPhoto(600, 400);
            Phone.Do("tap photo 1");
            Assert.Same(PhotoAt(0), Model.selectedPhoto);
            // Tapping the lower photo moves it to the end of the children, on top of the other.
            Assert.Equal(new object[] { PhotoAt(1), PhotoAt(0) }, BoardOrder());
            Assert.Equal(Colors.Orange, FrameColour(0));
            Phone.Do("tap board");
            Assert.False(Model.IsPhotoSelected);
            Assert.Equal(Colors.White, FrameColour(0));
            // The tap selects photo 2, and the double tap then clears the selection.
            Phone.Do("tap photo 2", "doubletap photo 2");
            Assert.False(Model.IsPhotoSelected);
        }

        [Fact]
        public void DraggingAPhotoMovesItByTheDragOverTheZoomAndDropsIt()
        {
            AddPhoto();
            Phone.Do("pinch board 400 240 400 240 2 0", "drag photo 1 100 -50");
            // At 2x a 100 by -50 screen drag is 50 by -25 board units, so (-100, -160) becomes
            // (-50, -185); the drop also clears the selection.
            Assert.Equal((-50.0, -185.0), (T(0).TranslateX, T(0).TranslateY));
            Assert.False(Model.IsPhotoSelected);
        }

        [Fact]
        public void DraggingTheEmptyBoardPansItOnlyAsFarAsItCoversTheScreen()
        {
            // At 1x the board exactly fills the screen, so no pan is allowed and the translation
            // stays at zero.
            Phone.Do("drag board 100 100");
            Assert.Equal((0.0, 0.0), (Board.TTrans.TranslateX, Board.TTrans.TranslateY));
            // Zooming 2x about (400, 240) gives a translation of (-400, -240). The drag would make
            // it (-700, -740), but a 960-unit-high board on a 480-unit screen stops at -480.
            Phone.Do("pinch board 400 240 400 240 2 0", "drag board -300 -500");
            Assert.Equal((-700.0, -480.0), (Board.TTrans.TranslateX, Board.TTrans.TranslateY));
            // A translation of -700 + 1000 = 300 would bare the left edge, so it is held at 0.
            Phone.Do("drag board 1000 0");
            Assert.Equal((0.0, -480.0), (Board.TTrans.TranslateX, Board.TTrans.TranslateY));
        }

        [Fact]
        public void PinchingTheEmptyBoardZoomsAboutTheMidpointBetween1And4()
        {
            // The midpoint of (200, 100) and (600, 380) is (400, 240), which the zoom must leave
            // in place.
            Phone.Do("pinch board 200 100 600 380 2 0");
            Assert.Equal("2.0x", ZoomText);
            Assert.Equal(new Point(400, 240), Board.TransformToVisual(null).Transform(new Point(400, 240)));
            // 2 x 5 = 10 is capped at 4.
            Phone.Do("pinch board 0 0 0 0 5 0");
            Assert.Equal("4.0x", ZoomText);
            // 4 x 0.1 = 0.4 is raised to 1, and at 1x the translation goes back to zero.
            Phone.Do("pinch board 0 0 0 0 0.1 0");
            Assert.Equal("1.0x", ZoomText);
            Assert.Equal((0.0, 0.0), (Board.TTrans.TranslateX, Board.TTrans.TranslateY));
        }

        [Fact]
        public void PinchingAPhotoTurnsItAndScalesItUpTo10()
        {
            AddPhoto();
            // The pinch multiplies the 0.2 scale by 1.5 to get 0.3 and adds 30 degrees of turn.
            Phone.Do("pinch photo 1 300 200 500 280 1.5 30");
            Assert.Equal(30, T(0).Rotation);
            Assert.Equal(0.3, T(0).ScaleX, 6);
            // 0.3 x 100 = 30 is capped at 10 on both axes, and a turn of 0 keeps the rotation at
            // 30.
            Phone.Do("pinch photo 1 300 200 500 280 100 0");
            Assert.Equal((30.0, 10.0, 10.0), (T(0).Rotation, T(0).ScaleX, T(0).ScaleY));
        }

        [Fact]
        public void HoldingAPhotoShowsTheRadialMenuWithItsColourModeUntilATapPinchOrDoubleTap()
        {
            AddPhoto();
            // Sepia is applied while the photo is selected, so the menu opened by the later hold
            // must show that mode.
            Phone.Do("tap photo 1", "click Sepia", "tap board", "hold photo 1 700 100");
            var menu = Canvas.Children.OfType<RoundMenu>().Single();
            Assert.True(PhotoAt(0).IsSelected);
            // A hold at (700, 100) puts the menu at (660, 140), pulled inward from the screen
            // edges.
            Assert.Equal((660.0, 140.0), (Canvas.GetLeft(menu), Canvas.GetTop(menu)));
            Assert.Equal(Visibility.Visible, ((UIElement)menu.FindName("SepiaBG")).Visibility);
            Assert.Equal(Visibility.Collapsed, ((UIElement)menu.FindName("grayBG")).Visibility);
            Phone.Do("click btn_grayscale", "tap board");
            Assert.Equal(PhotoViewModel.ColorMode.GRAYSCALE, PhotoAt(0).currentColorMode);
            Assert.Empty(Canvas.Children.OfType<RoundMenu>());
            Phone.Do("hold photo 1 10 10");
            // The same menu instance is reused; a hold at (10, 10) is pushed in to (140, 140).
            Assert.Equal((140.0, 140.0), (Canvas.GetLeft(menu), Canvas.GetTop(menu)));
            Phone.Do("pinch board 0 0 0 0 1 0");
            Assert.Empty(Canvas.Children.OfType<RoundMenu>());
            Phone.Do("hold photo 1 400 240", "doubletap board");
            Assert.Empty(Canvas.Children.OfType<RoundMenu>());
        }

        [Fact]
        public void MoveUnderSendsTheSelectedPhotoToTheBottomAndTheZIndexesFollow()
        {
            AddPhoto();
            AddPhoto(600, 400);
            Phone.Do("tap photo 2", "click Move under");
            Assert.Equal(new object[] { PhotoAt(1), PhotoAt(0) }, BoardOrder());
            // After the reorder the z-indexes are renumbered to match the child order, from 0 at
            // the bottom.
            Assert.Equal(new[] { 0, 1 }, Board.Children.Select(c => (int)c.GetValue(Canvas.ZIndexProperty)));
            // The menu's move-back button on the other photo puts the original order back.
            Phone.Do("hold photo 1 400 240", "click btn_moveback");
            Assert.Equal(new object[] { PhotoAt(0), PhotoAt(1) }, BoardOrder());
        }

        [Fact]
        public void TheMenusRemoveButtonTakesThePhotoOffTheListAndTheBoard()
        {
            AddPhoto();
            AddPhoto(600, 400);
            var kept = PhotoAt(1);
            Phone.Do("hold photo 1 400 240", "click btn_remove");
            Assert.Equal(new[] { kept }, Model.PhotoList);
            Assert.Equal(new object[] { kept }, BoardOrder());
        }

        [Fact]
        public void TheToolsButtonOpensAndClosesTheStripInTurn()
        {
            Phone.Do("click toolsBtn", "click toolsBtn");
            // Each click alternates between the open and close storyboards, and the harness logs
            // them in order.
            Assert.EndsWith("storyboard: menuOpen\nstoryboard: menuClose\n", Output);
        }
    }
}
