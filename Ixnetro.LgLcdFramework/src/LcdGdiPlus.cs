using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    /// <summary>
    /// .NET GDI+ implemntation of ILcdRender.  This class encapsulates .NET GDI+ functionality to normalise and simplify the 
    /// interface for the driving the LCD display.
    /// </summary>
    public class LcdGdiPlus : ILcdRender
    {
        private int width;
        private int height;

        /// <summary>
        /// Native frame handed to lgLcdUpdateBitmap; its pixel array is rebuilt from lcdBitmap on
        /// each GetLcdScreen call.
        /// </summary>
        private LgLcd.lgLcdBitmap160x43x1 lcdScreen;

        /// <summary>
        /// All drawing goes into this 24-bit off-screen bitmap and is reduced to one byte per LCD
        /// pixel only when the frame is read out.
        /// </summary>
        private Bitmap lcdBitmap;
        private Graphics lcdGraphics;

        /// <summary>
        /// Access the width of the LCD screen
        /// </summary>
        public int Width
        {
            get { return width; }
        }

        /// <summary>
        /// Access the heigh of the LCD screen
        /// </summary>
        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Constructs a new instance of the LcdGdiPlus class.
        /// </summary>
        public LcdGdiPlus()
        {
            // The renderer always matches the native bitmap size, and LcdManager copies these
            // values into its own size.
            width = (int)LgLcd.LGLCD_BMP_WIDTH;
            height = (int)LgLcd.LGLCD_BMP_HEIGHT;
        }

        /// <summary>
        /// Cleans up unmanged resources asscociated with the GDI class.
        /// </summary>
        ~LcdGdiPlus()
        {
            // Shutdown checks each field for null, so it can run here after an explicit Shutdown
            // without disposing anything twice.
            this.Shutdown();
        }

        /// <summary>
        /// Initialises the .NET GDI+ LCD render engine.
        /// </summary>
        /// <returns>True on successfull completion, false otherwise</returns>
        public bool Initialise()
        {
            // Format24bppRgb is what GetLcdScreen relies on when it reads 3 bytes per pixel.
            lcdBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            lcdGraphics = Graphics.FromImage(lcdBitmap);
            // Single-bit, grid-fitted text gives pure black or white pixels with no grey
            // antialiasing, which the conversion to the monochrome LCD needs.
            lcdGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            lcdScreen = new LgLcd.lgLcdBitmap160x43x1();

            return true;
        }

        /// <summary>
        /// Destroys unmanaged resources associated with the GDI+ class.
        /// </summary>
        public void Shutdown()
        {
            // Both fields are set to null after disposal, so calling this again, or before
            // Initialise, does nothing.
            if (lcdBitmap != null)
            {
                lcdBitmap.Dispose();
                lcdBitmap = null;
            }

            if (lcdGraphics != null)
            {
                lcdGraphics.Dispose();
                lcdGraphics = null;
            }
        }

        /// <summary>
        /// Invoked when the GDI drawing will start. 
        /// </summary>
        public void BeginDraw()
        {
            //Unused
        }

        /// <summary>
        /// Clears the LCD screen to white.
        /// </summary>
        public void ClearScreen()
        {
            // White is the "off" colour; GetLcdScreen turns every non-white pixel into a lit one.
            lcdGraphics.Clear(Color.White);
        }

        /// <summary>
        /// Fills the LCD screen with the given color.
        /// </summary>
        public void FillScreen(LcdPixelColor color)
        {
            lcdGraphics.Clear(TranslateColor(color));
        }

        /// <summary>
        /// Invoked when the GDI drawing has completed.  The internal buffer is 
        /// converted to the representaion that is required by the native LCD api.
        /// </summary>
        public void EndDraw()
        {
            // Flush pushes queued GDI+ work into lcdBitmap so it is complete before GetLcdScreen
            // locks the bits.
            lcdGraphics.Flush();
        }

        ///<summary>
        /// Retrieves the lcdScreen object whcih represents the current state of the LCD.
        /// </summary>
        public LgLcd.lgLcdBitmap160x43x1 GetLcdScreen()
        {
            lcdScreen.hdr.Format = LgLcd.LGLCD_BMP_FORMAT_160x43x1;
            // A new zeroed array on every call, so pixels not set below stay off and nothing
            // carries over from the last frame.
            lcdScreen.pixels = new byte[width * height];

            Rectangle rec = new Rectangle(0, 0, lcdBitmap.Width, lcdBitmap.Height);

            // Lock bits into system memory using new bitmap
            System.Drawing.Imaging.BitmapData bmpData = lcdBitmap.LockBits(rec, ImageLockMode.ReadOnly, lcdBitmap.PixelFormat);
            IntPtr ptr = bmpData.Scan0;
            // This assumes the stride equals width times 3. For a 160-pixel-wide image that is 480
            // bytes, which is already a multiple of 4, so rows carry no padding.
            int bytes = bmpData.Width * bmpData.Height * 3;
            byte[] rgbValues = new byte[bytes];
            System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, bytes);

            //Pixels are stored as 3 bytes each; the first byte of each is enough to tell white from black
            for (int counter = 0; counter < rgbValues.Length; counter += 3)
            {
                // Only white counts as off. With blue as the first byte of each pixel, any pixel
                // whose blue is below 255 becomes a lit LCD pixel (value 255).
                if (rgbValues[counter] != 255)
                {
                    // counter / 3 is the pixel index; for example byte 483 is pixel 161, which is
                    // column 1 of row 1 on a 160-wide screen.
                    lcdScreen.pixels[counter / 3] = 255;
                }
            }

            // The bits must be unlocked before lcdGraphics draws to the bitmap again.
            lcdBitmap.UnlockBits(bmpData);
            return lcdScreen;
        }

        /// <summary>
        /// Establish a clipping region for the LCD.
        /// </summary>
        /// <param name="clipRegion">The region less than or equal to the resolution of the LCD to be drawn.
        /// The viwport is always set to 0,0 origin.</param>
        public void SetClip(Region clipRegion)
        {
            lcdGraphics.Clip = clipRegion;
            // The transform moves local 0,0 to the top-left of the clip, so a control drawn at 0,0
            // lands at its own Origin.
            lcdGraphics.TranslateTransform(clipRegion.GetBounds(lcdGraphics).Left, clipRegion.GetBounds(lcdGraphics).Top);         
        }

        /// <summary>
        /// Resets the clipping region to the full screen dimensions.
        /// </summary>
        public void ResetClip()
        {
            // Both the transform and the clip must be reset, or the next control's SetClip would
            // add its offset on top of this one.
            lcdGraphics.ResetTransform();
            lcdGraphics.ResetClip();
        }

        /// <summary>
        /// Sets a pixel on the LCD screen to black.
        /// </summary>
        /// <param name="X">The X coordinate of the pixel to draw.</param>
        /// <param name="Y">The Y coordinate of the pixel to draw.</param>
        public void SetPixel(int X, int Y)
        {
            this.SetPixel(X, Y, LcdPixelColor.Black);
        }

        /// <summary>
        /// Sets a pixel on the LCD screen to black.
        /// </summary>
        /// <param name="point">The coordinates of the pixel to draw.</param>
        public void SetPixel(Point point)
        {
            this.SetPixel(point.X, point.Y, LcdPixelColor.Black);
        }

        /// <summary>
        /// Sets a pixel on the LCD screen to the defined color.
        /// </summary>
        /// <param name="X">The X coordinate of the pixel to draw.</param>
        /// <param name="Y">The Y coordinate of the pixel to draw.</param>
        /// <param name="color">The color to set the pixel to.</param>
        public void SetPixel(int X, int Y, LcdPixelColor color)
        {
            // This writes straight to the bitmap and ignores the Graphics clip and transform, so
            // coordinates here are absolute screen pixels.
            lcdBitmap.SetPixel(X, Y, TranslateColor(color));
        }

        /// <summary>
        /// Sets a pixel on the LCD screen to the defined color.
        /// </summary>
        /// <param name="point">The coordinates of the pixel to draw.</param>
        /// <param name="color">The color to set the pixel to.</param>
        public void SetPixel(Point point, LcdPixelColor color)
        {
            this.SetPixel(point.X, point.Y, color);
        }

        /// <summary>
        /// Draws an icons on the LCD screen.
        /// </summary>
        /// <param name="icon">The icon to draw.</param>
        /// <param name="X">The X coordinate of the upper left of the icon to draw.</param>
        /// <param name="Y">The Y coordinate of the upper left of the icon to draw.</param>
        public void DrawIcon(Icon icon, int X, int Y)
        {
            lcdGraphics.DrawIcon(icon, X, Y);
        }

        /// <summary>
        /// Draws an image on the LCD screen.
        /// </summary>
        /// <param name="image">The image to draw.</param>
        /// <param name="X">The X coordinate of the upper left of the image to draw.</param>
        /// <param name="Y">The Y coordinate of the upper left of the image to draw.</param>
        public void DrawImage(Image image, int X, int Y)
        {
            lcdGraphics.DrawImage(image, X, Y);
        }

        /// <summary>
        /// Draws a line on the LCD screen.
        /// </summary>
        /// <param name="X1">The X coordinate of the first point.</param>
        /// <param name="Y1">The Y coordinate of the first point.</param>
        /// <param name="X2">The X coordinate of the second point.</param>
        /// <param name="Y2">The Y coordinate of the second point.</param>
        public void DrawLine(int X1, int Y1, int X2, int Y2)
        {
            this.DrawLine(X1, Y1, X2, Y2, LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws a line on the LCD screen.
        /// </summary>
        /// <param name="startPoint">The first point of the line.</param>
        /// <param name="endPoint">The second point of the line.</param>
        public void DrawLine(Point startPoint, Point endPoint)
        {
            this.DrawLine(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws a line on the LCD screen.
        /// </summary>
        /// <param name="X1">The X coordinate of the first point.</param>
        /// <param name="Y1">The Y coordinate of the first point.</param>
        /// <param name="X2">The X coordinate of the second point.</param>
        /// <param name="Y2">The Y coordinate of the second point.</param>
        /// <param name="color">The color of the line.</param>
        public void DrawLine(int X1, int Y1, int X2, int Y2, LcdPixelColor color)
        {
            // A new pen is made on each call.
            using (Pen pen = new Pen(TranslateColor(color)))
                lcdGraphics.DrawLine(pen, X1, Y1, X2, Y2);
        }

        /// <summary>
        /// Draws a line on the LCD screen.
        /// </summary>
        /// <param name="startPoint">The first point of the line.</param>
        /// <param name="endPoint">The second point of the line.</param>
        /// <param name="color">The color of the line.</param>
        public void DrawLine(Point startPoint, Point endPoint, LcdPixelColor color)
        {
            DrawLine(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, color);
        }

        /// <summary>
        /// Draws a filled rectangle on the LCD screen.
        /// </summary>
        /// <param name="X">The X coordinate of the upper left corner.</param>
        /// <param name="Y">The Y coordinate of the upper left corner.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public void DrawFilledRectangle(int X, int Y, int width, int height)
        {
            this.DrawFilledRectangle(new Rectangle(X, Y, width, height), LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws a filled rectangle on the LCD screen.
        /// </summary>
        /// <param name="X">The X coordinate of the upper left corner.</param>
        /// <param name="Y">The Y coordinate of the upper left corner.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        /// <param name="color">The color of the rectangle.</param>
        public void DrawFilledRectangle(int X, int Y, int width, int height, LcdPixelColor color)
        {
            this.DrawFilledRectangle(new Rectangle(X, Y, width, height), color);
        }

        /// <summary>
        /// Draws a filled rectangle on the LCD screen.
        /// </summary>
        /// <param name="location">The upper left corner of the rectangle.</param>
        /// <param name="size">The size of the rectangle.</param>
        public void DrawFilledRectangle(Point location, Size size)
        {
            this.DrawFilledRectangle(new Rectangle(location, size), LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws a filled rectangle on the LCD screen.
        /// </summary>
        /// <param name="location">The upper left corner of the rectangle.</param>
        /// <param name="size">The size of the rectangle.</param>
        /// <param name="color">The color of the rectangle.</param>
        public void DrawFilledRectangle(Point location, Size size, LcdPixelColor color)
        {
            this.DrawFilledRectangle(new Rectangle(location, size), color);
        }

        /// <summary>
        /// Draws a filled rectangle on the LCD screen.
        /// </summary>
        /// <param name="rectangle">The rectangle to draw.</param>
        public void DrawFilledRectangle(Rectangle rectangle)
        {
            this.DrawFilledRectangle(rectangle, LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws a filled rectangle on the LCD screen.
        /// </summary>
        /// <param name="rectangle">The rectangle to draw.</param>
        /// <param name="color">The color of the rectangle.</param>
        public void DrawFilledRectangle(Rectangle rectangle, LcdPixelColor color)
        {
            // A new brush is made on each call.
            using (SolidBrush brush = new SolidBrush(TranslateColor(color)))
                lcdGraphics.FillRectangle(brush, rectangle);
        }

        /// <summary>
        /// Draws text on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="X">The X coordinate of the upper left corner of the text.</param>
        /// <param name="Y">The Y coordinate of the upper left corner of the text.</param>
        public void DrawText(string text, int X, int Y)
        {
            this.DrawText(text, X, Y, SystemFonts.DefaultFont, LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws text on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="point">The coordinates of the upper left corner of the text.</param>
        public void DrawText(string text, Point point)
        {
            this.DrawText(text, point.X, point.Y, SystemFonts.DefaultFont, LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws text on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="X">The X coordinate of the upper left corner of the text.</param>
        /// <param name="Y">The Y coordinate of the upper left corner of the text.</param>
        /// <param name="font">The font to use.</param>
        public void DrawText(string text, int X, int Y, Font font)
        {
            this.DrawText(text, X, Y, font, LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws text on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="point">The coordinates of the upper left corner of the text.</param>
        /// <param name="font">The font to use.</param>
        public void DrawText(string text, Point point, Font font)
        {
            this.DrawText(text, point.X, point.Y, font, LcdPixelColor.Black);
        }

        /// <summary>
        /// Draws text on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="X">The X coordinate of the upper left corner of the text.</param>
        /// <param name="Y">The Y coordinate of the upper left corner of the text.</param>
        /// <param name="color">The color of the text.</param>
        public void DrawText(string text, int X, int Y, LcdPixelColor color)
        {
            this.DrawText(text, X, Y, SystemFonts.DefaultFont, color);
        }

        /// <summary>
        /// Draws text on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="point">The coordinates of the upper left corner of the text.</param>
        /// <param name="color">The color of the text.</param>
        public void DrawText(string text, Point point, LcdPixelColor color)
        {
            this.DrawText(text, point.X, point.Y, SystemFonts.DefaultFont, color);
        }

        /// <summary>
        /// Draws text on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="X">The X coordinate of the upper left corner of the text.</param>
        /// <param name="Y">The Y coordinate of the upper left corner of the text.</param>
        /// <param name="font">The font to use.</param>
        /// <param name="color">The color of the text.</param>
        public void DrawText(string text, int X, int Y, Font font, LcdPixelColor color)
        {
            // Text is drawn with the Graphics transform, so X and Y are relative to the current
            // clip origin.
            using (SolidBrush brush = new SolidBrush(TranslateColor(color)))
                lcdGraphics.DrawString(text, font, brush, X, Y);
        }

        /// <summary>
        /// Draws text on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="point">The coordinates of the upper left corner of the text.</param>
        /// <param name="font">The font to use.</param>
        /// <param name="color">The color of the text.</param>
        public void DrawText(string text, Point point, Font font, LcdPixelColor color)
        {
            this.DrawText(text, point.X, point.Y, font, color);
        }

        /// <summary>
        /// Draws text aligned with the rectangle on the LCD screen.
        /// </summary>
        /// <param name="text">The text to draw.</param>
        /// <param name="rect">The area to draw the text in.</param>
        /// <param name="font">The font to use.</param>
        /// <param name="format">The format of the text.</param>
        /// <param name="color">The color of the text.</param>
        public void DrawText(string text, Rectangle rect, Font font, StringFormat format, LcdPixelColor color)
        {
            using (SolidBrush brush = new SolidBrush(TranslateColor(color)))
                lcdGraphics.DrawString(text, font, brush, rect, format);
        }

        /// <summary>
        /// LcdPixelColor.Off maps to white, which GetLcdScreen leaves unlit; Black maps to a lit
        /// pixel.
        /// </summary>
        private Color TranslateColor(LcdPixelColor pixelColor)
        {
            switch (pixelColor)
            {
                case LcdPixelColor.Off:
                    return Color.White;

                case LcdPixelColor.Black:
                    return Color.Black;
            }

            //Shouldn't ever get here
            return Color.White;
        }
    }
}
