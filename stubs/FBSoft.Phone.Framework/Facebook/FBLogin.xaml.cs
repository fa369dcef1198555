// Stand-in for FBSoft.Phone.Framework's Facebook login page: sign-in is not rebuilt. When the page is shown, the
// user counts as logged in with a new token, and the page goes back to the one that opened it.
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

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            FacebookTools.FBLogin.AccessToken = Guid.NewGuid().ToString("N");
            FacebookTools.FBLogin.IsLoggedIn = true;
            NavigationService.GoBack();
        }
    }
}
