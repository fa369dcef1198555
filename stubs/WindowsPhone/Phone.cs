// Stand-in for the Windows Phone SDK: pages and frame, navigation, the phone toolkit's gestures, the application
// service, tasks, the media library, the isolated storage settings and the ad banner, with just the members that
// the app's code and views use. What comes from outside the app (the chosen photo, a navigation) arrives through
// the host's queue after the handler that asked has returned (PhoneHost).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    /// <summary>Navigates the frame by URI and keeps a back stack of page instances.</summary>
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        private readonly Stack<Microsoft.Phone.Controls.PhoneApplicationPage> backStack = new Stack<Microsoft.Phone.Controls.PhoneApplicationPage>();

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool CanGoBack => backStack.Count > 0;

        public event NavigatedEventHandler Navigated;

        /// <summary>Creates the page class that the XAML at the URI names.</summary>
        public bool Navigate(Uri source)
        {
            PhoneHost.Post(() =>
            {
                var (assembly, path) = Application.Locate(source);
                var type = assembly.GetType(XamlLoader.ClassOf(assembly.GetManifestResourceStream(path)));
                var page = (Microsoft.Phone.Controls.PhoneApplicationPage)Activator.CreateInstance(type);
                if (frame.Content is Microsoft.Phone.Controls.PhoneApplicationPage current)
                    backStack.Push(current);
                Show(page);
            });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
                throw new InvalidOperationException("There is no page to go back to.");
            PhoneHost.Post(() => Show(backStack.Pop()));
        }

        private void Show(Microsoft.Phone.Controls.PhoneApplicationPage page)
        {
            page.NavigationService = this;
            frame.Content = page;
            Console.WriteLine("page: " + page.GetType().Name);
            frame.OnNavigated(new NavigationEventArgs());
            Navigated?.Invoke(this, new NavigationEventArgs());
            page.OnLoaded();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;
    }

    public class PhoneApplicationFrame : ContentControl
    {
        public PhoneApplicationFrame()
        {
            NavigationService = new NavigationService(this);
            PhoneHost.Frame = this;
        }

        internal NavigationService NavigationService { get; }

        public event NavigatedEventHandler Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        internal void OnNavigated(NavigationEventArgs e) => Navigated?.Invoke(this, e);
    }

    /// <summary>The toolkit's gesture service: an element's gesture listener, set from XAML.</summary>
    public static class GestureService
    {
        internal static readonly DependencyProperty GestureListenerProperty = DependencyProperty.Register("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        public static GestureListener GetGestureListener(DependencyObject obj) => (GestureListener)obj.GetValue(GestureListenerProperty);
        public static void SetGestureListener(DependencyObject obj, GestureListener value) => obj.SetValue(GestureListenerProperty, value);
    }

    /// <summary>Raised by the phone for each gesture on the element or below it.</summary>
    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<PinchGestureEventArgs> PinchCompleted;
    }

    /// <summary>A gesture at one or two touch points, given in the coordinates of the page.</summary>
    public class GestureEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
        public Point[] Touches { get; set; }

        public Point GetPosition(UIElement relativeTo) => GetPosition(relativeTo, 0);

        public Point GetPosition(UIElement relativeTo, int index) => relativeTo.ToRoot().Invert().Apply(Touches[index]);
    }

    public class DragStartedGestureEventArgs : GestureEventArgs { }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; set; }
        public double VerticalChange { get; set; }
    }

    public class DragCompletedGestureEventArgs : GestureEventArgs { }

    public class PinchStartedGestureEventArgs : GestureEventArgs { }

    public class PinchGestureEventArgs : GestureEventArgs
    {
        public double DistanceRatio { get; set; }
        public double TotalAngleDelta { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    /// <summary>Raises the app's lifetime events when the phone says so.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>Only a using names this namespace.</summary>
    public static class DeviceStatus { }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class PhotoResult : EventArgs
    {
        internal PhotoResult(TaskResult taskResult, Stream chosenPhoto) { TaskResult = taskResult; ChosenPhoto = chosenPhoto; }

        public TaskResult TaskResult { get; }
        public Stream ChosenPhoto { get; }
    }

    /// <summary>Answers with the photo that the phone was given, else as cancelled.</summary>
    public class PhotoChooserTask
    {
        public bool ShowCamera { get; set; }

        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            var file = PhoneHost.NextPhoto;
            PhoneHost.NextPhoto = null;
            PhoneHost.Post(() => Completed?.Invoke(this, file == null
                ? new PhotoResult(TaskResult.Cancel, null) : new PhotoResult(TaskResult.OK, File.OpenRead(file))));
        }
    }

    /// <summary>The store is not rebuilt: Show only says that its page opened, and the app stays unpaid.</summary>
    public class MarketplaceDetailTask
    {
        public void Show() => Console.WriteLine("marketplace: the app's store page opened");
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        /// <summary>Writes NAME.jpg into the user's pictures folder.</summary>
        public void SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory(PhoneHost.PicturesFolder);
            var path = Path.Combine(PhoneHost.PicturesFolder, name + ".jpg");
            using (var file = File.Create(path))
                source.CopyTo(file);
            Console.WriteLine("saved: " + path);
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The app's settings: a dictionary that Save() writes to a file in the isolated store, read back
    /// at the next start.</summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        internal static IsolatedStorageSettings current;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => current ??= Read();

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            var found = values.TryGetValue(key, out var stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        public void Save()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var writer = new StreamWriter(store.CreateFile(FileName));
            foreach (var pair in values)
                writer.WriteLine(pair.Key + "\t" + pair.Value.GetType() + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
        }

        private static IsolatedStorageSettings Read()
        {
            var settings = new IsolatedStorageSettings();
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(FileName))
                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        var parts = line.Split('\t');
                        settings.values[parts[0]] = Convert.ChangeType(parts[2], Type.GetType(parts[1]), CultureInfo.InvariantCulture);
                    }
            return settings;
        }
    }
}

namespace Google.AdMob.Ads.WindowsPhone7.WPF
{
    /// <summary>Stand-in for the ad banner: it shows no ads.</summary>
    public class BannerAd : UserControl { }
}
