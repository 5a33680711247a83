using System.Windows.Media;

namespace DataStudio.Common.Utilities
{
	/// <summary>
	/// Utility class to load color brushes
	/// </summary>
	public static class SolidColorBrushHelper
	{
		/// <summary>
		/// Load a brush based on the provided Hex color string
		/// </summary>
		/// <param name="colorHexString">The color in hex string</param>
		/// <returns>The Solid color brush of the a necessary color</returns>
		public static SolidColorBrush Load(string colorHexString)
		{
			// Unrecognized color text throws from the converter rather than returning null.
			var color = (Color)ColorConverter.ConvertFromString(colorHexString);

			return Load(color);
		}

		/// <summary>
		/// Load a brush based on the provided Hex color string and opacity
		/// </summary>
		/// <param name="colorHexString">The color in hex string</param>
		/// <param name="opacity">The needed opacity</param>
		/// <returns>The Solid color brush of the a necessary color</returns>
		public static SolidColorBrush Load(string colorHexString, double opacity)
		{
			var color = (Color)ColorConverter.ConvertFromString(colorHexString);

			return Load(color, opacity);
		}

		/// <summary>
		/// Creates SolidColorBrush instance based on color
		/// </summary>
		/// <param name="color">Brush color</param>
		/// <returns>A new solid color brush</returns>
		public static SolidColorBrush Load(Color? color)
		{
			double opacity = 1;

			return Load(color, opacity);
		}

		/// <summary>
		/// Creates SolidColorBrush instance based on color and opacity
		/// </summary>
		/// <param name="color">Brush color</param>
		/// <param name="opacity">Brush opacity</param>
		/// <returns>A solid color brush</returns>
		public static SolidColorBrush Load(Color? color, double opacity)
		{
			// A missing color yields no brush, so callers must handle null.
			if (!color.HasValue)
			{
				return null;
			}

			// Opacity multiplies the color's own alpha: alpha 128 with opacity 0.5 draws at about
			// 64.
			var result = new SolidColorBrush(color.Value)
			{
				Opacity = opacity
			};

			// Freezing makes the brush unmodifiable, so it can be shared across threads and WPF
			// skips change tracking; setting Opacity afterwards throws.
			result.Freeze();

			return result;
		}
	}
}
