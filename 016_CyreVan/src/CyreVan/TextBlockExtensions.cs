using System;
using System.Windows.Controls;

namespace CyreVan
{
    /// <summary>
    /// Text helpers for WPF controls
    /// </summary>
    public static class TextBlockExtensions
    {
        /// <summary>
        /// Shows the text with its line breaks, whether they are written as \r\n, \n or an escaped "\n"
        /// </summary>
        public static void FixCarriage(this TextBlock textBlock, string text)
        {
            textBlock.Text = (text ?? string.Empty).Replace("\\n", "\n").Replace("\r\n", "\n")
                .Replace("\n", Environment.NewLine);
        }
    }
}
