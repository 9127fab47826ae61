using System;
using System.Drawing;

using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    /// <summary>
    /// A Control which encapsulates a bitmap.
    /// </summary>
    public class LcdBitmap : LcdControl
    {
        private Bitmap bitmap;

        /// <summary>
        /// Gets or sets the bitmap.
        /// </summary>
        public Bitmap Bitmap
        {
            get { return bitmap; }
            set { bitmap = value; }
        }


        /// <summary>
        /// Constructs an instance of the LcdBitmap class.
        /// </summary>
        public LcdBitmap() : base()
        {

        }

        /// <summary>
        /// This class does not require any on-update functionality.
        /// </summary>
        public override void OnUpdate(DateTime timestamp)
        {

        }

        /// <summary>
        /// Renders the control to the display.
        /// </summary>
        public override void OnDraw(ILcdRender renderer)
        {
            if (Visible == true)
            {
                // Drawn at the clip origin, so the bitmap's top-left sits at Origin. Anything
                // larger than Size is cut off.
                renderer.DrawImage(bitmap, 0, 0);
            }
        }
    }
}
