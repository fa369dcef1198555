// The phone: a stand-in for the Windows Phone device. It starts the app as the phone does, then reads commands
// from standard input, one a line, plays them on the app as touches, keys and answers, and prints what the app
// shows (the stand-ins print pages, messages, busy texts, stats lines, storyboards and saved files). It does the
// host's part only: it holds no app logic and never changes the licence.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

public static class Phone
{
    public static bool Closed { get; private set; }

    private static FrameworkElement Page => (FrameworkElement)PhoneHost.Frame.Content;

    public static void Main()
    {
        Start();
        for (var line = Console.ReadLine(); line != null && !Closed; line = Console.ReadLine())
            Do(line);
    }

    public static void Start()
    {
        Closed = false;
        PhoneHost.Start(Assembly.Load("CollageMaker"));
    }

    public static void Do(params string[] lines)
    {
        foreach (var line in lines)
        {
            Run(line, line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            PhoneHost.RunQueue();
        }
    }

    private static void Run(string line, string[] w)
    {
        var rest = string.Join(" ", w.Skip(1));
        int next;
        switch (w[0])
        {
            case "photo":
                PhoneHost.NextPhoto = rest;
                break;
            case "answer":
                PhoneHost.Answers.Enqueue(w[1] == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel);
                break;
            case "click":
                var button = Page.Descendants().OfType<Button>().First(b => b.Name == rest || rest.Equals(b.Content));
                if (!PhoneHost.Raise(button, "Click", new RoutedEventArgs { OriginalSource = button }))
                    PhoneHost.Raise(button, "ManipulationCompleted", new ManipulationCompletedEventArgs { OriginalSource = button });
                break;
            case "tap":
            case "doubletap":
            case "hold":
                var touched = Target(w, out next);
                var at = w.Length > next + 1 ? new Point(Number(w[next]), Number(w[next + 1])) : Centre(touched);
                Gesture(touched, w[0] == "tap" ? "Tap" : w[0] == "hold" ? "Hold" : "DoubleTap", () => new GestureEventArgs(), at);
                break;
            case "drag":
                var dragged = Target(w, out next);
                var start = Centre(dragged);
                Gesture(dragged, "DragStarted", () => new DragStartedGestureEventArgs(), start);
                Gesture(dragged, "DragDelta", () => new DragDeltaGestureEventArgs { HorizontalChange = Number(w[next]), VerticalChange = Number(w[next + 1]) }, start);
                Gesture(dragged, "DragCompleted", () => new DragCompletedGestureEventArgs(), start);
                break;
            case "pinch":
                var pinched = Target(w, out next);
                var touches = new[] { new Point(Number(w[next]), Number(w[next + 1])), new Point(Number(w[next + 2]), Number(w[next + 3])) };
                Gesture(pinched, "PinchStarted", () => new PinchStartedGestureEventArgs(), touches);
                Func<GestureEventArgs> pinch = () => new PinchGestureEventArgs { DistanceRatio = Number(w[next + 4]), TotalAngleDelta = Number(w[next + 5]) };
                Gesture(pinched, "PinchDelta", pinch, touches);
                Gesture(pinched, "PinchCompleted", pinch, touches);
                break;
            case "type":
                Page.Descendants().OfType<TextBox>().First().Text = rest;
                break;
            case "key":
                var box = Page.Descendants().OfType<TextBox>().First();
                PhoneHost.Raise(box, "KeyDown", new KeyEventArgs { Key = Enum.Parse<Key>(w[1], true), OriginalSource = box });
                break;
            case "back":
                var back = new CancelEventArgs();
                PhoneHost.Raise(Page, "BackKeyPress", back);
                if (back.Cancel)
                    break;
                if (PhoneHost.Frame.NavigationService.CanGoBack)
                    PhoneHost.Frame.NavigationService.GoBack();
                else
                    Close();
                break;
            case "deactivate":
                // Only Deactivated is raised: the phone would then leave the app, but here the app
                // keeps running and takes the next command without Activated being raised.
                PhoneHost.Raise(PhoneApplicationService.Current, "Deactivated", new DeactivatedEventArgs());
                break;
            case "close":
                Close();
                break;
            case "state":
                Print(Page, "");
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    private static void Close()
    {
        PhoneHost.Raise(PhoneApplicationService.Current, "Closing", new ClosingEventArgs());
        Closed = true;
        Console.WriteLine("closed");
    }

    private static double Number(string s) => double.Parse(s, CultureInfo.InvariantCulture);

    private static string Text(double d) => d.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>"photo N" (the image of the N-th photo of the board's ItemsSource), "page", or an x:Name.</summary>
    private static FrameworkElement Target(string[] w, out int next)
    {
        next = w[1] == "photo" ? 3 : 2;
        if (w[1] == "page")
            return Page;
        if (w[1] != "photo")
            return Page.Descendants().First(e => e.Name == w[1]);
        var board = Page.Descendants().First(e => e.GetType().GetProperty("ItemsSource") != null);
        var item = ((IList)board.GetType().GetProperty("ItemsSource").GetValue(board))[int.Parse(w[2]) - 1];
        return board.Descendants().OfType<Image>().First(i => i.DataContext == item);
    }

    private static Point Centre(FrameworkElement e) => e.TransformToVisual(null).Transform(new Point(e.ActualWidth / 2, e.ActualHeight / 2));

    /// <summary>Raises the gesture on every listener from the touched element up to the page.</summary>
    private static void Gesture(FrameworkElement target, string name, Func<GestureEventArgs> args, params Point[] touches)
    {
        for (var e = target; e != null; e = e.Parent as FrameworkElement)
            if (GestureService.GetGestureListener(e) is GestureListener listener)
            {
                var a = args();
                a.OriginalSource = target;
                a.Touches = touches;
                PhoneHost.Raise(listener, name, a);
            }
    }

    private static void Print(FrameworkElement e, string indent)
    {
        var line = indent + e.GetType().Name + (e.Name == null ? "" : " " + e.Name);
        var text = (e as TextBlock)?.Text ?? (e as TextBox)?.Text ?? (e as ContentControl)?.Content as string;
        if (text != null)
            line += " \"" + text + "\"";
        if (e.Visibility == Visibility.Collapsed)
            line += " collapsed";
        if (Control.focused == e)
            line += " focused";
        if (Canvas.GetLeft(e) != 0 || Canvas.GetTop(e) != 0)
            line += " at " + Text(Canvas.GetLeft(e)) + "," + Text(Canvas.GetTop(e));
        if (e.RenderTransform is CompositeTransform c)
            line += " translate " + Text(c.TranslateX) + "," + Text(c.TranslateY) + " scale " + Text(c.ScaleX) + "," + Text(c.ScaleY) + " rotation " + Text(c.Rotation);
        if (e.RenderTransform is TranslateTransform t)
            line += " translate " + Text(t.X) + "," + Text(t.Y);
        if (!double.IsNaN(e.Width))
            line += " size " + Text(e.Width) + "x" + Text(e.ActualHeight);
        if (e is Image image && image.Source != null)
            line += " image " + image.Source.PixelWidth + "x" + image.Source.PixelHeight;
        if (e is Shape shape && shape.Fill is SolidColorBrush fill)
            line += string.Format(" fill #{0:X2}{1:X2}{2:X2}{3:X2}", fill.Color.A, fill.Color.R, fill.Color.G, fill.Color.B);
        Console.WriteLine(line);
        foreach (var kid in e.Kids)
            Print(kid, indent + "  ");
    }
}
