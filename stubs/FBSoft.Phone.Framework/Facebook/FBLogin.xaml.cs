// Stand-in for FBSoft.Phone.Framework's Facebook login page: sign-in is not rebuilt. Its one button logs the user
// in with a new token and goes back to the page that opened it; Back leaves without logging in.
using System;
using System.Windows;
using Microsoft.Phone.Controls;

namespace FBSoft.Phone.Framework.Facebook
{
    public partial class FBLogin : PhoneApplicationPage
    {
        public FBLogin()
        {
            InitializeComponent();
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            FacebookTools.FBLogin.AccessToken = Guid.NewGuid().ToString("N");
            FacebookTools.FBLogin.IsLoggedIn = true;
            NavigationService.GoBack();
        }
    }
}
