// Stand-in for the SFML.Net binding: only the types and members that src/Program.cs calls, each
// handed on through DllImport to Debian's CSFML 2.5 (libcsfml-graphics2.5, libcsfml-window2.5).
using System;
using System.Runtime.InteropServices;

namespace SFML
{
    /// <summary>
    /// Wraps each CSFML call the viewer needs in a class shaped like SFML.Net's, one native call
    /// per member. Unlike SFML.Net, no class here is IDisposable or ever frees its native object,
    /// and the vector types live in SFML.Window instead of SFML.System.
    /// </summary>
    static class Lib
    {
        public const string Graphics = "libcsfml-graphics.so.2.5", Window = "libcsfml-window.so.2.5";
    }
}

namespace SFML.Window
{
    public struct Vector2f
    {
        public float X, Y;
        public Vector2f(float x, float y) { X = x; Y = y; }
    }

    public struct Vector2u { public uint X, Y; }

    public struct Vector2i { public int X, Y; }

    public struct VideoMode
    {
        public uint Width, Height, BitsPerPixel;
        public VideoMode(uint width, uint height, uint bpp) { Width = width; Height = height; BitsPerPixel = bpp; }
    }

    [Flags]
    public enum Styles : uint { Resize = 2, Close = 4 }

    public class SizeEventArgs : EventArgs { public uint Width, Height; }

    public class MouseWheelEventArgs : EventArgs { public int Delta; }

    public static class Keyboard
    {
        public enum Key { Escape = 36, Left = 71, Right = 72 }

        [DllImport(Lib.Window)] static extern bool sfKeyboard_isKeyPressed(Key key);

        public static bool IsKeyPressed(Key key) { return sfKeyboard_isKeyPressed(key); }
    }

    public static class Mouse
    {
        public enum Button { Left, Right }

        [DllImport(Lib.Window)] static extern bool sfMouse_isButtonPressed(Button button);
        [DllImport(Lib.Graphics)] static extern Vector2i sfMouse_getPositionRenderWindow(IntPtr window);

        public static bool IsButtonPressed(Button button) { return sfMouse_isButtonPressed(button); }

        public static Vector2i GetPosition(SFML.Graphics.RenderWindow window) { return sfMouse_getPositionRenderWindow(window.Ptr); }
    }
}

namespace SFML.Graphics
{
    using SFML.Window;

    public struct Color
    {
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b) { R = r; G = g; B = b; A = 255; }
    }

    public class Image
    {
        internal IntPtr Ptr;

        [DllImport(Lib.Graphics)] static extern IntPtr sfImage_createFromFile(string path);

        public Image(string path)
        {
            Ptr = sfImage_createFromFile(path);
            // A failed load throws a plain Exception here, where SFML.Net throws
            // LoadingFailedException.
            if (Ptr == IntPtr.Zero) { throw new Exception("Failed to load image " + path); }
        }
    }

    public class Texture
    {
        internal IntPtr Ptr;

        [DllImport(Lib.Graphics)] static extern IntPtr sfTexture_createFromImage(IntPtr image, IntPtr area);
        [DllImport(Lib.Graphics)] static extern Vector2u sfTexture_getSize(IntPtr texture);

        /// <summary>
        /// A failed creation leaves Ptr at IntPtr.Zero with no exception, whereas SFML.Net throws
        /// LoadingFailedException.
        /// </summary>
        public Texture(Image image) { Ptr = sfTexture_createFromImage(image.Ptr, IntPtr.Zero); }

        public Vector2u Size { get { return sfTexture_getSize(Ptr); } }
    }

    public class RectangleShape
    {
        internal IntPtr Ptr = sfRectangleShape_create();
        Texture texture;
        Vector2f size;

        [DllImport(Lib.Graphics)] static extern IntPtr sfRectangleShape_create();
        [DllImport(Lib.Graphics)] static extern void sfRectangleShape_setTexture(IntPtr shape, IntPtr texture, bool resetRect);
        [DllImport(Lib.Graphics)] static extern void sfRectangleShape_setSize(IntPtr shape, Vector2f size);
        [DllImport(Lib.Graphics)] static extern void sfRectangleShape_setPosition(IntPtr shape, Vector2f position);

        public Texture Texture
        {
            get { return texture; }
            // Assigning null throws NullReferenceException here, while SFML.Net accepts null to
            // remove the texture.
            set { texture = value; sfRectangleShape_setTexture(Ptr, value.Ptr, true); }
        }

        public Vector2f Size
        {
            get { return size; }
            set { size = value; sfRectangleShape_setSize(Ptr, value); }
        }

        public Vector2f Position { set { sfRectangleShape_setPosition(Ptr, value); } }
    }

    public class View
    {
        internal IntPtr Ptr = sfView_create();

        [DllImport(Lib.Graphics)] static extern IntPtr sfView_create();
        [DllImport(Lib.Graphics)] static extern void sfView_setCenter(IntPtr view, Vector2f center);
        [DllImport(Lib.Graphics)] static extern void sfView_setSize(IntPtr view, Vector2f size);

        public View(Vector2f center, Vector2f size)
        {
            sfView_setCenter(Ptr, center);
            sfView_setSize(Ptr, size);
        }
    }

    public class RenderWindow
    {
        // sfEvent is a C union of 24 bytes; Program.cs reads the size and wheel members only.
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        struct Event { public int Type, A, B; }

        internal IntPtr Ptr;

        public event EventHandler Closed;
        public event EventHandler<SizeEventArgs> Resized;
        public event EventHandler<MouseWheelEventArgs> MouseWheelMoved;

        [DllImport(Lib.Graphics)] static extern IntPtr sfRenderWindow_create(VideoMode mode, string title, Styles style, IntPtr settings);
        [DllImport(Lib.Graphics)] static extern void sfRenderWindow_setFramerateLimit(IntPtr window, uint limit);
        [DllImport(Lib.Graphics)] static extern bool sfRenderWindow_isOpen(IntPtr window);
        [DllImport(Lib.Graphics)] static extern bool sfRenderWindow_pollEvent(IntPtr window, out Event e);
        [DllImport(Lib.Graphics)] static extern void sfRenderWindow_clear(IntPtr window, Color color);
        [DllImport(Lib.Graphics)] static extern void sfRenderWindow_drawRectangleShape(IntPtr window, IntPtr shape, IntPtr states);
        [DllImport(Lib.Graphics)] static extern void sfRenderWindow_display(IntPtr window);
        [DllImport(Lib.Graphics)] static extern Vector2u sfRenderWindow_getSize(IntPtr window);
        [DllImport(Lib.Graphics)] static extern void sfRenderWindow_setTitle(IntPtr window, string title);
        [DllImport(Lib.Graphics)] static extern void sfRenderWindow_setView(IntPtr window, IntPtr view);
        [DllImport(Lib.Graphics)] static extern void sfRenderWindow_close(IntPtr window);

        public RenderWindow(VideoMode mode, string title, Styles style) { Ptr = sfRenderWindow_create(mode, title, style, IntPtr.Zero); }

        public void SetFramerateLimit(uint limit) { sfRenderWindow_setFramerateLimit(Ptr, limit); }
        public bool IsOpen() { return sfRenderWindow_isOpen(Ptr); }
        public void Clear(Color color) { sfRenderWindow_clear(Ptr, color); }
        public void Draw(RectangleShape shape) { sfRenderWindow_drawRectangleShape(Ptr, shape.Ptr, IntPtr.Zero); }
        public void Display() { sfRenderWindow_display(Ptr); }
        public Vector2u Size { get { return sfRenderWindow_getSize(Ptr); } }
        public void SetTitle(string title) { sfRenderWindow_setTitle(Ptr, title); }
        public void SetView(View view) { sfRenderWindow_setView(Ptr, view.Ptr); }
        public void Close() { sfRenderWindow_close(Ptr); }

        // Polls CSFML's events and raises Closed (0), Resized (1) and MouseWheelMoved (7).
        public void DispatchEvents()
        {
            Event e;
            // Every other event type is read and dropped, so SFML.Net's remaining window events
            // never fire here.
            while (sfRenderWindow_pollEvent(Ptr, out e))
            {
                if (e.Type == 0 && Closed != null) { Closed(this, EventArgs.Empty); }
                if (e.Type == 1 && Resized != null) { Resized(this, new SizeEventArgs { Width = (uint)e.A, Height = (uint)e.B }); }
                if (e.Type == 7 && MouseWheelMoved != null) { MouseWheelMoved(this, new MouseWheelEventArgs { Delta = e.A }); }
            }
        }
    }
}
