using System;
using System.Drawing;

using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    /// <summary>
    /// An LCD control for icons.
    /// </summary>
    public class LcdIcon : LcdControl
    {
        private Icon icon;

        /// <summary>
        /// Access the control icon.
        /// </summary>
        public Icon Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        /// <summary>
        /// Constructs an instance of the LcdIcon class.
        /// </summary>
        public LcdIcon() : base()
        {

        }

        /// <summary>
        /// Invoked when the object is being updated.
        /// </summary>
        public override void OnUpdate(DateTime timestamp)
        {

        }


        /// <summary>
        /// Invoked when the object wants to be drawn.  The control is drawn
        /// based on its dimensions.  To have the icon resize itself, update the
        /// width and height of the control during construction of the group.
        /// </summary>
        public override void OnDraw(ILcdRender renderer)
        {
            if (Visible == true)
            {
                // Drawn at 0,0 because the parent collection has already moved the origin to this
                // control's Origin and clipped it to Size.
                renderer.DrawIcon(icon, 0, 0);
            }
        }
    }
}
