// Stand-in for FacebookTools: Facebook sign-in and upload are not rebuilt. The login state is what the login page
// set; a posted photo is written with its caption into a Facebook folder under the user's pictures folder.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FacebookTools
{
    public static class FBLogin
    {
        public static bool IsLoggedIn { get; set; }
        public static string AccessToken { get; set; }
    }
}

namespace FacebookTools.Helpers
{
    public class FBPhotoPost
    {
        public delegate void PostStatusEventHandler(object sender, PostStatusEventArgs e);

        public class PostStatusEventArgs : EventArgs { }

        public event PostStatusEventHandler PostStatus;

        public string AccessToken { get; set; }
        public string PhotoCaption { get; set; }
        public BitmapImage PhotoToPost { get; set; }

        /// <summary>Nothing is sent over HTTP here, so there is no multipart boundary to renew.</summary>
        public void ResetBoundaryString() { }

        /// <summary>Writes CAPTION.jpg and answers with PostStatus once the handler that asked has returned.</summary>
        public void PostPhoto()
        {
            var folder = Path.Combine(PhoneHost.PicturesFolder, "Facebook");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, PhotoCaption + ".jpg");
            using (var file = File.Create(path))
                new WriteableBitmap(PhotoToPost).SaveJpeg(file, PhotoToPost.PixelWidth, PhotoToPost.PixelHeight, 0, 90);
            Console.WriteLine("facebook: posted " + path);
            PhoneHost.Post(() => PostStatus?.Invoke(this, new PostStatusEventArgs()));
        }
    }
}
