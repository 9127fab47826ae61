using System.Drawing;
using NineBit.LgLcd_Net;

namespace Ixnetro.LgLcdFramework
{
    /// <summary>
    /// Defines an interface for rendering to LCD Screens.
    /// </summary>
    /// <remarks>
    /// Each instance of this interface is lazy
    /// and limits the use of the underyling lib functionality to within 
    /// the scope of each instance.
    /// The primary use of this interface is drawing commands.
    /// 
    /// Most developers wont use this interface
    /// </remarks>
    public interface ILcdRender
    {
        int Width { get; }
        int Height { get; }
        bool Initialise();
        void Shutdown();
        void BeginDraw();
        void ClearScreen();
        void FillScreen(LcdPixelColor color);
        void EndDraw();
        /// <summary>
        /// The returned buffer is always the fixed 160x43 one-bit type, whatever Width and Height
        /// report.
        /// </summary>
        LgLcd.lgLcdBitmap160x43x1 GetLcdScreen();

        /// <summary>
        /// Clipping set here stays in place until ResetClip is called.
        /// </summary>
        void SetClip(Region clipRegion);
        void ResetClip();

        void SetPixel(int X, int Y);
        void SetPixel(Point point);
        void SetPixel(int X, int Y, LcdPixelColor color);
        void SetPixel(Point point, LcdPixelColor color);

        void DrawIcon(Icon icon, int X, int Y);
        void DrawImage(Image image, int X, int Y);

        void DrawLine(int X1, int Y1, int X2, int Y2);
        void DrawLine(Point startPoint, Point endPoint);
        void DrawLine(int X1, int Y1, int X2, int Y2, LcdPixelColor color);
        void DrawLine(Point startPoint, Point endPoint, LcdPixelColor color);
        
        void DrawFilledRectangle(int X, int Y, int width, int height);
        void DrawFilledRectangle(int X, int Y, int width, int height, LcdPixelColor color);
        void DrawFilledRectangle(Point location, Size size);
        void DrawFilledRectangle(Point location, Size size, LcdPixelColor color);
        void DrawFilledRectangle(Rectangle rectangle);
        void DrawFilledRectangle(Rectangle rectangle, LcdPixelColor color);
        

        /// <summary>
        /// Draws a string with the systems default font. Makes 
        /// no attempt to resize the font for larger displays
        /// and generally speaking renders badly on anything but
        /// very low resolutions.
        /// </summary>
        void DrawText(string text, int X, int Y);
        void DrawText(string text, Point point);
        void DrawText(string text, int X, int Y, Font font);
        void DrawText(string text, Point point, Font font);
        void DrawText(string text, int X, int Y, LcdPixelColor color);
        void DrawText(string text, Point point, LcdPixelColor color);
        void DrawText(string text, int X, int Y, Font font, LcdPixelColor color);
        void DrawText(string text, Point point, Font font, LcdPixelColor color);
        void DrawText(string text, Rectangle rect, Font font, StringFormat format, LcdPixelColor color);
    }

    #region Helper enums
    /// <summary>
    /// Maps pixel on hardware LCD screens to colors. LCD screens
    /// do not support RGB, they are all B&W. We dont map as the LcdColor struct
    /// as it is pointless having eight bit 0-255 values for a binary value.
    /// 
    /// Infact Black = 255 is an xxx compromise to make the framework easy to use.
    /// Technically Black should = 0 and Off should = 255. This map might be removed
    /// in the future and only the Black and White LcdPixelColor will exist.
    /// The context of where the pixel color is used will determins the default
    /// or expected color.
    /// </summary>
    public enum LcdPixelColor
    {
        /// <summary>
        /// Black is 255 so that every colour fits in a byte, which is the range a pixel takes in
        /// the 160x43 bitmap.
        /// </summary>
        Black = 255,
        /// <summary>
        /// Off and White share the value 0, so they compare equal and converting 0 back to a name
        /// cannot tell them apart.
        /// </summary>
        Off = 0x00,
        White = 0x00,
    }

    /// <summary>
    /// Priorities are used when passing shared information to the LCD screen.
    /// When multiple instances of the LCD render buffer are sent to the LCD Manager
    /// this enum is used to state how to calculate the correct buffer to pass on.
    /// </summary>
    public enum LcdPriority
    {
        /// <summary>
        /// The four SYNC members take 0 to 3 and the four ASYNC members take 4 to 7 in the same
        /// order, so each ASYNC value is its SYNC counterpart plus 4. Reordering or inserting
        /// members changes every value after it.
        /// </summary>
        SYNC_Alert,
        SYNC_Normal,
        SYNC_Background,
        SYNC_Idel_No_Show,
        ASYNC_Alert,
        ASYNC_Normal,
        ASYNC_Background,
        ASYNC_Idel_No_Show
    }

    /// <summary>
    /// States which buttons are pressed when calll back events are invoked.
    /// </summary>
    public enum LcdButton
    {
        /// <summary>
        /// These values count up rather than being bit flags, so One combined with Two gives the
        /// same value as Three.
        /// </summary>
        None = 0x00,
        One = 0x01,
        Two = 0x02,
        Three = 0x03,
        Four = 0x04
    }

    /// <summary>
    /// The event hendler for when soft buttons on the LCD manager
    /// are in the down position.
    /// </summary>
    public delegate void SoftButtonDownEventHandler(LcdButton buttons);
    /// <summary>
    /// Called with the same LcdButton values as SoftButtonDownEventHandler when soft buttons are
    /// released.
    /// </summary>
    public delegate void SoftButtonUpEventHandler(LcdButton buttons);
    #endregion
}
