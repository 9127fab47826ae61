using System;
using System.Drawing;

using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    /// <summary>
    /// Represents one LCD screen: a collection of controls that is drawn through a render engine
    /// and that may expire after a set time.
    /// </summary>
    public class LcdManager : LcdCollection
    {
        #region Member Variables

        private ILcdRender renderEngine;

        private DateTime startTime;
        private TimeSpan expirationTime;
        /// <summary>
        /// Time since startTime, compared against expirationTime by HasExpired.
        /// </summary>
        private TimeSpan elapsedTime = new TimeSpan();

        #endregion

        #region Construction/Cleanup

        /// <summary>
        /// Constructs an instance of the LcdManager class
        /// </summary>
        public LcdManager()
        {
            // A manager with no render engine throws in Draw until Initialise has been given one.
            renderEngine = null;

            //Menu's by nature don't expire.
            this.SetExpiration(TimeSpan.Zero);
        }

        /// <summary>
        /// Cleans up unmanged resources associated with the .NET GDI+ class.
        /// </summary>
        ~LcdManager()
        {
            this.Shutdown();
        }

        #endregion

        #region LcdManager Specific Methods

        /// <summary>
        /// Initialises the LcdManager component.
        /// </summary>
        /// <param name="renderEngine">The render engine to use.</param>
        public bool Initialise(ILcdRender renderEngine)
        {
            if (!base.Initialise())
            {
                this.Shutdown();
                throw new System.ApplicationException("LcdManager:Inititialise : Failed to initialise base clss.");
            }

            if (renderEngine == null)
            {
                this.Shutdown();
                throw new System.ApplicationException("LcdManager:Inititialise : No render engine was specified.");
            }
            this.renderEngine = renderEngine;
            base.Origin = new Point(0, 0);
            // The manager always covers the whole screen, whatever size was set before.
            base.Size = new Size(renderEngine.Width, renderEngine.Height);

            // The engine is stored before its own Initialise runs, so Shutdown on failure reaches
            // it.
            if (!renderEngine.Initialise())
            {
                this.Shutdown();
                throw new System.ApplicationException("LcdManager:Inititialise : Failed to initialise the render engine.");
            }

            return true;
        }

        /// <summary>
        /// Cleans up all resource for the LcdManager
        /// </summary>
        public void Shutdown()
        {
            if (renderEngine != null)
            {
                renderEngine.Shutdown();
            }
        }

        /// <summary>
        /// Clears the screen and draws all controls of the collection with the render engine.
        /// </summary>
        public bool Draw()
        {
            if (renderEngine == null)
            {
                throw new System.ApplicationException("LcdManager:Draw : An attempt was made to render without a valid render engine.  Ensure Initialise() has been invoked.");
            }

            try
            {
                renderEngine.BeginDraw();
                // Every frame is redrawn from a cleared screen, so controls must draw their full
                // content each time.
                renderEngine.ClearScreen();

                this.OnDraw(renderEngine);

                renderEngine.EndDraw();
            }

            catch (Exception e)
            {
                // Any drawing failure is rethrown with the original exception as its inner
                // exception.
                throw new System.ApplicationException("LcdManager:Draw : There was an exception while attempting to render the control group",e);
            }

            return true;
        }

        /// <summary>
        /// Updates the LCD and aspects such as timers and expiration are handled here.
        /// </summary>
        public void Update(DateTime timestamp)
        {
            // Elapsed time is measured from the wall-clock moment of SetExpiration to the
            // timestamp given here. A game clock passed in must therefore be on the same time base
            // as DateTime.Now.
            elapsedTime = timestamp - this.startTime;
            base.OnUpdate(timestamp);
        }

        /// <summary>
        /// Sets the time to expire this object.  If you don't want the object to expire then
        /// leave this to the defaul TimeSpan.Zero.
        /// </summary>
        /// <param name="expiration">The time to expire in</param>
        public void SetExpiration(TimeSpan expiration)
        {
            // Every call restarts the timer, so calling it again gives the screen a fresh full
            // period.
            this.startTime = DateTime.Now;
            this.elapsedTime = new TimeSpan();

            if (expiration == TimeSpan.Zero)
            {
                // MaxValue can never be exceeded by elapsedTime, so such a screen never expires.
                this.expirationTime = TimeSpan.MaxValue;
                return;
            }

            this.expirationTime = expiration;
        }

        /// <summary>
        /// This method returns true when the current time, relative the timeout, has expired.
        /// </summary>
        /// <returns>True if the timer has expired, false otherwise.</returns>
        public bool HasExpired()
        {
            // The comparison is strict: a screen with 5 s expiry is still live at exactly 5 s
            // elapsed.
            if (elapsedTime > expirationTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Allows the output device to access the render buffer.
        /// </summary>
        /// <returns>The render buffer</returns>
        public object GetLcdScreen()
        {
            // Returns the renderer's lgLcdBitmap160x43x1, boxed as object; LcdOutput casts it
            // back.
            return this.renderEngine.GetLcdScreen();
        }

        #endregion
    }
}
