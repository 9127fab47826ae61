using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Text.RegularExpressions;
using Ixnetro.LgLcdFramework;
using log4net;

namespace Live_for_G15
{

	/// <summary>
	/// Implementation of LCDOutput that manages the LCD Screens
	/// - InitLCDManager
	/// - LogoLCDManager
	/// - MainLCDManager
	/// - GaugeLCDManager
	/// - QualiTimesLCDManager
	/// - LapTimesLCDManager
	/// </summary>
	internal class LFGLcdOutput : LcdOutput
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Unique screen keys for view objects
        /// </summary>
        private static readonly String SCREEN_MAIN = "LFGMain";
        private static readonly String SCREEN_TIMES = "LFGTimes";
        private static readonly String SCREEN_LAPTIMES = "LFGLapTimes";
        private static readonly String SCREEN_INIT = "LFGInit";
        private static readonly String SCREEN_LOGO = "LFGLogo";
        private static readonly String SCREEN_GAUGE = "LFGGauge";

        /// <summary>
        /// Bean holding the current state of the connection and race
        /// </summary>
        private LFGBean bean;

        /// <summary>
        /// Screen object that displays main race display
        /// </summary>
        public ScreenMainLCDManager ScreenMain
        {
            get { return screenMain; }
        }
        /// <summary>
        /// Screen object that displays gauge display
        /// </summary>
        public ScreenGaugeLCDManager ScreenGauge
        {
            get { return screenGauge; }
        }
        /// <summary>
        /// Screen object for RaceLapTimes during Race
        /// </summary>
        public ScreenLapTimesLCDManager ScreenLapTimes
        {
            get { return screenLapTimes; }
        }
        /// <summary>
        /// Screen object for messages shown during Initialization
        /// </summary>
        public ScreenInitLCDManager ScreenInit
        {
            get { return screenInit; }
        }
        /// <summary>
        /// Screen object for instructional display when no race is connected
        /// </summary>
        public ScreenLogoLCDManager ScreenLogo
        {
            get { return screenLogo; }
        }
        /// <summary>
        /// Screen Object displaying timings in Quali mode
        /// </summary>
        public ScreenQualiTimesLCDManager ScreenTimes
        {
            get { return screenTimes; }
        }

        /// <summary>
        /// Hashtable of linked lists of views for given modes. The view being shown is navigated to by pressing View Button
        /// </summary>
        private Hashtable hashScreenLists = new Hashtable();
        /// <summary>
        /// Screen object that displays main race display
        /// </summary>
        private ScreenMainLCDManager screenMain = new ScreenMainLCDManager();
        /// <summary>
        /// Screen object that displays gauge display
        /// </summary>
        private ScreenGaugeLCDManager screenGauge = new ScreenGaugeLCDManager();
        /// <summary>
        /// Screen object for RaceLapTimes during Race
        /// </summary>
        private ScreenLapTimesLCDManager screenLapTimes = new ScreenLapTimesLCDManager();
        /// <summary>
        /// Screen object for Warning message during while in between Initialization messages 
        /// </summary>
        private ScreenInitLCDManager screenInit = new ScreenInitLCDManager();
        /// <summary>
        /// Screen object for instructional display when no race is connected
        /// </summary>
        private ScreenLogoLCDManager screenLogo = new ScreenLogoLCDManager();
        /// <summary>
        /// Screen Object displaying timings in Quali mode
        /// </summary>
        private ScreenQualiTimesLCDManager screenTimes = new ScreenQualiTimesLCDManager();

        /// <summary>
        /// Constructor initializing all Screen objects
        /// </summary>
        public LFGLcdOutput(LFGBean aBean)
            : base()
        {
            bean = aBean;
            LcdApplicationName = "Live for G15";
            AddScreen(screenMain, SCREEN_MAIN);
            AddScreen(screenGauge, SCREEN_GAUGE);
            AddScreen(screenInit, SCREEN_INIT);
            AddScreen(screenLogo, SCREEN_LOGO);
            AddScreen(screenTimes, SCREEN_TIMES);
            AddScreen(screenLapTimes, SCREEN_LAPTIMES);
            Priority = LcdPriority.ASYNC_Normal;
            // The logo is shown first, which matches the first entry of the NoRace list.
            ActiveScreen = this[SCREEN_LOGO];
            LinkedList<LcdManager> list; LinkedListNode<LcdManager> node;

            list = new LinkedList<LcdManager>();
            list.AddFirst(node = new LinkedListNode<LcdManager>(screenLogo));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenInit));

            // The keys are the types of the mode objects; button 1 and choseActiveScreen both look
            // lists up by bean.Mode.GetType(), so every mode type that can be set needs an entry
            // here.
            hashScreenLists.Add(typeof(NoRace), list);

            list = new LinkedList<LcdManager>();
            list.AddFirst(node = new LinkedListNode<LcdManager>(screenMain));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenGauge));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenLapTimes));
            hashScreenLists.Add(typeof(Race), list);

		    list = new LinkedList<LcdManager>(); 
            list.AddFirst(node = new LinkedListNode<LcdManager>(screenGauge));
            list.AddAfter(node, node = new LinkedListNode<LcdManager>(screenTimes));
            hashScreenLists.Add(typeof(Quali), list);

            // Practice holds only the gauge screen, so the view button always stays on it there.
            list = new LinkedList<LcdManager>(); 
            list.AddFirst(node = new LinkedListNode<LcdManager>(screenGauge));
            hashScreenLists.Add(typeof(Practice), list);

            // Register for the device's soft buttons
            SoftButtonDown += new SoftButtonDownEventHandler(myController_SoftButtonDown);
            SoftButtonUp += new SoftButtonUpEventHandler(myController_SoftButtonUp);

            // Register for the Configure menu
            Configure += new ConfigureEventHandler(myController_Configure);

            // Initialise runs after every screen has been added and the handlers registered, so
            // the button events are wired before the device can send them.
            Initialise();

            // The init and logo screens are set up here without the bean; the other screens need it
            // and are set up later in initializeAllScreens.
            screenInit.initialize();
            screenLogo.initialize();
        }//LFGLcdOutput

        /// <summary>
        /// Handles the Configure menu; no options are offered.
        /// </summary>
        private void myController_Configure()
        {
        }

        /// <summary>
        /// Handle buttonclicks from G15 pad.  
        /// Moves to next/first visible screen in the View Hashtable when View Button is pushed.
        /// Requests connect/disconnect when the Connect Button is pushed.
        /// Exits the program when Menu Button is pushed.
        /// </summary>
        /// <param name="buttons">Button Pushed (VIEW, CONNECT or MENU)</param>
        private void myController_SoftButtonDown(LcdButton buttons)
        {
            try
            {
                if (buttons == LcdButton.One)
                {
                    // The list is looked up by the runtime type of the mode, so a mode type with
                    // no entry in hashScreenLists yields null here and the next line throws, which
                    // ends in the Fatal log below.
                    LinkedList<LcdManager> list = (LinkedList<LcdManager>)hashScreenLists[bean.Mode.GetType()];
                    // Find compares by equality, so the first node holding the active screen is
                    // used.
                    LinkedListNode<LcdManager> node = list.Find(ActiveScreen);
                    if (node != null)
                    {
                        // Example: in Race mode, Main moves to Gauge, and Gauge has no Next and
                        // wraps to Main.
                        node = node.Next;
                    }
                    else
                    {
                        log.Warn("Cannot find active screen in screen list:" + ActiveScreen + " in list for mode: " + bean.Mode);
                    }

                    // Null here means the active screen was last in the list or was not in this
                    // mode's list at all; either way the view wraps to the first screen.
                    if (node == null)
                    {
                        node = list.First;
                    }
                    ActiveScreen = node.Value;
                }
                if (buttons == LcdButton.Three)
                {
                    // Setting this only raises a request flag on the bean; the connect or
                    // disconnect itself is carried out elsewhere.
                    bean.RequestConnectDisconnect = true;
                }
                if (buttons == LcdButton.Four)
                {
                    // The disconnect request and the switch to NoRace happen only while the sim is
                    // connected. Otherwise the program just goes on to show the goodbye message
                    // and exit.
                    if (bean.IsInSimConnected)
                    {
                        bean.RequestConnectDisconnect = true;
                        bean.Mode = new NoRace();
                    }
                    writeInitMessage("shutting down\nbye bye");
                    ActiveScreen = ScreenInit;
                    // The message is drawn at once because the process exits a few lines later and
                    // no other redraw would happen.
                    updateAndDraw();
                    if (IsConnected)
                    {
                        //Remove the array of screens
                        RemoveAllScreens();
                    }
                    // The process ends with exit code 1 on every shutdown from this button.
                    Environment.Exit(1);
                }
            }
            catch (Exception e)
            {
                // Every exception is logged here and not rethrown, so a failed button action
                // leaves the current screen in place.
                log.Fatal("Caught unexpected exception: " + e, e);
            }
        }//myController_SoftButtonDown

        /// <summary>
        /// unused method for button-up behavior.
        /// </summary>
        /// <param name="buttons"></param>
        private void myController_SoftButtonUp(LcdButton buttons)
        {
        }//myController_SoftButtonUp

        /// <summary>
        /// Adds the initMessage to the list that is shown during the start up 
        /// </summary>
        /// <param name="message"></param>
        public void appendInitMessage(String message)
        {
            ScreenInit.append(message);
        }//appendInitMessage

        /// <summary>
        /// Writes the initMessage to the startup Init screen
        /// </summary>
        /// <param name="message"></param>
        public void writeInitMessage(String message)
        {
            ScreenInit.write(message);
        }//writeInitMessage

        /// <summary>
        /// Draws the Active Screen
        /// </summary>
        public void updateAndDraw()
        {
            // Update runs before Draw so the frame shows the current state.
            Update(DateTime.Now);
            Draw();
        }//updateAndDraw
        /// <summary>
        /// lets the active screen know that it should refresh its display
        /// </summary>
        public void refreshActiveScreen()
        {
            ((ScreenBaseClass)ActiveScreen).refresh(bean);
            // The active screen is cast to ScreenBaseClass, so any screen put in the lists has to
            // derive from it.
            updateAndDraw();
        }//refreshActiveScreen

        /// <summary>
        /// initializes the main, gauge, quali times and lap times screens, reporting progress on the
        /// init screen, and then waits briefly.
        /// </summary>
        /// <param name="bean"></param>
        public void initializeAllScreens(LFGBean bean)
        {
            appendInitMessage("drawing main screen\n");
            screenMain.initialize(bean);

            appendInitMessage("drawing gauge screen\n");
            screenGauge.initialize(bean);

            appendInitMessage("drawing times screens\n");
            screenTimes.initialize(bean);
            screenLapTimes.initialize(bean);

            // The short pause keeps the progress messages on the display before the caller moves
            // on.
            System.Threading.Thread.Sleep(300);
        }//initializeAllScreens

        /// <summary>
        /// lets all initialized screens refresh the messages
        /// </summary>
        public void refreshAllScreens()
        {
            // Only these four screens refresh; the init and logo screens get their text through
            // the init message methods.
            screenGauge.refresh(bean);
            screenMain.refresh(bean);
            screenTimes.refresh(bean);
            screenLapTimes.refresh(bean);
        }//refreshAllScreens

        public void reset()
        {

        }//reset

        /// <summary>
        /// activates the right screen according to the current mode
        /// </summary>
        public void choseActiveScreen()
        {
            // The first screen of the mode's list becomes active, so a change of mode always
            // begins at that list's head.
            LinkedList<LcdManager> list = (LinkedList<LcdManager>)hashScreenLists[bean.Mode.GetType()];
            LinkedListNode<LcdManager> node = list.First;
            ActiveScreen = node.Value;
        }//choseActiveScreen

        /// <summary>
        /// Describes the currently active screen
        /// </summary>
        public override string ToString()
        {
            return "ActiveScreen=" + ActiveScreen;
        }//toString

        /// <summary>
        /// Strips LFS colorcodes from string and replaces the ^^ masked ^ with one ^
        /// </summary>
        /// <param name="name">String With ^0...^9,^L,^G,^C,^J,^E,^T,^B ^^ Encoded Characters</param>
        /// <returns>String with color and special character codes removed</returns>
        public static String stripLFScodes(String name){
            // A "^^" pair is kept aside as "\0" (names hold no NUL) and a colour or control code
            // such as "^3" or "^L" becomes empty. Example: "^1Joe^^2" gives "Joe^2".
            string decodedString = Regex.Replace(name, @"((\^)\^)|(\^[0-9LGCJETB])", m => m.Groups[2].Success ? "\0" : "");

            // The escape letters follow a single caret; "^^v" stays "^v", as the pair becomes "^"
            // only after them.
            decodedString = decodedString.Replace("^v", "|");
            decodedString = decodedString.Replace("^a", "*");
            decodedString = decodedString.Replace("^c", ":");
            decodedString = decodedString.Replace("^d", "\\");
            decodedString = decodedString.Replace("^s", "/");
            decodedString = decodedString.Replace("^q", "?");
            decodedString = decodedString.Replace("^t", "\"");
            decodedString = decodedString.Replace("^l", "<");
            decodedString = decodedString.Replace("^r", ">");
            decodedString = decodedString.Replace("\0", "^");

            return decodedString;
        }//stripLFScodes


	}//class LFGLCDOutput
}//namespace Live_for_G15
