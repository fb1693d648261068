/*
 * Supplies the toolbar images as blank 16×16 bitmaps. Each getter creates a new Bitmap on every
 * call, so every caller gets its own instance to dispose.
 */
using System.Drawing;

namespace TxTestRunner.Properties
{
    /// <summary>
    /// The toolbar images: blank placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap autobackupicon { get { return new Bitmap(16, 16); } }

        internal static Bitmap videoicon { get { return new Bitmap(16, 16); } }

        internal static Bitmap stop_icon { get { return new Bitmap(16, 16); } }

        internal static Bitmap play_icon2 { get { return new Bitmap(16, 16); } }
    }
}
