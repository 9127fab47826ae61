using System;
using System.Collections.Generic;
using System.Drawing;

using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    /// <summary>
    /// This class is a collection of LCD controls.  The collection can be treated as one object,
    /// if the visibility is set the all child LCD controls will be visible/invisible.
    /// </summary>
    public class LcdCollection : LcdControl
    {
        private List<LcdControl> lcdControls;

        /// <summary>
        /// Gets or sets the visibility of the control.  If this is false, none of the controls in
        /// the collection will be drawn.
        /// </summary>
        public override bool Visible
        {

            get
            {
                return base.Visible;
            }

            set
            {
                // Setting Visible is pushed down to every child, overriding each child's own
                // value.
                foreach (LcdControl lcdControl in lcdControls)
                {
                    lcdControl.Visible = value;
                }
                base.Visible = value;
            }
        }

        /// <summary>
        /// Constructs an instance of the LcdCollection class.
        /// </summary>
        public LcdCollection()
            : base()
        {
            // A collection is drawn by its parent like any other control, so nested collections
            // stack their clip offsets.
            lcdControls = new List<LcdControl>();
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        public bool Add(LcdControl control)
        {
            lcdControls.Add(control);
            return true;
        }

        /// <summary>
        /// Removes a specified item from the collection.
        /// </summary>
        public bool Remove(LcdControl control)
        {
            // Returns true whether or not the control was in the list.
            lcdControls.Remove(control);
            return true;
        }

        /// <summary>
        /// Clears the collection of all items.
        /// </summary>
        public bool Clear()
        {
            lcdControls.Clear();
            return true;
        }

        /// <summary>
        /// This method is called when all of the controls in the collection are to be
        /// updated.
        /// </summary>
        /// <param name="timestamp">The games clock timestamp.  This allows for individual
        /// controls to be updated with respect to an "in-game" clock and not the PC clock.
        /// This allows LcdControl updates to be designed independant from PC hardware 
        /// imposed performance.
        /// </param>
        public override void OnUpdate(DateTime timestamp)
        {
            foreach (LcdControl lcdControl in lcdControls)
            {
                lcdControl.OnUpdate(timestamp);
            }
        }

        /// <summary>
        /// This method is called when all of the controls in the collection are to be
        /// drawn.
        /// </summary>
        /// <param name="renderer">The renderer to use for drawing</param>
        public override void OnDraw(ILcdRender renderer)
        {
            foreach (LcdControl lcdControl in lcdControls)
            {
                if (lcdControl.Visible == true)
                {
                    // Each child is clipped to its Origin and Size. A child left at the default
                    // 0x0 size draws nothing.
                    Rectangle clipRect = new Rectangle(lcdControl.Origin, lcdControl.Size);
                    using (Region clipRegion = new Region(clipRect))
                    {
                        renderer.SetClip(clipRegion);
                        lcdControl.OnDraw(renderer);
                        // The clip is reset after each child so the next child's offset starts
                        // from the screen origin.
                        renderer.ResetClip();
                    }
                }
            }
        }
    }
}
