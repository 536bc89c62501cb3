using System.Drawing;


namespace Autodesk.Aec.Ifc.Interop.Controls.Helpers
{
    /// <summary>
    /// Utility class for working with strings.
    /// </summary>
    public class StringTools
    {

        // Lock down the ctor cause this is all static methods.
        private StringTools()
        {
        }

        /// <summary>
        /// Measure a string and trim any trailing whitespace.  This is
        /// a highly perf sensative code until we can improve the
        /// measurestring API.
        /// </summary>
        public static SizeF MeasureDisplayString(Graphics graphics, string text, Font font)
        {
            // this might be a tad slow...
            using (Bitmap b = new Bitmap(32, 1, graphics))
            {
                // Measure the string as is...
                SizeF size = graphics.MeasureString(text, font);

                // Use an extra character, and find it.
                using (Graphics g = Graphics.FromImage(b))
                {
                    int realWidth = (int)size.Width;
                    g.Clear(Color.White);
                    g.DrawString(text + "|", font, Brushes.Black, 32 - realWidth, -font.Height / 2);

                    for (int i = 31; i >= 0; --i)
                    {
                        --realWidth;
                        if (b.GetPixel(i, 0).R == 0)
                        {
                            break;
                        }
                    }
                    return new SizeF(realWidth, size.Height);
                }
            }
        }

        /// <summary>
        /// This version assumes the height can be "1" and is
        /// only interested in the widths.
        /// </summary>		
        public static int MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
        {
            return (int)(MeasureDisplayString(graphics, text, font).Width);
        }
    }
}
