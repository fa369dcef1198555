// Stand-in for the Windows Phone SDK: System.Windows.Media (transforms, brushes, colours), its Imaging part and
// storyboards. Transforms map points by their matrix; bitmaps hold premultiplied ARGB pixels and hand decoding,
// encoding and drawing on to SkiaSharp. A storyboard animates nothing: Begin() prints its name and completes at once.
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using SkiaSharp;

namespace System.Windows.Media
{
    /// <summary>An affine matrix: x' = x*M11 + y*M21 + OffsetX, y' = x*M12 + y*M22 + OffsetY.</summary>
    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            M11 = m11; M12 = m12; M21 = m21; M22 = m22; OffsetX = offsetX; OffsetY = offsetY;
        }

        public double M11 { get; }
        public double M12 { get; }
        public double M21 { get; }
        public double M22 { get; }
        public double OffsetX { get; }
        public double OffsetY { get; }

        public static Matrix Identity => new Matrix(1, 0, 0, 1, 0, 0);

        internal static Matrix Translation(double x, double y) => new Matrix(1, 0, 0, 1, x, y);

        /// <summary>a, then b.</summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
                a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
                a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX, a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY);
        }

        internal Matrix Invert()
        {
            var d = M11 * M22 - M12 * M21;
            return new Matrix(M22 / d, -M12 / d, -M21 / d, M11 / d,
                (M21 * OffsetY - M22 * OffsetX) / d, (M12 * OffsetX - M11 * OffsetY) / d);
        }

        internal Point Apply(Point p) => new Point(p.X * M11 + p.Y * M21 + OffsetX, p.X * M12 + p.Y * M22 + OffsetY);
    }

    public class GeneralTransform
    {
        internal Matrix matrix = Matrix.Identity;

        internal virtual Matrix Value => matrix;

        public Point Transform(Point point) => Value.Apply(point);
    }

    public abstract class Transform : GeneralTransform { }

    /// <summary>Scale, then rotate (degrees) about CenterX/CenterY, then translate.</summary>
    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double Rotation { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }

        /// <summary>
        /// Silverlight's CompositeTransform also has SkewX and SkewY, applied between scale and
        /// rotation; this stub has no skew.
        /// </summary>
        internal override Matrix Value
        {
            get
            {
                var a = Rotation * Math.PI / 180;
                return Matrix.Translation(-CenterX, -CenterY) * new Matrix(ScaleX, 0, 0, ScaleY, 0, 0)
                    * new Matrix(Math.Cos(a), Math.Sin(a), -Math.Sin(a), Math.Cos(a), 0, 0)
                    * Matrix.Translation(CenterX + TranslateX, CenterY + TranslateY);
            }
        }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }

        internal override Matrix Value => Matrix.Translation(X, Y);
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }

        public Color Color { get; }
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Orange => Color.FromArgb(255, 255, 165, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }

        public string Source { get; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource
    {
        internal int[] pixels = new int[0];

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        internal void Resize(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            pixels = new int[width * height];
        }

        internal SKBitmap ToSkia()
        {
            var bitmap = new SKBitmap(new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
            return bitmap;
        }

        /// <summary>Takes the pixels of any SkiaSharp bitmap, as premultiplied ARGB.</summary>
        internal void FromSkia(SKBitmap source)
        {
            using var bitmap = new SKBitmap(new SKImageInfo(source.Width, source.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(source, 0, 0);
            }
            if (PixelWidth != source.Width || PixelHeight != source.Height)
                Resize(source.Width, source.Height);
            Marshal.Copy(bitmap.GetPixels(), pixels, 0, pixels.Length);
        }

        /// <summary>Decodes the stream from its current position, as the phone does.</summary>
        internal void Decode(Stream stream)
        {
            using var bitmap = SKBitmap.Decode(stream) ?? throw new NotSupportedException("The image could not be decoded.");
            FromSkia(bitmap);
        }
    }

    public class BitmapImage : BitmapSource
    {
        public void SetSource(Stream streamSource) => Decode(streamSource);
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { Resize(pixelWidth, pixelHeight); }

        public WriteableBitmap(BitmapSource source)
        {
            Resize(source.PixelWidth, source.PixelHeight);
            Array.Copy(source.pixels, pixels, pixels.Length);
        }

        public int[] Pixels => pixels;

        /// <summary>Draws the images inside the element through the given transform; the element's own
        /// RenderTransform is not applied.</summary>
        public void Render(UIElement element, Transform transform)
        {
            // Only Image elements are drawn, and collapsed ones are drawn too. Silverlight's
            // Render draws the element's whole visible tree, including shapes, text and
            // backgrounds.
            using var target = ToSkia();
            using (var canvas = new SKCanvas(target))
                foreach (var image in ((FrameworkElement)element).Descendants().OfType<Image>().Where(i => i.Source != null))
                {
                    var m = image.TransformToVisual(element).Value * transform.Value;
                    canvas.SetMatrix(new SKMatrix((float)m.M11, (float)m.M21, (float)m.OffsetX, (float)m.M12, (float)m.M22, (float)m.OffsetY, 0, 0, 1));
                    using var source = image.Source.ToSkia();
                    canvas.DrawBitmap(source, 0, 0);
                }
            FromSkia(target);
        }

        /// <summary>
        /// This does nothing here; in Silverlight, Invalidate makes the bitmap's changed Pixels
        /// show on screen.
        /// </summary>
        public void Invalidate() { }
    }

    public static class Extensions
    {
        /// <summary>
        /// targetWidth and targetHeight are ignored here, so the JPEG keeps the bitmap's own size,
        /// whereas the phone's SaveJpeg scales the picture to the target size.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using var source = bitmap.ToSkia();
            using var data = source.Encode(SKEncodedImageFormat.Jpeg, quality);
            data.SaveTo(targetStream);
        }

        /// <summary>Decodes the image into the bitmap, its size included.</summary>
        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream) => bitmap.Decode(sourceStream);
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
        internal string Name { get; set; }

        public event EventHandler Completed;

        public void Begin()
        {
            Console.WriteLine("storyboard: " + Name);
            // Completed is raised inside Begin, so its handlers run before the code that follows
            // Begin. In Silverlight it comes later, once the animation has run.
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
