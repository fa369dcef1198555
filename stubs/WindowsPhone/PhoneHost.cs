// Stand-in for the phone's side of the Windows Phone SDK: starting the app as the phone does, the queue of answers
// that come from outside the app, raising events as the phone does, and what the phone was told to answer.
// The phone program (stubs/Phone) and the tests start the app through Start and run the queue through RunQueue.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public static class PhoneHost
    {
        private static readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>The app's manifest, copied beside the program.</summary>
        public static string ManifestPath => Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml");

        /// <summary>The user's pictures folder, where the media library saves.</summary>
        public static string PicturesFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures");

        /// <summary>What the photo chooser returns next (a file), or null to cancel it.</summary>
        public static string NextPhoto { get; set; }

        /// <summary>The answers to the next message boxes.</summary>
        public static Queue<MessageBoxResult> Answers { get; } = new Queue<MessageBoxResult>();

        /// <summary>The frame of the running app.</summary>
        public static PhoneApplicationFrame Frame { get; internal set; }

        /// <summary>Starts the app as the phone does: reads the start page from the manifest, creates the app
        /// class, navigates its frame there and raises Launching.</summary>
        public static void Start(Assembly app)
        {
            queue.Clear();
            IsolatedStorageSettings.current = null;
            var page = XDocument.Load(ManifestPath).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            Frame.NavigationService.Navigate(new Uri("/" + page, UriKind.Relative));
            Raise(PhoneApplicationService.Current, "Launching", new LaunchingEventArgs());
            RunQueue();
        }

        /// <summary>Queues an answer from outside the app.</summary>
        public static void Post(Action action) => queue.Enqueue(action);

        /// <summary>Delivers what came from outside the app, in order, until nothing is left.</summary>
        public static void RunQueue()
        {
            while (queue.Count > 0)
                Guard(queue.Dequeue());
        }

        /// <summary>Raises the event of the target as the phone does; returns false when nothing handles it.</summary>
        public static bool Raise(object target, string eventName, EventArgs args)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    var handler = (Delegate)field.GetValue(target);
                    Guard(() => handler?.DynamicInvoke(target, args));
                    return handler != null;
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no event " + eventName);
        }

        /// <summary>A handler that throws goes to Application.UnhandledException.</summary>
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                Application.Current.OnUnhandledException(e);
            }
        }
    }
}
