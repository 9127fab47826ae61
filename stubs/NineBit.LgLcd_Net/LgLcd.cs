// Stand-in for the LCD device and its SDK wrapper: frames go to lcd.pbm in the working folder,
// soft buttons are typed as 1 to 4 on standard input.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace NineBit.LgLcd_Net
{
    public static class LgLcd
    {
        public const int LGLCD_INVALID_CONNECTION = -1;
        public const int LGLCD_INVALID_DEVICE = -1;
        public const uint LGLCD_BMP_WIDTH = 160;
        public const uint LGLCD_BMP_HEIGHT = 43;
        public const uint LGLCD_BMP_FORMAT_160x43x1 = 1;

        public const uint LGLCD_PRIORITY_IDLE_NO_SHOW = 0;
        public const uint LGLCD_PRIORITY_BACKGROUND = 64;
        public const uint LGLCD_PRIORITY_NORMAL = 128;
        public const uint LGLCD_PRIORITY_ALERT = 255;

        public const uint LGLCDBUTTON_BUTTON0 = 1;
        public const uint LGLCDBUTTON_BUTTON1 = 2;
        public const uint LGLCDBUTTON_BUTTON2 = 4;
        public const uint LGLCDBUTTON_BUTTON3 = 8;

        private const uint SYNC_FLAG = 0x80000000;
        private const int ERROR_INVALID_PARAMETER = 87;

        public delegate int lgLcdOnConfigureCB(int connection, IntPtr pContext);
        public delegate int lgLcdOnSoftButtonsCB(int device, int dwButtons, IntPtr pContext);

        public struct lgLcdConfigureContext
        {
            public lgLcdOnConfigureCB configCallback;
            public IntPtr configContext;
        }

        public struct lgLcdConnectContext
        {
            public string appFriendlyName;
            public bool isPersistent;
            public bool isAutostartable;
            public lgLcdConfigureContext onConfigure;
            public int connection;
        }

        public struct lgLcdSoftbuttonsChangedContext
        {
            public lgLcdOnSoftButtonsCB softbuttonsChangedCallback;
            public IntPtr softbuttonsChangedContext;
        }

        public struct lgLcdOpenContext
        {
            public int connection;
            public int index;
            public lgLcdSoftbuttonsChangedContext onSoftbuttonsChanged;
            public int device;
        }

        public struct lgLcdDeviceDesc
        {
        }

        public struct lgLcdBitmapHeader
        {
            public uint Format;
        }

        public struct lgLcdBitmap160x43x1
        {
            public lgLcdBitmapHeader hdr;
            public byte[] pixels;
        }

        private static readonly object sync = new object();
        private static int lastHandle;
        private static lgLcdOpenContext openContext;

        public static uint LGLCD_SYNC_UPDATE(uint priority)
        {
            return SYNC_FLAG | priority;
        }

        public static uint LGLCD_ASYNC_UPDATE(uint priority)
        {
            return priority;
        }

        public static int lgLcdInit()
        {
            return 0;
        }

        public static int lgLcdDeInit()
        {
            return 0;
        }

        public static int lgLcdConnect(ref lgLcdConnectContext ctx)
        {
            ctx.connection = Interlocked.Increment(ref lastHandle);
            return 0;
        }

        public static int lgLcdEnumerate(int connection, int index, out lgLcdDeviceDesc description)
        {
            // Every index succeeds here with an empty description, whereas the SDK returns
            // ERROR_NO_MORE_ITEMS once the index passes the last device.
            description = new lgLcdDeviceDesc();
            return 0;
        }

        /// <summary>
        /// Hands out a device and starts a background thread that reads its buttons from standard
        /// input.
        /// </summary>
        public static int lgLcdOpen(ref lgLcdOpenContext ctx)
        {
            ctx.device = Interlocked.Increment(ref lastHandle);
            lock (sync)
            {
                openContext = ctx;
            }
            TextReader input = Console.In;
            Thread reader = new Thread(delegate() { ReadButtons(input); });
            reader.IsBackground = true;
            reader.Start();
            return 0;
        }

        public static int lgLcdClose(int device)
        {
            lock (sync)
            {
                if (openContext.device == device)
                {
                    openContext = new lgLcdOpenContext();
                }
            }
            return 0;
        }

        public static int lgLcdDisconnect(int connection)
        {
            return 0;
        }

        public static int lgLcdReadSoftButtons(int device, ref int buttons)
        {
            // Always reports that no button is held, whereas the SDK returns the buttons pressed
            // at the moment of the call.
            buttons = 0;
            return 0;
        }

        /// <summary>
        /// Writes the frame as a plain PBM (1 = lit), unless it was sent at idle priority. A device
        /// that is not open is refused.
        /// </summary>
        public static int lgLcdUpdateBitmap(int device, ref lgLcdBitmap160x43x1 bitmap, uint priority)
        {
            lock (sync)
            {
                if (device <= 0 || openContext.device != device)
                {
                    return ERROR_INVALID_PARAMETER;
                }
            }
            // Sync and async updates behave alike here: the frame is written before the call
            // returns, whereas the SDK's async update returns without waiting for the display.
            if ((priority & ~SYNC_FLAG) == LGLCD_PRIORITY_IDLE_NO_SHOW)
            {
                return 0;
            }

            StringBuilder pbm = new StringBuilder("P1\n" + LGLCD_BMP_WIDTH + " " + LGLCD_BMP_HEIGHT + "\n");
            for (int y = 0; y < LGLCD_BMP_HEIGHT; y++)
            {
                for (int x = 0; x < LGLCD_BMP_WIDTH; x++)
                {
                    pbm.Append(bitmap.pixels[y * LGLCD_BMP_WIDTH + x] == 0 ? '0' : '1');
                }
                pbm.Append('\n');
            }
            lock (sync)
            {
                File.WriteAllText("lcd.pbm", pbm.ToString());
            }
            return 0;
        }

        /// <summary>
        /// A line 1 to 4 presses and releases that soft button of the open device.
        /// </summary>
        private static void ReadButtons(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                int button;
                if (!int.TryParse(line.Trim(), out button) || button < 1 || button > 4)
                {
                    continue;
                }
                lgLcdOpenContext ctx;
                lock (sync)
                {
                    ctx = openContext;
                }
                if (ctx.onSoftbuttonsChanged.softbuttonsChangedCallback != null)
                {
                    ctx.onSoftbuttonsChanged.softbuttonsChangedCallback(ctx.device, 1 << (button - 1), ctx.onSoftbuttonsChanged.softbuttonsChangedContext);
                    ctx.onSoftbuttonsChanged.softbuttonsChangedCallback(ctx.device, 0, ctx.onSoftbuttonsChanged.softbuttonsChangedContext);
                }
            }
        }
    }
}
