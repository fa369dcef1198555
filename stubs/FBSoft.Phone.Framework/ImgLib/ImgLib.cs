// Stand-in for FBSoft.Phone.Framework's ImgLib, doing the real pixel work: crop, the BlackAndWhite and Sepia
// filters, and the RGB pixel with its blend. Pixels are ARGB ints, as WriteableBitmap.Pixels holds them.
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FBSoft.Phone.Framework.ImgLib
{
    /// <summary>One pixel, split from and joined into an ARGB int.</summary>
    public class RGB
    {
        public int A { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }

        public static RGB FromInt(int argb)
        {
            return new RGB { A = (argb >> 24) & 255, R = (argb >> 16) & 255, G = (argb >> 8) & 255, B = argb & 255 };
        }

        public static int ToInt(RGB pixel) => (pixel.A << 24) | (pixel.R << 16) | (pixel.G << 8) | pixel.B;

        /// <summary>This pixel with the other's colour added (clamped) where the other's alpha is not zero.</summary>
        public RGB AddIfAlpha(RGB other)
        {
            if (other.A == 0)
                return this;
            return new RGB { A = Math.Min(255, A + other.A), R = Math.Min(255, R + other.R), G = Math.Min(255, G + other.G), B = Math.Min(255, B + other.B) };
        }
    }

    public interface IFilter
    {
        RGB Apply(RGB pixel);
    }

    public class ConvertLib
    {
        private readonly WriteableBitmap source;

        public ConvertLib(WriteableBitmap source) { this.source = source; }

        /// <summary>A copy of the bitmap with the filter applied to every pixel.</summary>
        public WriteableBitmap ApplySingleFilter(IFilter filter)
        {
            var result = new WriteableBitmap(source);
            for (int i = 0; i < result.Pixels.Length; ++i)
                result.Pixels[i] = RGB.ToInt(filter.Apply(RGB.FromInt(result.Pixels[i])));
            return result;
        }

        /// <summary>Cuts the rectangle given as fractions of the bitmap's width and height.</summary>
        public static WriteableBitmap CropImage(WriteableBitmap source, Rect rect)
        {
            int x = (int)Math.Round(rect.X * source.PixelWidth), y = (int)Math.Round(rect.Y * source.PixelHeight);
            int width = (int)Math.Round(rect.Width * source.PixelWidth), height = (int)Math.Round(rect.Height * source.PixelHeight);
            var result = new WriteableBitmap(width, height);
            for (int row = 0; row < height; ++row)
                Array.Copy(source.Pixels, (y + row) * source.PixelWidth + x, result.Pixels, row * width, width);
            return result;
        }
    }
}

namespace FBSoft.Phone.Framework.ImgLib.Filters
{
    public class BlackAndWhite : IFilter
    {
        public RGB Apply(RGB pixel)
        {
            var gray = (int)Math.Round(0.299 * pixel.R + 0.587 * pixel.G + 0.114 * pixel.B);
            return new RGB { A = pixel.A, R = gray, G = gray, B = gray };
        }
    }

    public class Sepia : IFilter
    {
        public RGB Apply(RGB pixel)
        {
            return new RGB
            {
                A = pixel.A,
                R = Math.Min(255, (int)Math.Round(0.393 * pixel.R + 0.769 * pixel.G + 0.189 * pixel.B)),
                G = Math.Min(255, (int)Math.Round(0.349 * pixel.R + 0.686 * pixel.G + 0.168 * pixel.B)),
                B = Math.Min(255, (int)Math.Round(0.272 * pixel.R + 0.534 * pixel.G + 0.131 * pixel.B))
            };
        }
    }
}
