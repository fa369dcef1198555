/*
 * Checks what a start does: showing the main page with its bound board, printing the page tree
 * from the console program, reporting the install or an update once, reporting a throwing handler,
 * and showing the ad banner only in trial. Restart runs a new start over the same settings, so the
 * version and install id carry over between runs.
 */
using System.IO;
using System.Windows;
using CleverSoftware.Framework.Services.License;
using Xunit;

namespace CollageMaker.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartShowsMainPageAfterItsLoadedWithTheBoardBoundToThePhotoList()
        {
            Assert.Contains("page: MainPage", Output);
            Assert.Same(App.RootFrame, App.RootVisual);
            Assert.Same(Main.FindName("board"), Board);
            Assert.Same(Model.PhotoList, Board.ItemsSource);
        }

        [Fact]
        public void ThePhoneProgramPrintsTheStartPage()
        {
            // Phone.Main reads commands from the console, and "state" prints the indented tree of
            // named elements.
            System.Console.SetIn(new StringReader("state\n"));
            Phone.Main();
            Assert.Contains("    Canvas canvas\n      Board board", Output);
            Assert.Contains("TextBlock zoomTxt \"1.0x\"", Output);
            Assert.Contains("BannerAd AdMobAd", Output);
        }

        [Fact]
        public void TheInstallIsReportedOnceAndANewVersionAsAnUpdate()
        {
            // The install id is kept in settings under uniq and reused as App.INSTALL_ID on later
            // starts.
            var id = (string)Settings["uniq"];
            Assert.Contains("stats: INSTALL " + id + " \n", Output);
            Assert.Equal("1.0.0.0", Settings["ver"]);
            Restart();
            Assert.Equal(id, App.INSTALL_ID);
            Assert.DoesNotContain("UPDATE", Output);
            // An older stored version makes the next start report an update with the current
            // version.
            Settings["ver"] = "0.9";
            Settings.Save();
            Restart();
            Assert.Contains("stats: UPDATE " + id + " 1.0.0.0\n", Output);
            Assert.Equal(1, Output.Split("stats: INSTALL").Length - 1);
        }

        [Fact]
        public void AHandlerThatThrowsIsReportedWithItsMessageAndStackTrace()
        {
            var file = Path.Combine(Folder, "note.jpg");
            // A text file with a picture name fails to decode when added.
            File.WriteAllText(file, "not a picture");
            Phone.Do("photo " + file, "click Add");
            // The stats line carries the exception message and then, after a line break, the stack
            // trace.
            Assert.Contains("stats: EXCEPTION " + App.INSTALL_ID + " The image could not be decoded.\n ", Output);
            Assert.Contains("at CollageMaker.ViewModels.PhotoViewModel.SetPictureFromStream", Output);
            Assert.Empty(Model.PhotoList);
        }

        [Fact]
        public void TheAdBannerShowsInTrialOnly()
        {
            Assert.Equal(Visibility.Visible, ((UIElement)Main.FindName("AdMobAd")).Visibility);
            LicenseInfo.IsTrial = false;
            Restart();
            Assert.Equal(Visibility.Collapsed, ((UIElement)Main.FindName("AdMobAd")).Visibility);
        }
    }
}
