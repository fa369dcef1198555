/*
 * Checks how the collage outlives a run: leaving the page writes each photo to isolated storage
 * and records it in settings, and a later start may offer to load it back. Restart rebuilds the
 * app over the same settings and store, and whether the offer appears depends on
 * LicenseInfo.IsTrial. The answer to each message box shows in Output after "->", and "answer
 * cancel" sets the reply to the next box. The last test round-trips one photo through
 * XmlSerializer directly.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml.Serialization;
using CleverSoftware.Framework.Services.License;
using CollageMaker.ViewModels;
using Xunit;

namespace CollageMaker.Tests
{
    public class CollageTests : PhoneTest
    {
        /// <summary>
        /// Output logs each message box as its title and text followed by "-&gt;" and the answer
        /// given.
        /// </summary>
        private const string Offer = "message: Load Collage: Would you like to load your previous collage? -> ";

        [Fact]
        public void LeavingMainPageKeepsEachPhotoInTheStoreForTheNextRun()
        {
            AddPhoto();
            AddPhoto(600, 400);
            Phone.Do("deactivate");
            Restart();
            // Settings hold a has_save flag, the photo count and a pic_N file name for each photo.
            Assert.Equal((true, 2), ((bool)Settings["has_save"], (int)Settings["num_pics"]));
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            Assert.True(store.FileExists((string)Settings["pic_1"]));
            Assert.Equal(2, store.GetFileNames("*.jpg").Length);
        }

        [Fact]
        public void APaidStartOffersTheKeptCollageAndOkRestoresEachPhoto()
        {
            LicenseInfo.IsTrial = false;
            AddPhoto();
            // Closing the app saves the collage, so a rotation, a scale and a tint are all in the
            // saved state.
            Phone.Do("pinch photo 1 0 0 0 0 1.5 30", "click Sepia", "close");
            Restart();
            Assert.Contains(Offer + "OK", Output);
            var photo = Assert.Single(Model.PhotoList);
            // 0.2 x 1.5 gives the 0.3 scale, and the x translation keeps its value from when the
            // photo was added.
            Assert.Equal((30.0, 0.3, -100.0), (photo.Transform.Rotation, System.Math.Round(photo.Transform.ScaleX, 6), photo.Transform.TranslateX));
            Assert.Equal(PhotoViewModel.ColorMode.SEPIA, photo.currentColorMode);
            Near(0xFFA59372, Pixel(photo.Picture, 900, 700));
            Assert.Same(photo, ((FrameworkElement)Assert.Single(Board.Children)).DataContext);
        }

        [Fact]
        public void CancelLeavesTheBoardEmptyAndATrialIsOfferedNothing()
        {
            LicenseInfo.IsTrial = false;
            AddPhoto();
            // The queued cancel answers the load offer that the next start shows.
            Phone.Do("close", "answer cancel");
            Restart();
            Assert.Contains(Offer + "Cancel", Output);
            Assert.Empty(Model.PhotoList);
            LicenseInfo.IsTrial = true;
            Restart();
            // Only the paid restart's offer was answered Cancel, so the trial restart showed no
            // offer.
            Assert.Single(Output.Split(Offer), s => s.StartsWith("Cancel"));
        }

        [Fact]
        public void AKeptCollageThatCantBeReadIsReportedAndTheUserIsTold()
        {
            LicenseInfo.IsTrial = false;
            AddPhoto();
            Phone.Do("close");
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.DeleteFile((string)Settings["pic_0"]);
            Restart();
            Assert.Contains("stats: EXCEPTION " + App.INSTALL_ID + " File not found\n", Output);
            Assert.Contains("message: Error appears!: Photo Collage was unable to read saved collage. Sorry! -> OK", Output);
        }

        [Fact]
        public void BackInTrialOffersToBuyAndCancelLetsTheAppCloseKeepingTheCollage()
        {
            AddPhoto();
            Phone.Do("back");
            Assert.Contains("marketplace: ", Output);
            // The first back in trial opens the store offer instead of closing the app.
            Assert.False(Phone.Closed);
            Phone.Do("answer cancel", "back");
            Assert.True(Phone.Closed);
            Assert.True((bool)Settings["has_save"]);
        }

        [Fact]
        public void APhotoRoundTripsThroughItsXmlAndItsPictureIsReadOnce()
        {
            AddPhoto();
            var photo = PhotoAt(0);
            // Sets a non-default origin so the round trip has a value to carry.
            photo.Origin = new Point(0.25, 0.75);
            photo.ToggleColorMode(PhotoViewModel.ColorMode.GRAYSCALE);
            var serializer = new XmlSerializer(typeof(PhotoViewModel));
            var xml = new MemoryStream();
            serializer.Serialize(xml, photo);
            xml.Position = 0;
            var copy = (PhotoViewModel)serializer.Deserialize(xml);
            Assert.Equal((photo.Transform.ScaleX, photo.Transform.TranslateY), (copy.Transform.ScaleX, copy.Transform.TranslateY));
            Assert.Equal(photo.Origin, copy.Origin);
            Assert.Equal(PhotoViewModel.ColorMode.GRAYSCALE, copy.currentColorMode);
            Near(0xFF7C7C7C, Pixel(copy.Picture, 900, 700));
            xml.Position = 0;
            // Reading the same XML a second time is expected to throw InvalidOperationException.
            Assert.Throws<System.InvalidOperationException>(() => serializer.Deserialize(xml));
        }
    }
}
