using System;
using System.Windows.Media;

namespace Welbevik.Archivar.Settings
{
    /// <summary>
    /// The PDF editor's last font size and colour for free-text annotations.
    /// </summary>
    public class FreeTextAnnotationSettings
    {
        public FreeTextAnnotationSettings()
        {
        }

        public FreeTextAnnotationSettings(float fontSize, Color fontColor)
        {
            FontSize = (int)Math.Round(fontSize);
            FontColor = fontColor;
        }

        public int FontSize { get; set; } = 12;
        public Color FontColor { get; set; } = Colors.Black;
    }
}
