/*
 * Turns an icon bitmap into a tint brush: it averages the colour of the fully opaque pixels, then
 * scales the average up so its strongest channel reaches 255. Results are stored in a static
 * dictionary keyed by the bitmap object and shared by all converter instances, so each bitmap is
 * measured once. Non-bitmap values, and bitmaps with no opaque pixels, get white.
 */
using System.Windows.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Zalsabex.RocketLaunch
{
	[ValueConversion(typeof(BitmapSource), typeof(Brush))]
	public class AmbilightConverter : IValueConverter
	{
		#region Constructor

		public AmbilightConverter()
		{ }

		#endregion

		#region IValueConverter members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			BitmapSource imageSource = value as BitmapSource;
			if (imageSource == null)
				return _defaultBrush;

			// Cached, since the calculation is too slow
			if (AmbilightConverter._cache.ContainsKey(value))
			{
				return AmbilightConverter._cache[value];
			}


			//Convert the value to a bitmap source that allows us to access to the pixel colors
			int bytesPerPixel = 4;

			// Assumes 4 bytes per pixel, since (4 * 8 + 7) / 8 is 4; a 48 x 48 icon gives a stride
			// of 192 and a 9216-byte buffer.
			int stride = imageSource.PixelWidth * ((bytesPerPixel * 8 + 7) / 8);
			byte[] pixelData = new byte[stride * imageSource.PixelHeight];
			imageSource.CopyPixels(pixelData, stride, 0);

			//Determine the average BGR for all non-transparent pixels
			long sumB = 0;
			long sumG = 0;
			long sumR = 0;
			int ctr = 0;
			for (int i = 0; i < pixelData.Length; i += bytesPerPixel)
			{
				// Each 4-byte group is read as blue, green, red, alpha. Only pixels with alpha 255
				// count, so transparent and half-transparent edges do not pull the average.
				byte alpha = pixelData[i + 3];
				if (alpha == byte.MaxValue)
				{
					sumR += pixelData[i + 2];
					sumG += pixelData[i + 1];
					sumB += pixelData[i + 0];
					ctr++;
				}
			}

			Brush result;
			if (ctr > 0)
			{
				//Create a color from the averages
				byte avgR = (byte)(sumR / ctr);
				byte avgG = (byte)(sumG / ctr);
				byte avgB = (byte)(sumB / ctr);

				Color col = Color.FromRgb(avgR, avgG, avgB);

				// Color scaling
				ScaleToMax(ref col);

				//And create a brush from that color
				result = new SolidColorBrush(col);
			}
			else
				result = _defaultBrush;

			AmbilightConverter._cache.Add(value, result);

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region Helper

		/// <summary>
		/// Multiplies the values without exceeding 255
		/// </summary>
		private byte MultiplyToMax(byte value, double factor)
		{
			double res = value * factor;
			if (res > byte.MaxValue)
				res = byte.MaxValue;
			return (byte)res;
		}
		
		/// <summary>
		/// Multiplies all values of <see cref="color"/> in a way that they keep their proportion, but one value reaches the maximum of 255
		/// </summary>
		private void ScaleToMax(ref Color color)
		{
			// Determine the maximum value of a color
			byte max = color.R;
			if (color.G > max)
				max = color.G;
			if (color.B > max)
				max = color.B;

			// Multiply all values by factor
			double factor = ((double)byte.MaxValue) / max;
			// With averages (100, 50, 25) the largest is 100 and the factor 2.55, giving (255,
			// 127, 63) because the byte cast truncates 127.5 and 63.75. MultiplyToMax caps any
			// excess at 255.
			color.R = MultiplyToMax(color.R, factor);
			color.G = MultiplyToMax(color.G, factor);
			color.B = MultiplyToMax(color.B, factor);
		}

		#endregion

		#region Fields

		private readonly Brush _defaultBrush = Brushes.White;
		private static Dictionary<object, Brush> _cache = new Dictionary<object, Brush>();

		#endregion
	}
}
