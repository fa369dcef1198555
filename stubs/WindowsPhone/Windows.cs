// Stand-in for the Windows Phone SDK (Silverlight for Windows Phone): the core of System.Windows, with just the
// members that the app's code and views use. It keeps the element tree, values and bindings; there is no layout
// engine, no rendering and no real screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(Point location, Size size) { X = location.X; Y = location.Y; Width = size.Width; Height = size.Height; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public enum Visibility { Visible, Collapsed }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// This type carries no OldValue, NewValue or Property, unlike Silverlight's, so a callback
    /// cannot tell what changed.
    /// </summary>
    public struct DependencyPropertyChangedEventArgs { }

    public class PropertyMetadata
    {
        internal object defaultValue;
        internal PropertyChangedCallback changed;

        public PropertyMetadata(object defaultValue) { this.defaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { changed = propertyChangedCallback; }
    }

    public class DependencyProperty
    {
        internal PropertyMetadata metadata;

        /// <summary>
        /// The name and both types are ignored, so registering the same name twice gives two
        /// separate properties rather than Silverlight's error.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { metadata = typeMetadata ?? new PropertyMetadata((object)null) };
        }
    }

    /// <summary>Holds values by DependencyProperty and calls the property's callback when a value changes.</summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            return values.TryGetValue(dp, out var value) ? value : dp.metadata.defaultValue;
        }

        /// <summary>
        /// Any value is stored without a check against the registered type, whereas Silverlight
        /// rejects a value of the wrong type.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value))
                dp.metadata.changed?.Invoke(this, new DependencyPropertyChangedEventArgs());
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public double Opacity { get; set; } = 1;
        public Visibility Visibility { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public Size DesiredSize { get; private set; }
        public Size RenderSize => this is FrameworkElement e ? new Size(e.ActualWidth, e.ActualHeight) : new Size();

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public void Measure(Size availableSize)
        {
            DesiredSize = (this as FrameworkElement)?.MeasureOverride(availableSize) ?? new Size();
        }

        public void Arrange(Rect finalRect)
        {
            (this as FrameworkElement)?.ArrangeOverride(new Size(finalRect.Width, finalRect.Height));
        }

        /// <summary>Maps points of this element to the given one (to the root when null).</summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new GeneralTransform { matrix = ToRoot() * (visual?.ToRoot() ?? Matrix.Identity).Invert() };
        }

        /// <summary>Canvas.Left/Top and RenderTransform (about RenderTransformOrigin), composed up the parents.</summary>
        internal Matrix ToRoot()
        {
            var o = new Point(RenderTransformOrigin.X * RenderSize.Width, RenderTransformOrigin.Y * RenderSize.Height);
            var m = Matrix.Translation(-o.X, -o.Y) * (RenderTransform?.Value ?? Matrix.Identity)
                * Matrix.Translation(o.X + Canvas.GetLeft(this), o.Y + Canvas.GetTop(this));
            return (this as FrameworkElement)?.Parent is UIElement parent ? m * parent.ToRoot() : m;
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        internal readonly List<BindingExpression> bindings = new List<BindingExpression>();
        internal Dictionary<string, object> names;

        public string Name { get; set; }
        public DependencyObject Parent { get; internal set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        /// <summary>
        /// ActualWidth is only Width, or 0 when Width is unset, and Arrange never changes it; in
        /// Silverlight it is the size that layout gave the element.
        /// </summary>
        public virtual double ActualWidth => double.IsNaN(Width) ? 0 : Width;
        public virtual double ActualHeight => double.IsNaN(Height) ? 0 : Height;
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        /// <summary>The local value, else the parent's.</summary>
        public object DataContext
        {
            get { return dataContext ?? (Parent as FrameworkElement)?.DataContext; }
            set { dataContext = value; Refresh(); }
        }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            return names != null && names.TryGetValue(name, out var found) ? found : (Parent as FrameworkElement)?.FindName(name);
        }

        protected internal virtual Size MeasureOverride(Size availableSize) => new Size(ActualWidth, ActualHeight);

        protected internal virtual Size ArrangeOverride(Size finalSize) => finalSize;

        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        /// <summary>The elements directly below this one in the tree.</summary>
        internal virtual IEnumerable<FrameworkElement> Kids => Enumerable.Empty<FrameworkElement>();

        internal static IEnumerable<FrameworkElement> Only(object child) => child is FrameworkElement e ? new[] { e } : Enumerable.Empty<FrameworkElement>();

        internal IEnumerable<FrameworkElement> Descendants() => new[] { this }.Concat(Kids.SelectMany(k => k.Descendants()));

        /// <summary>Re-reads the bindings here and below, after the DataContext they see may have changed.</summary>
        internal void Refresh()
        {
            bindings.ForEach(b => b.Update());
            foreach (var kid in Kids)
                kid.Refresh();
        }

        internal static void Adopt(object child, DependencyObject parent)
        {
            if (child is FrameworkElement element)
            {
                element.Parent = parent;
                element.Refresh();
            }
        }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        internal ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }

        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            // These are fixed values, whereas the phone's theme resources follow the user's light
            // or dark theme.
            Resources["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            Resources["PhoneFontSizeNormal"] = 20.0;
            Resources["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void OnUnhandledException(Exception e) => UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs(e));

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, GetResourceStream(resourceLocator).Stream);
        }

        /// <summary>A resource of the app ("/path") or of an assembly ("/Assembly;component/path"); null when there is none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var (assembly, path) = Locate(uriResource);
            // The path is read as a manifest resource name of the assembly, not from the app
            // package or the assembly's compiled resources as Silverlight does.
            var stream = assembly.GetManifestResourceStream(path);
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        internal static (Assembly, string) Locate(Uri uri)
        {
            var s = uri.OriginalString.TrimStart('/');
            var i = s.IndexOf(";component/", StringComparison.Ordinal);
            return i < 0 ? (Current.GetType().Assembly, s) : (Assembly.Load(s.Substring(0, i)), s.Substring(i + 11));
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>Prints each message with the answer that the phone was told to give (OK when it was told none).</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Nothing is shown on screen: the next queued answer is returned even if it does not
            // fit the buttons, so Cancel can come back from an OK-only box.
            var answer = PhoneHost.Answers.Count > 0 ? PhoneHost.Answers.Dequeue() : MessageBoxResult.OK;
            Console.WriteLine("message: " + (caption == "" ? "" : caption + ": ") + messageBoxText + " -> " + answer);
            return answer;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        internal StreamResourceInfo(Stream stream) { Stream = stream; }

        public Stream Stream { get; }
    }
}

namespace System.Windows.Input
{
    public class ManipulationCompletedEventArgs : RoutedEventArgs { }

    public class MouseEventArgs : RoutedEventArgs { }

    public enum Key { None, Enter }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Ink
{
    /// <summary>Only a using names this namespace.</summary>
    public class Stroke { }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public Binding(string path) { Path = path; }

        public string Path { get; }
        public IValueConverter Converter { get; set; }
    }

    /// <summary>A one-way binding of a target property to a property of the target's DataContext.</summary>
    internal class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly Binding binding;
        private object source;

        internal BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        internal void Update()
        {
            var context = target.DataContext;
            if (!ReferenceEquals(context, source))
            {
                if (source is ComponentModel.INotifyPropertyChanged old)
                    old.PropertyChanged -= SourceChanged;
                source = context;
                if (source is ComponentModel.INotifyPropertyChanged now)
                    now.PropertyChanged += SourceChanged;
            }
            if (source == null)
                return;
            // Only a single property name works as Path; a dotted path makes GetProperty give null
            // and throw here, where Silverlight follows the path and fails silently.
            var value = source.GetType().GetProperty(binding.Path).GetValue(source);
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            property.SetValue(target, value);
        }

        private void SourceChanged(object sender, ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == binding.Path)
                Update();
        }
    }
}
