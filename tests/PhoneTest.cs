/*
 * Gives each test a fresh app. The constructor sends console output into a buffer, empties the
 * isolated store, resets the trial licence, Facebook login and queued message-box answers, and
 * moves the pictures folder into a temp folder; it then starts the app and keeps its main page.
 * Helpers write solid-colour JPEGs, read single pixels and compare colours with room for JPEG
 * loss. Tests run one at a time because the console, host and settings are static.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using CleverSoftware.Framework.Services.License;
using CollageMaker.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CollageMaker.Tests
{
    /// <summary>Each test starts the app as the phone does, on an empty isolated store and pictures folder, as a
    /// trial, and reads what the app printed.</summary>
    public abstract class PhoneTest : IDisposable
    {
        private readonly StringWriter output = new StringWriter();
        protected readonly string Folder = Directory.CreateTempSubdirectory("collage").FullName;

        protected PhoneTest()
        {
            // Redirected before Restart so that what the app prints while starting is in Output
            // too.
            Console.SetOut(output);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var file in store.GetFileNames())
                    store.DeleteFile(file);
            LicenseInfo.IsTrial = true;
            FacebookTools.FBLogin.IsLoggedIn = false;
            PhoneHost.Answers.Clear();
            // Inside Folder, so Dispose also deletes the pictures the app saved.
            PhoneHost.PicturesFolder = Path.Combine(Folder, "Pictures");
            Restart();
        }

        public void Dispose() => Directory.Delete(Folder, true);

        protected string Output => output.ToString();
        protected static App App => (App)Application.Current;
        protected MainPage Main { get; private set; }
        protected MainViewModel Model => Main.mainViewModel;
        protected static Board Board => App.ImageBoard;
        protected static IsolatedStorageSettings Settings => IsolatedStorageSettings.ApplicationSettings;
        protected PhotoViewModel PhotoAt(int index) => Model.PhotoList[index];

        /// <summary>Starts the app again, as the phone does after it closed.</summary>
        protected void Restart()
        {
            Phone.Start();
            Main = (MainPage)App.RootFrame.Content;
        }

        /// <summary>A JPEG of the given size and colour, its top-left quarter white.</summary>
        protected string Photo(int width, int height, uint argb)
        {
            var bitmap = new WriteableBitmap(width, height);
            for (int i = 0; i < bitmap.Pixels.Length; ++i)
                bitmap.Pixels[i] = i % width < width / 2 && i / width < height / 2 ? -1 : (int)argb;
            // The name comes from the size alone, so a second photo of the same size replaces the
            // first.
            var path = Path.Combine(Folder, width + "x" + height + ".jpg");
            using (var file = File.Create(path))
                bitmap.SaveJpeg(file, width, height, 0, 100);
            return path;
        }

        protected void AddPhoto(int width = 1000, int height = 800, uint argb = 0xFFC86432)
        {
            Phone.Do("photo " + Photo(width, height, argb), "click Add");
        }

        protected static int Pixel(BitmapSource bitmap, int x, int y) => new WriteableBitmap(bitmap).Pixels[y * bitmap.PixelWidth + x];

        /// <summary>Colours equal but for the small loss of a JPEG.</summary>
        protected static void Near(uint expected, int actual)
        {
            // Each byte (A, R, G, B) may differ by 3: for expected 0xFFC86432, a red of 0xCA
            // passes and 0xCC fails.
            Assert.True(new[] { 24, 16, 8, 0 }.All(s => Math.Abs((int)(expected >> s & 255) - (actual >> s & 255)) <= 3),
                $"expected #{expected:X8}, got #{actual:X8}");
        }
    }
}
