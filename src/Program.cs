/*
 * Shows a folder's .tga images one at a time in an SFML window, each scaled to fit the window with
 * its aspect ratio kept and centered. Go builds the file list from the first argument's folder. It
 * then runs a loop capped at 30 frames per second that polls the keyboard and mouse, steps the
 * index with wraparound and reloads through LoadImage. LoadImage and the resize handler both call
 * ResizeImage, which reads the current window size, so a load after a resize fits the new size.
 * The wheel handler only stores a delta, which the loop reads and clears each frame.
 */
using System;
using System.IO;
using SFML.Window;
using SFML.Graphics;

namespace rallarix
{
    class Program
    {
        const int DEFAULTWIDTH = 800;
        const int DEFAULTHEIGHT = 600;

        RenderWindow app;
        RectangleShape shape;
        /// <summary>
        /// Set by the wheel handler during DispatchEvents and zeroed at the end of each frame, so
        /// one wheel event acts for one frame only; negative means next, positive means previous.
        /// </summary>
        int mousescroll;

        static void Main(string[] args)
        {
            new Program().Go(args);
        }

        public void Go(string[] args)
        {
            // With no argument there is no file to start from, so the user is told and the program
            // returns before any window is made.
            if (args.Length <= 0)
            {
                System.Windows.Forms.MessageBox.Show("Click on .tga files to view them.\n\nNow exiting.", "Teltavel TGA viewer");
                return;
            }

            bool scroll = true;
            int currentfile;
            string[] filelist;
            // Only files in the first argument's folder that match *.tga are listed, in whatever
            // order Directory.GetFiles returns them.
            string[] tgafiles = Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(args[0])), "*.tga");

            mousescroll = 0;

            // If the full path is not found in the list, GetIndex falls back to 0.
            currentfile = GetIndex(Path.GetFullPath(args[0]), tgafiles);
            // With no .tga match in the folder the list holds just the argument, so every step
            // wraps back onto that same file.
            filelist = tgafiles.Length > 0 ? tgafiles : new[] { args[0] };
            Styles style = Styles.Close | Styles.Resize;
            app = new RenderWindow(new VideoMode(DEFAULTWIDTH, DEFAULTHEIGHT, 32), "", style);
            app.SetFramerateLimit(30);
            app.Closed += new EventHandler(app_Closed);
            app.Resized += new EventHandler<SizeEventArgs>(app_Resize);
            app.MouseWheelMoved += new EventHandler<MouseWheelEventArgs>(app_MouseWheelMoved);

            // Load the first image
            shape = LoadImage(args[0]);

            while (app.IsOpen())
            {
                #region Processing
                app.DispatchEvents();

                app.Clear(new Color(64, 64, 64));

                if (Keyboard.IsKeyPressed(Keyboard.Key.Escape))
                {
                    app_Closed(null, null);
                }

                if (Mouse.IsButtonPressed(Mouse.Button.Right))
                {
                    System.Windows.Forms.MessageBox.Show("Teltavel TGA viewer\n\nby Sam Rivera\ntgaview.example\n\nLeft/Right arrow = next picture\nLeft-click = next picture (click left side of screen to view previous image)\nESC = exit", "Teltavel TGA viewer");
                }

                bool imageprev = false;
                // Clicking exactly on the midpoint sets neither flag. The left half sets
                // imageprev, which feeds the step-back branch below.
                if (Mouse.IsButtonPressed(Mouse.Button.Left) && Mouse.GetPosition(app).X < app.Size.X / 2) { imageprev = true; }

                bool imagenext = false;
                if (Mouse.IsButtonPressed(Mouse.Button.Left) && Mouse.GetPosition(app).X > app.Size.X / 2) { imagenext = true; }

                // Checking for input
                if (Keyboard.IsKeyPressed(Keyboard.Key.Right) || imagenext || mousescroll < 0)
                {
                    // scroll works as a latch, giving one step per press instead of one step per
                    // frame while a key or button is held.
                    if (scroll == true)
                    {
                        scroll = false;
                        currentfile++;

                        // Wraparound: with 3 files, stepping forward from index 2 goes to 0.
                        if (currentfile > filelist.Length - 1)
                        {
                            currentfile = 0;
                        }
                        shape = LoadImage(filelist[currentfile]);
                    }
                }
                if (Keyboard.IsKeyPressed(Keyboard.Key.Left) || imageprev || mousescroll > 0)
                {
                    if (scroll == true)
                    {
                        scroll = false;
                        currentfile--;

                        // Stepping back from index 0 with 3 files goes to index 2.
                        if (currentfile < 0)
                        {
                            currentfile = filelist.Length - 1;
                        }                        
                        shape = LoadImage(filelist[currentfile]);
                    }
                }

                // The latch reopens only once both arrows and the left button are released; the
                // wheel is not checked here, so the next wheel event can step in the next frame.
                if (!Keyboard.IsKeyPressed(Keyboard.Key.Left) && !Keyboard.IsKeyPressed(Keyboard.Key.Right) && scroll == false && !Mouse.IsButtonPressed(Mouse.Button.Left))
                {
                    scroll = true;
                }

                mousescroll = 0;

            
                #endregion
                #region Drawing

                if (shape != null)
                {
                    app.Draw(shape);
                }

                    // Flip the screen/window
                app.Display();
                #endregion
            }
        }

        int GetIndex(string path, string[] files)
        {
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i] == path) { return i; }
            }

            return 0;
        }

        /// <summary>
        /// Any exception from the Image constructor shows the path and returns null, which the
        /// drawing step skips; the window title then keeps the previous file's name.
        /// </summary>
        RectangleShape LoadImage(string path)
        {
            Image img;
            try
            {
                img = new Image(path);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Error loading image:\n{0}", path), "Teltavel TGA viewer");
                return null;
            }
            RectangleShape shape = new RectangleShape();
            shape.Texture = new Texture(img);

            ResizeImage(shape);

            app.SetTitle(String.Format("{0}             ({1}x{2})", Path.GetFileName(path), shape.Texture.Size.X, shape.Texture.Size.Y));
            return shape;
        }

        /// <summary>
        /// Scales to the window width unless the result would be too tall. For an 800x600 window
        /// and a 400x100 texture, ratio 2 gives 800x200 at y 200. For a 100x400 texture, ratio 2
        /// gives a height of 800, which is more than 600, so ratio becomes 1.5, giving 150x600 at x
        /// 325.
        /// </summary>
        RectangleShape ResizeImage(RectangleShape shape)
        {
            float ratio = (float)app.Size.X / shape.Texture.Size.X;
            float centery;
            if (shape.Texture.Size.Y * ratio <= app.Size.Y)
            {
                // Width is bigger, so we will match window width...
                // ...and center it on the y-axis
                shape.Size = new Vector2f(shape.Texture.Size.X * ratio, shape.Texture.Size.Y * ratio);
                centery = app.Size.Y - shape.Size.Y;
                shape.Position = new Vector2f(0, centery / 2);

                return shape;
            }
            else
            {
                // Height is bigger, so we will match window height...
                // ...and center it on the x-axis
                ratio = (float)app.Size.Y / shape.Texture.Size.Y;
                shape.Size = new Vector2f(shape.Texture.Size.X * ratio, shape.Texture.Size.Y * ratio);

                float centerx = app.Size.X - shape.Size.X;
                shape.Position = new Vector2f(centerx / 2, 0);

                return shape;
            }
        }

        void app_MouseWheelMoved(object sender, MouseWheelEventArgs e)
        {
            mousescroll = e.Delta;
        }

        void app_Resize(object sender, SizeEventArgs e)
        {
            // Without a view matching the new size, SFML keeps the old view and stretches the
            // image; this view keeps one unit per pixel before ResizeImage refits the shape.
            View view = new View(new Vector2f(e.Width / 2, e.Height / 2), new Vector2f(e.Width, e.Height));
            app.SetView(view);
            if (shape != null)
            {
                shape = ResizeImage(shape);
            }
        }

        void app_Closed(object sender, EventArgs e)
        {
            app.Close();
        }
    }
}
