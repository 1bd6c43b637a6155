using System.Windows.Media;

namespace Simian_Uploader.Utils
{
    class ColorUtils
    {
        /// <summary>
        /// Color.FromRgb always gives alpha 255, so the brush is opaque.
        /// </summary>
        public static SolidColorBrush getColorFromRGB(byte r, byte g, byte b)
        {
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }
    }
}
