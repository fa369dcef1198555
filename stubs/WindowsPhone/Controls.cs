// Stand-in for the Windows Phone SDK: the controls and shapes of System.Windows.Controls and System.Windows.Shapes
// that the app's code and views use. They hold their values and their place in the tree; nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    /// <summary>A panel's children: adding one makes the panel its parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly Panel owner;

        internal UIElementCollection(Panel owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement.Adopt(item, owner);
        }

        protected override void RemoveItem(int index)
        {
            FrameworkElement.Adopt(this[index], null);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                FrameworkElement.Adopt(item, null);
            base.ClearItems();
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; }
        public Brush Background { get; set; }

        internal override IEnumerable<FrameworkElement> Kids => Children.OfType<FrameworkElement>();
    }

    public class Grid : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        /// <summary>
        /// Only the property is registered here. Silverlight's Canvas also offers GetZIndex and
        /// SetZIndex, which this stub lacks, and ZIndex changes nothing because nothing is drawn.
        /// </summary>
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.Register("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static double GetLeft(UIElement element) => (double)element.GetValue(LeftProperty);
        public static void SetLeft(UIElement element, double length) => element.SetValue(LeftProperty, length);
        public static double GetTop(UIElement element) => (double)element.GetValue(TopProperty);
        public static void SetTop(UIElement element, double length) => element.SetValue(TopProperty, length);
    }

    public class Control : FrameworkElement
    {
        /// <summary>The element that has the focus.</summary>
        internal static Control focused;

        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }

        /// <summary>
        /// Focus always returns true and only records this control. In Silverlight it returns false
        /// when the control cannot take focus, for example when it is collapsed.
        /// </summary>
        public bool Focus()
        {
            focused = this;
            return true;
        }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set { content = value; FrameworkElement.Adopt(value, this); }
        }

        internal override IEnumerable<FrameworkElement> Kids => Only(content);
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
    }

    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            set { content = value; FrameworkElement.Adopt(value, this); }
        }

        internal override IEnumerable<FrameworkElement> Kids => Only(content);
    }

    public class Border : FrameworkElement
    {
        private UIElement child;

        public UIElement Child
        {
            get { return child; }
            set { child = value; FrameworkElement.Adopt(value, this); }
        }

        internal override IEnumerable<FrameworkElement> Kids => Only(child);
    }

    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Text starts as null here, whereas a Silverlight TextBlock's Text defaults to an empty
        /// string.
        /// </summary>
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";

        public event KeyEventHandler KeyDown;
    }

    /// <summary>Without a Width or Height, an image takes the pixel size of its source.</summary>
    public class Image : FrameworkElement
    {
        public BitmapSource Source { get; set; }
        public override double ActualWidth => double.IsNaN(Width) && Source != null ? Source.PixelWidth : base.ActualWidth;
        public override double ActualHeight => double.IsNaN(Height) && Source != null ? Source.PixelHeight : base.ActualHeight;
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public class Ellipse : Shape { }

    public class Rectangle : Shape { }
}
