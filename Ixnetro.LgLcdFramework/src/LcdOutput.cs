using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    /// <summary>
    /// Invoked when the configure button on the LCD is pressed
    /// </summary>
    public delegate void ConfigureEventHandler();

    /// <summary>
    /// This class abstracts away the direct calls to the LgLcd.dll.  It creates and destroys required objects when they are needed and is 
    /// intended as a 'drive-and-forget' wrapper.  The exception to this is if a seperate LCD screen is to be used then a new 
    /// manager can be created and assigned to the output.
    /// </summary>
    public class LcdOutput
    {
        private LgLcd.lgLcdConnectContext lcdConnectionContext;
        private LgLcd.lgLcdOpenContext lcdOpenContext;
        private LgLcd.lgLcdDeviceDesc lcdDeviceDescription;
        /// <summary>
        /// Screens are looked up by key. Dictionary order decides which unexpired screen takes over
        /// when the active one expires.
        /// </summary>
        private Dictionary<string, LcdManager> lcdManagers;
        private LcdManager activeScreen;

        private LcdPriority priority;
        private bool locked;

        /// <summary>
        /// Bit mask of the soft buttons from the last callback, used to tell presses from releases.
        /// </summary>
        private int buttonState;
        private string lcdApplicationName;
        private bool isPersistant;
        private bool isAutostartable;

        /// <summary>
        /// Invoked when one of the LCD buttons is pressed
        /// </summary>
        public event SoftButtonDownEventHandler SoftButtonDown;

        /// <summary>
        /// Invoked when one of the LCD buttons is released
        /// </summary>
        public event SoftButtonUpEventHandler SoftButtonUp;

        /// <summary>
        /// Invoked when the configure button on the LCD is pressed
        /// </summary>
        public event ConfigureEventHandler Configure;

        /// <summary>
        /// Returns an LcdManager object from the supplied key.
        /// </summary>
        public LcdManager this[string key]
        {
            // Throws KeyNotFoundException when the key is absent.
            get { return lcdManagers[key]; }
        }
        
        /// <summary>
        /// Gets or sets the currently active LCD screen in the specified context.  The context refers to the situation when this LCD
        /// application expires.  When this occurs the framework will search from the 1st LCD to the last looking for one that hasn't
        /// expired.
        /// </summary>
        public LcdManager ActiveScreen
        {
            get { return this.activeScreen; }
            set 
            {
                // While locked, new assignments are silently ignored. Update clears the lock when
                // a screen expires and only then picks a replacement.
                if (!locked)
                {
                    this.activeScreen = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the priorty of this LCD screen.  This relates to the behaviour defined in the LCD SDK User Guide
        /// @see LCD SDK User Guide (Version 2.00) p31
        /// </summary>
        public LcdPriority Priority
        {
            get { return this.priority; }
            set { this.priority = value; }
        }

        /// <summary>
        /// If locked, the LCD Software cannot take over the display even if this application has expired.  Some must must unlocks
        /// the LCD upon expiration as there may be more than one LCD application drawing to the same LCD hardware.
        /// </summary>
        public bool Locked
        {
            get { return this.locked; }
            set { this.locked = value; }
        }

        /// <summary>
        /// The LCD applicaiton name as it will appear in the LCD hardware softweare.
        /// </summary>
        public string LcdApplicationName
        {
            get { return this.lcdApplicationName; }
            set { this.lcdApplicationName = value; }
        }

        /// <summary>
        /// If set to true the LCD hardware software will not delete this application under any circumstance.
        /// </summary>
        public bool IsPersistant
        {
            get { return this.isPersistant; }
            set { this.isPersistant = value; }
        }

        /// <summary>
        /// If set to true and the corresponding registry entry is on ( @see Lcd SDK Users Guide (Version 2.00) p34 ) this application
        /// will start automatically when the LCD hardware software starts.
        /// </summary>
        public bool IsAutostartable
        {
            get { return this.isAutostartable; }
            set { this.isAutostartable = value; }
        }

        /// <summary>
        /// Returns true if an output device has been connected and opened.
        /// </summary>
        public bool IsOpened
        {
            // The constructor marks the device invalid, so this is false until the first open.
            get { return !(lcdOpenContext.device == LgLcd.LGLCD_INVALID_DEVICE); }
        }

        /// <summary>
        /// Returns true if an output device has been connected
        /// </summary>
        public bool IsConnected
        {
            get { return !(lcdConnectionContext.connection == LgLcd.LGLCD_INVALID_CONNECTION); }
        }

        /// <summary>
        /// Constructs a new LCD output instance
        /// </summary>
        public LcdOutput()
        {
            lcdConnectionContext = new LgLcd.lgLcdConnectContext();
            lcdOpenContext = new LgLcd.lgLcdOpenContext();
            lcdDeviceDescription = new LgLcd.lgLcdDeviceDesc();
            lcdManagers = new Dictionary<string,LcdManager>();

            locked = false;

            activeScreen = null;
            priority = LcdPriority.ASYNC_Normal;

            lcdApplicationName = "LCD Application";
            isPersistant = false;
            isAutostartable = false;

            lcdConnectionContext.connection = LgLcd.LGLCD_INVALID_CONNECTION;
            lcdOpenContext.device = LgLcd.LGLCD_INVALID_DEVICE;
            // The delegates are held in fields of this object, which keeps them alive while the
            // native library may still call them.
            lcdConnectionContext.onConfigure.configCallback = new LgLcd.lgLcdOnConfigureCB(this.OnConfigure);

            lcdOpenContext.onSoftbuttonsChanged.softbuttonsChangedCallback = new LgLcd.lgLcdOnSoftButtonsCB(this.OnSoftButtonChanged);
            
        }

        /// <summary>
        /// Initialises the LCD output manager
        /// </summary>
        public bool Initialise()
        {
            // Every screen added so far gets its own new GDI+ renderer; screens added after this
            // call have none, and their Draw throws.
            foreach (KeyValuePair<string, LcdManager> lcdScreen in lcdManagers)
            {
                lcdScreen.Value.Initialise(new LcdGdiPlus());
            }

            int result = 0;

            result = LgLcd.lgLcdInit();
            this.HandleErrorFromLcd(result, "LgLcd.lgLcdInit");

            // These settings are copied here, so changing the properties after Initialise has no
            // effect until Initialise is called again.
            lcdConnectionContext.appFriendlyName = lcdApplicationName;
            lcdConnectionContext.isPersistent = isPersistant;
            lcdConnectionContext.isAutostartable = isAutostartable;
            lcdConnectionContext.connection = LgLcd.LGLCD_INVALID_CONNECTION;

            // Starting from zero means any button already held is reported as a press on the first
            // callback.
            buttonState = 0;

            return true;
        }

        /// <summary>
        /// Shuts down the LCD output manager
        /// </summary>
        public void Shutdown()
        {
            this.CloseAndDisconnect();
            LgLcd.lgLcdDeInit();
        }

        /// <summary>
        /// Adds an LCD screen to the manager.
        /// N.B. There is no arguement checking performed by the manager.  If an item exists
        /// in the cooresponding dictionary pair it will be overwritten.
        /// </summary>
        /// <param name="screen">The LCD screen to add</param>
        /// <param name="key">A unique key to access the LCD screen by</param>
        public void AddScreen(LcdManager screen, string key)
        {
            lcdManagers[key] = screen;
        }

        /// <summary>
        /// Removes the LCD screen with the given key.
        /// </summary>
        public void RemoveScreen(string key)
        {
            lcdManagers.Remove(key);
        }

        public void RemoveAllScreens()
        {
            lcdManagers.Clear();
        }

        /// <summary>
        /// Instructs the LCD output to draw the current screen.  This should be called 1 per frame.
        /// </summary>
        /// <returns>True on successfull completion, false otherwise</returns>
        public bool Draw()
        {
            uint lcdPriority;

            if (activeScreen != null)
            {
                activeScreen.Draw();
                lcdPriority = this.TranslatePriority(priority);
            }
            else
            {
                // With no active screen the frame is sent at idle priority so it is not shown.
                lcdPriority = LgLcd.LGLCD_ASYNC_UPDATE(LgLcd.LGLCD_PRIORITY_IDLE_NO_SHOW);
            }

            if (lcdOpenContext.device == LgLcd.LGLCD_INVALID_DEVICE)
            {
                this.EnumerateDevices();
            }

            LgLcd.lgLcdBitmap160x43x1 lcdScreen = this.GetLcdScreen();
            // Any nonzero result closes and disconnects the device, then throws.
            int result = LgLcd.lgLcdUpdateBitmap(lcdOpenContext.device, ref lcdScreen, lcdPriority);
            this.HandleErrorFromLcd(result, "LgLcd.lgLcdUpdateBitmap");

            return true;
        }

        /// <summary>
        /// Advances the active screen's clock, replaces it if it has expired, and keeps the device
        /// connection up.
        /// </summary>
        public void Update(DateTime timestamp)
        {
            if (activeScreen != null)
            {
                activeScreen.Update(timestamp);
            }

            if (activeScreen != null && activeScreen.HasExpired())
            {
                // The field is cleared directly, not through ActiveScreen, so the lock cannot keep
                // an expired screen. OnScreenExpired then unlocks so the search below can assign a
                // new one.
                activeScreen = null;
                this.OnScreenExpired(activeScreen);

                // The first unexpired screen in dictionary order wins; if all have expired,
                // activeScreen stays null and Draw sends idle frames.
                foreach (KeyValuePair<string, LcdManager> lcdScreen in lcdManagers)
                {
                    if (!lcdScreen.Value.HasExpired())
                    {
                        this.ActiveScreen = lcdScreen.Value;
                        break;
                    }
                }
            }

            if (lcdOpenContext.device == LgLcd.LGLCD_INVALID_DEVICE)
            {
                this.EnumerateDevices();
            }
        }

        /// <summary>
        /// Returns true if there have been any changes to the hardware since the last update.
        /// This allows for polling to avoid calling this funciton in a timing loop.
        /// </summary>
        public bool HasHardwareChanged()
        {
            if (lcdOpenContext.device != LgLcd.LGLCD_INVALID_DEVICE)
            {
                //Update the button state if we are able
                int unused = 0;
                // The read result is discarded; state changes arrive through OnSoftButtonChanged.
                int result = LgLcd.lgLcdReadSoftButtons(lcdOpenContext.device, ref unused);
                this.HandleErrorFromLcd(result, "LgLcd.lgLcdReadSoftButtons");
            }

            // Returns true only when this call went from no device to an open one.
            if (lcdOpenContext.device == LgLcd.LGLCD_INVALID_DEVICE)
            {
                EnumerateDevices();
                if (lcdOpenContext.device != LgLcd.LGLCD_INVALID_DEVICE)
                {
                    return true;
                }
            }

            return false;
        }

        protected LgLcd.lgLcdBitmap160x43x1 GetLcdScreen()
        {
            // With no active screen the frame is blank.
            if (activeScreen == null)
            {
                LgLcd.lgLcdBitmap160x43x1 blank = new LgLcd.lgLcdBitmap160x43x1();
                blank.hdr.Format = LgLcd.LGLCD_BMP_FORMAT_160x43x1;
                blank.pixels = new byte[LgLcd.LGLCD_BMP_WIDTH * LgLcd.LGLCD_BMP_HEIGHT];
                return blank;
            }
            return (LgLcd.lgLcdBitmap160x43x1)activeScreen.GetLcdScreen();
        }

        protected void CloseAndDisconnect()
        {
            this.OnClosingDevice();
            this.OnDisconnecting();
        }

        protected void OnScreenExpired(LcdManager screen)
        {
            this.Locked = false;
        }

        protected void OnClosingDevice()
        {
            if (this.IsOpened == true)
            {
                LgLcd.lgLcdClose(lcdOpenContext.device);
                lcdOpenContext.device = LgLcd.LGLCD_INVALID_DEVICE;
            }
        }
        protected void OnDisconnecting()
        {
            if (this.IsConnected == true)
            {
                LgLcd.lgLcdDisconnect(lcdConnectionContext.connection);
                lcdConnectionContext.connection = LgLcd.LGLCD_INVALID_CONNECTION;
            }
        }

        /// <summary>
        /// Any nonzero result tears down both the device and the connection before throwing, so the
        /// next call that reaches EnumerateDevices reconnects from scratch.
        /// </summary>
        protected void HandleErrorFromLcd(int result, string text)
        {
            if (result != 0)
            {
                this.CloseAndDisconnect();
                throw new Exception("There was a failure when attempting to execute : " + text + "(result: " + result + " )");
            }
        }

        protected void EnumerateDevices()
        {
            int result;

            // The connection is valid after a successful connect, so this method only does work
            // the first time or after a disconnect.
            if (lcdConnectionContext.connection == LgLcd.LGLCD_INVALID_CONNECTION)
            {
                result = LgLcd.lgLcdConnect(ref lcdConnectionContext);
                this.HandleErrorFromLcd(result, "LgLcd.lgLcdConnect");
                lcdOpenContext.device = LgLcd.LGLCD_INVALID_DEVICE;
            }
            else
            {
                return;
            }

            if (lcdOpenContext.device != LgLcd.LGLCD_INVALID_DEVICE)
            {
                LgLcd.lgLcdClose(lcdOpenContext.device);
                lcdOpenContext.device = LgLcd.LGLCD_INVALID_DEVICE;
            }

            // Only device index 0 is enumerated and opened.
            result = LgLcd.lgLcdEnumerate(lcdConnectionContext.connection, 0, out lcdDeviceDescription);
            this.HandleErrorFromLcd(result, "LgLcd.lgLcdEnumerate");

            lcdOpenContext.connection = lcdConnectionContext.connection;
            lcdOpenContext.index = 0;
            result = LgLcd.lgLcdOpen(ref lcdOpenContext);
            this.HandleErrorFromLcd(result, "LgLcd.lgLcdOpen");
        }

        protected uint TranslatePriority(LcdPriority priority)
        {
            switch (priority)
            {
                case LcdPriority.SYNC_Alert:
                    return LgLcd.LGLCD_SYNC_UPDATE(LgLcd.LGLCD_PRIORITY_ALERT);

                case LcdPriority.SYNC_Normal:
                    return LgLcd.LGLCD_SYNC_UPDATE(LgLcd.LGLCD_PRIORITY_NORMAL);

                case LcdPriority.SYNC_Background:
                    return LgLcd.LGLCD_SYNC_UPDATE(LgLcd.LGLCD_PRIORITY_BACKGROUND);

                case LcdPriority.SYNC_Idel_No_Show:
                    return LgLcd.LGLCD_SYNC_UPDATE(LgLcd.LGLCD_PRIORITY_IDLE_NO_SHOW);


                case LcdPriority.ASYNC_Alert:
                    return LgLcd.LGLCD_ASYNC_UPDATE(LgLcd.LGLCD_PRIORITY_ALERT);

                case LcdPriority.ASYNC_Normal:
                    return LgLcd.LGLCD_ASYNC_UPDATE(LgLcd.LGLCD_PRIORITY_NORMAL);

                case LcdPriority.ASYNC_Background:
                    return LgLcd.LGLCD_ASYNC_UPDATE(LgLcd.LGLCD_PRIORITY_BACKGROUND);

                case LcdPriority.ASYNC_Idel_No_Show:
                    return LgLcd.LGLCD_ASYNC_UPDATE(LgLcd.LGLCD_PRIORITY_IDLE_NO_SHOW);
            }

            //Default case.  Shouldn't get here... but it makes the compiler happy.
            return LgLcd.LGLCD_ASYNC_UPDATE(LgLcd.LGLCD_PRIORITY_IDLE_NO_SHOW);
        }

        protected int OnSoftButtonChanged(int device, int buttons, IntPtr pContext)
        {
            //Check each button
            this.HandleButtonState(buttons, (int)LgLcd.LGLCDBUTTON_BUTTON0);
            this.HandleButtonState(buttons, (int)LgLcd.LGLCDBUTTON_BUTTON1);
            this.HandleButtonState(buttons, (int)LgLcd.LGLCDBUTTON_BUTTON2);
            this.HandleButtonState(buttons, (int)LgLcd.LGLCDBUTTON_BUTTON3);

            // Stored after the comparisons, because HandleButtonState compares the new mask
            // against the previous one.
            buttonState = buttons;
            return 0;
        }

        protected void HandleButtonState(int newButtonState, int button)
        {
            // Each button is a single bit. If its bit goes from 0 to a set bit it is a press; from
            // set to 0 it is a release.
            if ((buttonState & button) < (newButtonState & button))
            {
                this.OnSoftButtonDown(TranslateButton(button));
            }

            if ((buttonState & button) > (newButtonState & button))
            {
                this.OnSoftButtonUp(TranslateButton(button));
            }
        }

        private LcdButton TranslateButton(int button)
        {
            switch (button)
            {
                // Any other value gives None.
                case (int)LgLcd.LGLCDBUTTON_BUTTON0:
                    return LcdButton.One;

                case (int)LgLcd.LGLCDBUTTON_BUTTON1:
                    return LcdButton.Two;

                case (int)LgLcd.LGLCDBUTTON_BUTTON2:
                    return LcdButton.Three;

                case (int)LgLcd.LGLCDBUTTON_BUTTON3:
                    return LcdButton.Four;
            }

            return LcdButton.None;
        }

        protected void OnSoftButtonDown(LcdButton button)
        {
            if (SoftButtonDown != null)
            {
                SoftButtonDown(button);
            }
        }

        protected void OnSoftButtonUp(LcdButton button)
        {
            if (SoftButtonUp != null)
            {
                SoftButtonUp(button);
            }
        }

        protected int OnConfigure(int connection, IntPtr pContext)
        {
            if (Configure != null)
            {
                Configure();
            }

            // The native callback expects 0 to be returned.
            return 0;
        }
    }
}
