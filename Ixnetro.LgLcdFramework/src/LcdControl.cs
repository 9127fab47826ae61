using System;
using System.Drawing;

using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    /// <summary>
    /// The base class for all LCD controls.  The base class implements resizeing, repositioning, visibility.
    /// </summary>
    public abstract class LcdControl
    {
        /// <summary>
        /// Origin and Size are the clip rectangle a parent collection sets before drawing this
        /// control, so drawing code works in local coordinates starting at 0,0.
        /// </summary>
        private Point origin;
        private Size size;
        private bool visible;
        private bool inverted;
        private bool transparent;

        /// <summary>
        /// Gets or sets the origin of the control.  A new position can be set in realtime.
        /// </summary>
        public virtual Point Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        /// <summary>
        /// Gets or sets the size of the control.  A new size can be set in realtime.
        /// </summary>
        public virtual Size Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Gets or sets the width of the control.  A new width can be set in realtime.
        /// </summary>
        public virtual int Width
        {
            // Size is a struct, so this writes the field's Width in place; a setter through the
            // Size property would change only a copy.
            get { return size.Width; }
            set { size.Width = value; }
        }

        /// <summary>
        /// Gets or sets the height of the control.  A new height can be set in realtime.
        /// </summary>
        public virtual int Height
        {
            get { return size.Height; }
            set { size.Height = value; }
        }

        /// <summary>
        /// Gets or sets wether the control can be seen;
        /// </summary>
        public virtual bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// Gets or sets whether the control has been inverted
        /// </summary>
        public virtual bool Inverted
        {
            get { return inverted; }
            set { inverted = value; }
        }

        /// <summary>
        /// Gets or sets wether colors in the control should be treated as transparent or not.
        /// </summary>
        public virtual bool Transparent
        {
            get { return transparent; }
            set { transparent = value; }
        }

        /// <summary>
        /// Constructs a new control instance.
        /// </summary>
        public LcdControl()
        {
            //Set default values
            origin = new Point(0, 0);
            // A zero size means an LcdCollection clips the control to an empty region and nothing
            // of it shows until a size is set.
            size = new Size(0, 0);
            visible = true;
            inverted = false;
            // Controls start transparent, so LcdText paints no background unless this is turned
            // off.
            transparent = true;
        }

        /// <summary>
        /// Initialises the control.
        /// </summary>
        /// <returns>True upon successfull completion, false otherwise</returns>
        public virtual bool Initialise()
        {
            // The base has nothing to set up and always succeeds; LcdManager.Initialise treats
            // false as a failure and throws.
            return true;
        }

        /// <summary>
        /// Shuts down the control and releases any resources AND unmanged resources.
        /// </summary>
        public virtual void Shutdown()
        {
            
        }

        /// <summary>
        /// Invoked when the control is to be updated.  Updates should be handled here.
        /// </summary>
        public abstract void OnUpdate(DateTime timestamp);

        /// <summary>
        /// Invoked when the control is to be drawn.  All drawing must be handled in this method.
        /// </summary>
        public abstract void OnDraw(ILcdRender renderer);
    }
}
