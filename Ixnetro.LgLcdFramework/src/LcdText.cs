using System;
using System.Drawing;

using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    public class LcdText : LcdControl
    {
        private string text;
        private Font textFont;
        private StringFormat textFormat;

        /// <summary>
        /// Gets or sets the font used to draw the text
        /// </summary>
        public Font Font
        {
            get { return textFont; }
            set { textFont = value; }
        }

        /// <summary>
        /// Gets or sets the text to draw
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Gets or sets the format used to draw the text
        /// </summary>
        public StringFormat TextFormat
        {
            get { return textFormat; }
            set { textFormat = value; }
        }

        /// <summary>
        /// Constructs an instance of the LcdText class.
        /// </summary>
        public LcdText():base()
        {
            
        }

        /// <summary>
        /// This hides LcdControl.Initialise instead of overriding it, so a call made through an
        /// LcdControl reference skips these defaults. Until this runs, textFont and textFormat are
        /// null.
        /// </summary>
        public virtual bool Initialise()
        {
            //Set default values
            textFont = SystemFonts.DefaultFont;
            textFormat = new StringFormat();
            textFormat.Alignment = StringAlignment.Near;
            textFormat.LineAlignment = StringAlignment.Near;

            return true;
        }

        /// <summary>
        /// This class does not require any on-update functionality.
        /// </summary>
        public override void OnUpdate(DateTime timestamp)
        {
        }

        /// <summary>
        /// Handles the on-draw functionality of this class.
        /// </summary>
        public override void OnDraw(ILcdRender renderer)
        {
            if (Visible == true)
            {
                if (!Transparent)
                {
                    // FillScreen clears the whole Graphics surface, not only this control's
                    // rectangle. Controls drawn before this one are wiped unless the clip limits
                    // the clear. Black under inverted text, off under normal text.
                    renderer.FillScreen(Inverted ? LcdPixelColor.Black : LcdPixelColor.Off);
                }

                // Inverted text is drawn in the off colour, which is meant to sit on the black
                // fill of a non-transparent control; on a transparent control it is white on
                // white.
                if (Inverted)
                {
                    // The rectangle is in local coordinates because the parent's clip transform
                    // already places it at Origin.
                    renderer.DrawText(text, new Rectangle(0, 0, Width, Height), textFont, textFormat, LcdPixelColor.Off);
                }
                else
                {
                    renderer.DrawText(text, new Rectangle(0, 0, Width, Height), textFont, textFormat, LcdPixelColor.Black);
                }
            }
        }
    }
}
