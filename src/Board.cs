/*
 * Lays out collage photos on a panel that positions children by their Canvas.Left and Canvas.Top
 * values, and pans and zooms the whole board through one CompositeTransform. Assigning ItemsSource
 * subscribes to the collection's changes. Each added PhotoViewModel gets a ComicImage child,
 * placed at the center of the visible area and raised to the top. Each removed view model loses
 * its child, and every change raises DragFinished. Drawing order follows the Children order.
 * StartScaling must come before ApplyScale, and Move clamps the shared transform so the scaled
 * board keeps covering the MAX_WIDTH by MAX_HEIGHT viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Xml.Schema;


using CollageMaker.ViewModels;
using CollageMaker.Elements;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace CollageMaker
{
    public class Board : Panel //Canvas
    {
        /// <summary>
        /// Viewport size in untransformed units; Move bounds panning with it, and new photos are
        /// centered within it.
        /// </summary>
        public const int MAX_WIDTH = 800;
        public const int MAX_HEIGHT = 480;
        /// <summary>
        /// Raised after every handled ItemsSource change, with the collection as sender.
        /// </summary>
        public event EventHandler DragFinished;

        /* constants for scaling, in real ratio, 
         * these constants are the measurement of rendered image size,
         * not the actual size of image in the board */
        public const int MAX_SCALE = 4;
        public const int MIN_SCALE = 1;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<PhotoViewModel>), typeof(Board), new PropertyMetadata(new PropertyChangedCallback(OnItemsSourceChanged)));

        public Border border;
        /// <summary>
        /// Board-level pan and zoom. It takes effect only once Init assigns it as the
        /// RenderTransform, and Move and ApplyScale change it in place.
        /// </summary>
        private CompositeTransform ttrans;

        public ObservableCollection<PhotoViewModel> ItemsSource
        {
            get
            {
                return (ObservableCollection<PhotoViewModel>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        public Board()
        {
            ttrans = new CompositeTransform();
        }

        public void Init()
        {
            RenderTransform = ttrans;   
        }

        public CompositeTransform TTrans
        {
            get
            {
                return ttrans;
            }
            set
            {
                ttrans = value;
            }
        }

        public void Move(Point pt)
        {
            ttrans.TranslateX += pt.X;
            ttrans.TranslateY += pt.Y;

            // Keeps each translation between size - size * scale and 0, so the scaled board leaves
            // no gap at any viewport edge. For ScaleX 2, TranslateX stays between -800 and 0; at
            // scale 1 both bounds are 0, so panning is locked.
            ttrans.TranslateX = Math.Max(ttrans.TranslateX, MAX_WIDTH - MAX_WIDTH * ttrans.ScaleX);
            ttrans.TranslateY = Math.Max(ttrans.TranslateY, MAX_HEIGHT - MAX_HEIGHT * ttrans.ScaleY);

            ttrans.TranslateX = Math.Min(ttrans.TranslateX, 0);
            ttrans.TranslateY = Math.Min(ttrans.TranslateY, 0);
            
        }

        private static void OnItemsSourceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            Board board = dependencyObject as Board;
            if (null != board)
            {
                board.UpdateItemsSource();
            }
        }

        private void UpdateItemsSource()
        {
            ItemsSource.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsSourceCollectionChanged);
        }


        private void ItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var v in e.NewItems)
                {
                    var newImg = (PhotoViewModel)v;
                    var itemPic = new ComicImage();
                    itemPic.DataContext = newImg;

                    // add to board
                    this.Children.Add(itemPic);

                    // set initial location, if necessary
                    var trans = newImg.Transform;
                    // A translation of exactly (0, 0) counts as unplaced; any other stored
                    // position is kept.
                    if (trans.TranslateX == 0 && trans.TranslateY == 0)
                    {
                        // Centers the photo on the visible center in board coordinates, (400 -
                        // TranslateX) / ScaleX. Example: ScaleX 2, TranslateX -400 and a
                        // 200-pixel-wide picture give -100 + 200 + 200 = 300. The picture then
                        // spans 300 to 500 around board x 400, which shows at screen x 400. The
                        // half-width uses integer division.
                        trans.TranslateX = -newImg.Picture.PixelWidth / 2 + MAX_WIDTH/2 *(1/ttrans.ScaleX) - ttrans.TranslateX/ttrans.ScaleX;
                        trans.TranslateY = -newImg.Picture.PixelHeight / 2 + MAX_HEIGHT/2 * (1/ttrans.ScaleY) - ttrans.TranslateY/ttrans.ScaleY;
                        newImg.Transform = trans;
                    }

                    // update board z-index
                    this.MoveChildToTop(itemPic);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var v in e.OldItems)
                {
                    var oldImg = (PhotoViewModel)v;
                    foreach (var el in this.Children)
                    {
                        // The break leaves the loop right after the removal, since Children is
                        // being enumerated; only the first child bound to the view model is
                        // removed.
                        if (el is ComicImage && ((ComicImage)el).DataContext == oldImg)
                        {
                            this.Children.Remove(el);
                            break;
                        }
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.Children.Clear();
            }
            if (DragFinished != null)
                DragFinished(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the element to the end of Children and renumbers, so it draws above every other
        /// child.
        /// </summary>
        public void MoveChildToTop(UIElement element)
        {
            this.Children.Remove(element);
            this.Children.Insert(this.Children.Count, element);
            this.UpdateZIndex();
        }

        public void MoveChildToBottom(UIElement element)
        {
            this.Children.Remove(element);
            this.Children.Insert(0, element);
            this.UpdateZIndex();
        }

        /// <summary>
        /// Sets each child's Canvas.ZIndex to its position in Children, starting at 0, so drawing
        /// order matches collection order.
        /// </summary>
        public void UpdateZIndex()
        {
            int i = 0;
            foreach (UIElement element in this.Children)
            {
                element.SetValue(Canvas.ZIndexProperty, i++);
            }
        }

        /// <summary>
        /// Returns the first ComicImage whose DataContext is the same object, or null.
        /// </summary>
        public UIElement FindChildren(Object dataContext)
        {
            foreach (UIElement el in this.Children)
            {
                if (el is ComicImage)
                    if (((ComicImage)el).DataContext == dataContext)
                        return el;
            }
            return null;
        }

        /// <summary>
        /// Move all children, vector may be applied according to scale
        /// </summary>
        /// <param name="vector"></param>
        public void MoveChildren(Point vector)
        {
            foreach (UIElement element in this.Children)
            {
                this.SetElementPosition(element, Canvas.GetLeft(element) - vector.X, Canvas.GetTop(element) - vector.Y);
            }
        }

        private void NoteDragFinished(object sender, MouseEventArgs e)
        {
            if (DragFinished != null)
                DragFinished(sender, EventArgs.Empty);
        }

        private void SetElementPosition(UIElement element, double x, double y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
        }

        /// <summary>
        /// Sizes the panel to its children's bounding box. An unset Left or Top counts as 0,
        /// children with a NaN desired size are skipped, a 10-unit margin is added, and the result
        /// is at least MinWidth by MinHeight. Example: a child at Left 50 with desired width 200
        /// gives width 260.
        /// </summary>
        protected sealed override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();

            foreach (UIElement element in this.Children)
            {
                double left = Canvas.GetLeft(element);
                double top = Canvas.GetTop(element);

                left = double.IsNaN(left) ? 0 : left;
                top = double.IsNaN(top) ? 0 : top;

                //measure desired size for each child
                element.Measure(constraint);

                Size desiredSize = element.DesiredSize;
                if (double.IsNaN(desiredSize.Width) || double.IsNaN(desiredSize.Height))
                    continue;

                size.Width = Math.Max(size.Width, left + desiredSize.Width);
                size.Height = Math.Max(size.Height, top + desiredSize.Height);
            }

            // add margin
            size.Width += 10;
            size.Height += 10;

            size.Width = Math.Max(size.Width, this.MinWidth);
            size.Height = Math.Max(size.Height, this.MinHeight);

            return size;
        }

        protected sealed override Size ArrangeOverride(Size arrangeSize)
        {
            double width = 0;
            double height = 0;

            // The foreach cast requires every child to be a FrameworkElement; each child is placed
            // at its Canvas.Left and Canvas.Top with its measured size.
            foreach (FrameworkElement element in this.Children)
            {
                Point point = new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
                element.Arrange(new Rect(point, element.DesiredSize));

                width = Math.Max(width, point.X + element.DesiredSize.Width);
                height = Math.Max(height, point.Y + element.DesiredSize.Height);
            }

            width = Math.Max(width, this.MinWidth);
            height = Math.Max(height, this.MinHeight);

            return new Size(width, height);
        }

        // settings for image scaling
        private double _startScale = 1;
        /// <summary>
        /// The pinch center is stored negated, so ApplyScale can multiply it directly by the change
        /// in scale.
        /// </summary>
        private Point _scalePoint;

        public void StartScaling(Point center)
        {
            _startScale = ttrans.ScaleX;
            _scalePoint = center;
            _scalePoint.X *= -1;
            _scalePoint.Y *= -1;
        }

        public void ApplyScale(double scale)
        {
            // The factor is relative to the zoom at StartScaling, so repeated calls during one
            // pinch don't compound. Example: start 2 and factor 1.5 give 3, while factor 3 gives
            // 6, which is clamped to MAX_SCALE 4.
            double newScale = _startScale * scale;

            newScale = Math.Min(MAX_SCALE, newScale);
            newScale = Math.Max(MIN_SCALE, newScale);

            var oldScale = ttrans.ScaleX;

            ttrans.ScaleX = newScale;
            ttrans.ScaleY = newScale;

            TTrans = ttrans;

            var deltaScale = newScale - oldScale;
            // Shifting by -center times the scale change keeps the untransformed board point at
            // center on the same screen spot, since T + S*p = T' + S'*p when T' - T = -p*(S' - S).
            // Example: center (100, 50), zooming from 1 to 2, shifts by (-100, -50) before Move
            // clamps.
            Point pt = new Point(_scalePoint.X * deltaScale, _scalePoint.Y * deltaScale);

            Move(pt);
            
        }
    }
}
