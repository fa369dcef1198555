/*
 * Checks the save page: the board render, the trial watermark, writing to the pictures library,
 * sharing through the login page, and what happens with an empty board or no network. Clicking
 * Save renders the board into App.LastBoardRender and opens the save page. Library saves and
 * Facebook posts then both write a JPEG named from the typed text, log the save counts as stats
 * and go back to the main page. The network test runs the phone program as its own process.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using CleverSoftware.Framework.Services.License;
using Xunit;

namespace CollageMaker.Tests
{
    public class SaveTests : PhoneTest
    {
        /// <summary>
        /// The render is 2400 pixels wide, so row y starts at y x 2400.
        /// </summary>
        private static int RenderPixel(int x, int y) => App.LastBoardRender.Pixels[y * 2400 + x];

        [Fact]
        public void SavingAnEmptyBoardAsksForPhotosFirst()
        {
            Phone.Do("click Save");
            Assert.Contains("message: Before you save your collage add some photos to it.", Output);
            Assert.Same(Main, App.RootFrame.Content);
        }

        [Fact]
        public void SavingRendersTheBoardAtThreeTimesItsTransformsWithTheTrialWatermark()
        {
            AddPhoto();
            Phone.Do("pinch photo 1 0 0 0 0 1 90", "click Save");
            Assert.IsType<SaveCollage>(App.RootFrame.Content);
            // The 800 by 480 board is rendered at three times its size.
            Assert.Equal((2400, 1440), (App.LastBoardRender.PixelWidth, App.LastBoardRender.PixelHeight));
            Near(0xFFC86432, RenderPixel(1000, 1000));
            Assert.Equal(0, RenderPixel(1450, 700));
            Assert.Equal(unchecked((int)0xFF404040), RenderPixel(10, 10));
            // Zero reads as a fully transparent pixel.
            Assert.Equal(0, RenderPixel(10, 130));
        }

        [Fact]
        public void APaidRenderHasNoWatermark()
        {
            LicenseInfo.IsTrial = false;
            Restart();
            AddPhoto();
            Phone.Do("click Save");
            Assert.Equal(0, RenderPixel(10, 10));
        }

        [Fact]
        public void SavingToTheLibraryWritesTheNamedJpegAndCountsTheSave()
        {
            AddPhoto();
            Phone.Do("click Save", "type Holiday", "click btnSave");
            var file = Path.Combine(PhoneHost.PicturesFolder, "Holiday.jpg");
            Assert.Contains("busy: Saving image...\nsaved: " + file + "\nbusy: hidden\npage: MainPage\n", Output);
            Assert.Contains("stats: Saves " + App.INSTALL_ID + " image upload {\"fb_saves\":0,\"lib_saves\":1}", Output);
            var saved = new BitmapImage();
            saved.SetSource(File.OpenRead(file));
            Assert.Equal((2400, 1440), (saved.PixelWidth, saved.PixelHeight));
            Phone.Do("click Save", "click btnSave");
            // With no name typed, the file is named My Collage.
            Assert.True(File.Exists(Path.Combine(PhoneHost.PicturesFolder, "My Collage.jpg")));
            // The library save count is kept in settings and increases by one for each save.
            Assert.Equal(2, Settings["lib_saves"]);
        }

        [Fact]
        public void SharingLogsInFirstThenPostsTheRenderWithItsCaption()
        {
            AddPhoto();
            Phone.Do("click Save", "type Trip", "click Facebook", "click Log in");
            var posted = Path.Combine(PhoneHost.PicturesFolder, "Facebook", "Trip.jpg");
            Assert.Contains("page: FBLogin\npage: SaveCollage\nbusy: Uploading to Facebook...\nfacebook: posted " + posted
                + "\nbusy: hidden\nmessage: Upload completed! -> OK\npage: MainPage\n", Output);
            Assert.Contains("{\"fb_saves\":1,\"lib_saves\":0}", Output);
            Phone.Do("click Save", "click Facebook");
            // Once logged in, a second share skips the login page and posts straight away.
            Assert.EndsWith("page: SaveCollage\nstats: Saves " + App.INSTALL_ID + " image upload {\"fb_saves\":2,\"lib_saves\":0}\n"
                + "busy: Uploading to Facebook...\nfacebook: posted " + Path.Combine(PhoneHost.PicturesFolder, "Facebook", "My Collage.jpg")
                + "\nbusy: hidden\nmessage: Upload completed! -> OK\npage: MainPage\n", Output);
        }

        [Fact]
        public void BackingOutOfTheLoginLeavesBothButtonsWorking()
        {
            AddPhoto();
            Phone.Do("click Save", "click Facebook", "back", "click btnSave");
            Assert.True(File.Exists(Path.Combine(PhoneHost.PicturesFolder, "My Collage.jpg")));
            // Backing out of the login leaves the session logged out.
            Assert.False(FacebookTools.FBLogin.IsLoggedIn);
        }

        [Fact]
        public void SharingWithoutANetworkSaysSoAndSendsNothing()
        {
            // unshare -rn runs the phone program in new user and network namespaces, so it has no
            // network.
            var start = new ProcessStartInfo("unshare", "-rn dotnet Phone.dll")
            {
                WorkingDirectory = System.AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // HOME points the child process at this test's folder.
            start.Environment["HOME"] = Folder;
            using var phone = Process.Start(start);
            // The commands go in on standard input; closing it ends the script so the process
            // exits.
            phone.StandardInput.Write("photo " + Photo(100, 100, 0xFF000000) + "\nclick Add\nclick Save\nclick Facebook\n");
            phone.StandardInput.Close();
            var output = phone.StandardOutput.ReadToEnd();
            phone.WaitForExit();
            Assert.Contains("message: Sorry!: You must have an active internet connection in order to upload Your collage to facebook. -> OK\n", output);
            Assert.DoesNotContain("FBLogin", output);
            Assert.DoesNotContain("facebook:", output);
        }

        [Fact]
        public void EnterInTheNameBoxMovesTheFocusToTheSaveButton()
        {
            AddPhoto();
            Phone.Do("click Save", "key enter", "state");
            Assert.Contains("Button btnSave \"Save\" focused", Output);
        }
    }
}
