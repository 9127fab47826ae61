using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Ixnetro.LgLcdFramework;
using Xunit;

namespace Tests
{
    public class LcdFrameworkTests
    {
        /// <summary>
        /// The whole image is cleared to black. Through an LcdBitmap it lights every pixel it
        /// covers, which is why a 10 by 10 control counts as 100 lit pixels.
        /// </summary>
        private static Bitmap Black(int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
                graphics.Clear(Color.Black);
            return bitmap;
        }

        /// <summary>
        /// The source image is always 40 by 40, larger than any size used here. The lit count
        /// therefore equals the control's width times its height and shows the clipping, not the
        /// image's extent.
        /// </summary>
        private static LcdBitmap BitmapControl(Point origin, Size size)
        {
            LcdBitmap control = new LcdBitmap();
            control.Bitmap = Black(40, 40);
            control.Origin = origin;
            control.Size = size;
            return control;
        }

        /// <summary>
        /// One flag sets two properties: opaque makes Transparent false and Inverted true. A test
        /// that wants plain text on an opaque control resets Inverted afterwards.
        /// </summary>
        private static LcdText Text(string text, Point origin, bool opaque)
        {
            LcdText control = new LcdText();
            control.Initialise();
            control.Text = text;
            control.Origin = origin;
            control.Size = new Size(40, 14);
            control.Transparent = !opaque;
            control.Inverted = opaque;
            return control;
        }

        /// <summary>Shows the screen on a new output and draws one frame to the device.</summary>
        private static LcdOutput Show(LcdManager screen)
        {
            LcdOutput output = new LcdOutput();
            output.AddScreen(screen, "screen");
            output.Initialise();
            output.ActiveScreen = screen;
            // Deleting the frame first ensures the frame read afterwards was written by this Draw
            // and is not left over from an earlier test.
            Frame.Delete();
            output.Update(DateTime.Now);
            output.Draw();
            return output;
        }

        [Fact]
        public void ControlsReachTheDevicesFrame()
        {
            LcdManager screen = new LcdManager();
            screen.Add(Text("WW", new Point(0, 0), false));
            screen.Add(Text("WW", new Point(50, 0), true));
            LcdText plain = Text("WW", new Point(0, 20), true);
            plain.Inverted = false;
            screen.Add(plain);
            screen.Add(BitmapControl(new Point(100, 0), new Size(10, 10)));
            LcdIcon icon = new LcdIcon();
            icon.Icon = SystemIcons.Information;
            icon.Origin = new Point(120, 0);
            icon.Size = new Size(32, 32);
            screen.Add(icon);

            Show(screen);

            Frame frame = new Frame();
            // Transparent text lights only its letters: at least 10 pixels and at most half of the
            // 40 by 14 = 560 field, so at most 280.
            Assert.InRange(frame.Lit(new Rectangle(0, 0, 40, 14)), 10, 40 * 14 / 2);
            // inverted text on an opaque control: a lit field with the letters left dark
            Assert.InRange(frame.Lit(new Rectangle(50, 0, 40, 14)), 40 * 14 / 2, 40 * 14 - 10);
            // plain text on an opaque control: lit letters on a dark field
            Assert.InRange(frame.Lit(new Rectangle(0, 20, 40, 14)), 10, 40 * 14 / 2);
            Assert.Equal(100, frame.Lit(new Rectangle(100, 0, 10, 10)));
            Assert.True(frame.Lit(new Rectangle(120, 0, 32, 32)) > 50);
            // The five controls' boxes do not overlap, and nothing is lit outside them. The whole
            // frame's count is therefore their sum, with the bitmap contributing 10 by 10 = 100.
            Assert.Equal(frame.Lit(), frame.Lit(new Rectangle(0, 0, 40, 14)) + frame.Lit(new Rectangle(50, 0, 40, 14))
                + frame.Lit(new Rectangle(0, 20, 40, 14)) + 100 + frame.Lit(new Rectangle(120, 0, 32, 32)));
        }

        [Fact]
        public void ControlsAreClippedToOriginAndSize()
        {
            LcdManager screen = new LcdManager();
            LcdCollection nested = new LcdCollection();
            nested.Origin = new Point(20, 10);
            nested.Size = new Size(30, 30);
            // Origins add up through the nesting: the bitmap lands at (20+3, 10+2) = (23, 12) on
            // the frame and lights 8 by 4 = 32 pixels.
            nested.Add(BitmapControl(new Point(3, 2), new Size(8, 4)));
            screen.Add(nested);
            // A zero size draws nothing, so the frame's total stays at the nested bitmap's 32.
            screen.Add(BitmapControl(new Point(100, 30), new Size(0, 0)));

            Show(screen);

            Frame frame = new Frame();
            Assert.Equal(32, frame.Lit(new Rectangle(23, 12, 8, 4)));
            Assert.Equal(32, frame.Lit());
        }

        [Fact]
        public void HiddenCollectionDrawsNothing()
        {
            LcdManager screen = new LcdManager();
            LcdCollection collection = new LcdCollection();
            collection.Size = new Size(160, 43);
            collection.Add(BitmapControl(new Point(0, 0), new Size(10, 10)));
            screen.Add(collection);
            LcdOutput output = Show(screen);
            Assert.Equal(100, new Frame().Lit());

            // The next Draw writes a new frame without the hidden collection's child, so the count
            // drops from 100 to 0 without deleting the file first.
            collection.Visible = false;
            output.Draw();

            Assert.Equal(0, new Frame().Lit());
        }

        [Fact]
        public void ExpiredScreenHandsOverToTheNextUnexpiredOneAndUnlocks()
        {
            LcdManager first = new LcdManager();
            LcdManager second = new LcdManager();
            LcdManager third = new LcdManager();
            LcdOutput output = new LcdOutput();
            output.AddScreen(first, "first");
            output.AddScreen(second, "second");
            output.AddScreen(third, "third");
            output.Initialise();
            // The expiry is set after Initialise. By the Update one second ahead, 1 ms has long
            // passed, so the next unexpired screen in the order added, second, becomes active.
            first.SetExpiration(TimeSpan.FromMilliseconds(1));
            output.ActiveScreen = first;

            output.Update(DateTime.Now.AddSeconds(1));
            Assert.Same(second, output.ActiveScreen);

            // While Locked is true, assigning ActiveScreen leaves the current screen in place.
            output.Locked = true;
            output.ActiveScreen = third;
            Assert.Same(second, output.ActiveScreen);

            // An expiring screen still hands over while the output is locked; the handover moves
            // on to third and clears Locked.
            second.SetExpiration(TimeSpan.FromMilliseconds(1));
            output.Update(DateTime.Now.AddSeconds(1));
            Assert.Same(third, output.ActiveScreen);
            Assert.False(output.Locked);
        }

        [Fact]
        public void FramesAtIdlePriorityAreNotShown()
        {
            // An output with no screens still reports success from Draw but writes no frame.
            LcdOutput empty = new LcdOutput();
            empty.Initialise();
            Frame.Delete();
            Assert.True(empty.Draw());
            Assert.False(File.Exists(Frame.File));

            LcdManager screen = new LcdManager();
            screen.Add(BitmapControl(new Point(0, 0), new Size(10, 10)));
            LcdOutput output = Show(screen);
            Assert.Equal(100, new Frame().Lit());

            Frame.Delete();
            // At idle priority the device drops the frame, so no file appears; switching to alert
            // priority writes one again.
            output.Priority = LcdPriority.SYNC_Idel_No_Show;
            output.Draw();
            Assert.False(File.Exists(Frame.File));

            output.Priority = LcdPriority.SYNC_Alert;
            output.Draw();
            Assert.True(File.Exists(Frame.File));
        }

        [Fact]
        public void DeviceIsOpenedAgainAfterAShutdown()
        {
            LcdManager screen = new LcdManager();
            screen.Add(BitmapControl(new Point(0, 0), new Size(10, 10)));
            Assert.False(new LcdOutput().IsOpened);
            LcdOutput output = Show(screen);

            output.Shutdown();
            Assert.False(output.IsOpened);
            // Shutdown leaves IsOpened false. Initialise followed by Update opens the device
            // again. The second round shows that a Draw right after Initialise also reaches the
            // device.
            output.Initialise();
            output.Update(DateTime.Now);
            Assert.True(output.IsOpened);

            output.Shutdown();
            output.Initialise();
            Frame.Delete();
            output.Draw();
            Assert.Equal(100, new Frame().Lit());
        }

        [Fact]
        public void ButtonTypedOnTheDeviceIsPressedAndReleased()
        {
            List<string> events = new List<string>();
            LcdOutput output = new LcdOutput();
            output.SoftButtonDown += delegate(LcdButton b) { lock (events) events.Add("down " + b); };
            output.SoftButtonUp += delegate(LcdButton b) { lock (events) events.Add("up " + b); };
            output.Initialise();
            TextReader console = Console.In;
            Console.SetIn(new StringReader("2\n"));
            try
            {
                output.Update(DateTime.Now);
            }
            finally
            {
                Console.SetIn(console);
            }

            // Events arrive on the reader thread. Polling up to 100 times 20 ms gives that thread
            // two seconds, and the lock guards the list it shares with the test.
            for (int i = 0; i < 100 && events.Count < 2; i++)
                Thread.Sleep(20);
            lock (events)
                Assert.Equal(new[] { "down Two", "up Two" }, events);
        }

        /// <summary>
        /// Calls OnSoftButtonChanged directly, so a test can feed raw button masks without a
        /// device.
        /// </summary>
        private class MaskOutput : LcdOutput
        {
            public void Buttons(int mask)
            {
                OnSoftButtonChanged(0, mask, IntPtr.Zero);
            }
        }

        [Fact]
        public void ButtonMasksBecomePressesAndReleases()
        {
            List<string> events = new List<string>();
            MaskOutput output = new MaskOutput();
            output.SoftButtonDown += delegate(LcdButton b) { events.Add("down " + b); };
            output.SoftButtonUp += delegate(LcdButton b) { events.Add("up " + b); };

            // Bits 1, 2, 4 and 8 stand for buttons One to Four. The mask 1|4 presses One and
            // Three. The mask 4|8 then releases One and presses Four while Three stays held. The
            // mask 0 releases Three and Four. Within each change, events come in button order,
            // with releases and presses mixed.
            output.Buttons(1 | 4);
            output.Buttons(4 | 8);
            output.Buttons(0);

            Assert.Equal(new[] { "down One", "down Three", "up One", "down Four", "up Three", "up Four" }, events);
        }
    }
}
