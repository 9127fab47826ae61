/*
 * Builds two screens and shows them on the LCD until soft button 4 is pressed. The content screen
 * holds a text line, a 24 by 24 black disc drawn into a bitmap and the system information icon.
 * The title screen expires three seconds after its expiry is set. Both screens go on one
 * LcdOutput, with the title made active. A loop then calls Update with the current time and Draw
 * every 100 ms. The button handler clears the shared running flag, which ends the loop and leads
 * to Shutdown.
 */
using System;
using System.Drawing;
using System.Threading;

using Ixnetro.LgLcdFramework;

namespace Ixnetro.LgLcdFramework.Example
{
    /// <summary>
    /// Shows a title screen that expires after three seconds, then a screen with text, a bitmap and
    /// an icon, until soft button 4 is pressed.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Shared by the loop in Main, which reads it, and by OnSoftButtonDown, which clears it;
        /// nothing sets it back to true, so the loop ends only once.
        /// </summary>
        private static bool running = true;

        static void Main(string[] args)
        {
            LcdManager content = new LcdManager();

            LcdText text = new LcdText();
            text.Initialise();
            text.Origin = new Point(0, 0);
            text.Size = new Size(160, 14);
            text.Text = "Hello LCD";
            content.Add(text);

            Bitmap pattern = new Bitmap(24, 24);
            using (Graphics graphics = Graphics.FromImage(pattern))
            {
                graphics.Clear(Color.White);
                graphics.FillEllipse(Brushes.Black, 0, 0, 24, 24);
            }
            LcdBitmap bitmap = new LcdBitmap();
            bitmap.Bitmap = pattern;
            bitmap.Origin = new Point(10, 16);
            // Sized to the image, so none of the disc is cut off at the control's edge.
            bitmap.Size = pattern.Size;
            content.Add(bitmap);

            LcdIcon icon = new LcdIcon();
            icon.Icon = SystemIcons.Information;
            icon.Origin = new Point(60, 10);
            icon.Size = new Size(32, 32);
            content.Add(icon);

            LcdManager title = new LcdManager();
            LcdText titleText = new LcdText();
            titleText.Initialise();
            titleText.Size = new Size(160, 43);
            titleText.Text = "LgLcdFramework example\nbutton 4 ends";
            title.Add(titleText);
            // The three seconds count from this call, not from when the title is first drawn.
            title.SetExpiration(TimeSpan.FromSeconds(3));

            LcdOutput output = new LcdOutput();
            output.LcdApplicationName = "LgLcdFramework example";
            // When the title expires, the first unexpired screen in the order added takes over.
            output.AddScreen(content, "content");
            output.AddScreen(title, "title");
            output.SoftButtonDown += new SoftButtonDownEventHandler(OnSoftButtonDown);
            output.Initialise();
            output.ActiveScreen = title;

            while (running)
            {
                // Expiry is judged against the time passed here, so the title gives way on the
                // first pass at least three seconds after its expiry was set.
                output.Update(DateTime.Now);
                output.Draw();
                Thread.Sleep(100);
            }
            output.Shutdown();
        }

        private static void OnSoftButtonDown(LcdButton button)
        {
            if (button == LcdButton.Four)
            {
                running = false;
            }
        }
    }
}
