/*
 * Tests the viewer end to end on a live X display. Each test writes single-colour .tga files into
 * its own temporary folder and launches the viewer on one of them. It then asserts on the window
 * title and on single sampled pixels. Start keeps the launched process in viewer, and Dispose
 * kills it before deleting the folder. Every probe goes through Wait, so a slow viewer only fails
 * an assertion after about 10 s.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace rallarix.Tests
{
    // Each test starts the built viewer under mono on the test command's display, drives it with
    // xdotool and reads its title and the pixels of a screenshot.
    public class ViewerTests : IDisposable
    {
        /// <summary>
        /// An anchored xdotool name pattern, matching only a window whose whole title is this text:
        /// the usage, about and error boxes.
        /// </summary>
        const string Box = "^Teltavel TGA viewer$";
        /// <summary>
        /// Written in the same form that import prints with -depth 8, so it can be compared to
        /// Pixel's result as a string.
        /// </summary>
        const string Grey = "64,64,64";
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("rallarix").FullName;
        /// <summary>
        /// Maps each written path to its colour as "r,g,b", ready to pass to Pixel.
        /// </summary>
        readonly Dictionary<string, string> colours = new Dictionary<string, string>();
        Process viewer;

        public void Dispose()
        {
            // A window left by this viewer would be found by the next test.
            viewer?.Kill();
            viewer?.WaitForExit();
            Directory.Delete(dir, true);
        }

        // An uncompressed 24-bit .tga of one colour: an 18-byte header, then BGR pixels.
        string Tga(string name, int w, int h, byte r, byte g, byte b)
        {
            var data = new byte[18 + w * h * 3];
            // Byte 2 = 2 marks uncompressed true-colour, 12–15 hold width and height
            // little-endian, 16 is bits per pixel; for w = 1600, data[12] = 64 and data[13] = 6.
            data[2] = 2; data[12] = (byte)w; data[13] = (byte)(w >> 8); data[14] = (byte)h; data[15] = (byte)(h >> 8); data[16] = 24;
            // Pixels are stored blue, green, red.
            for (int i = 18; i < data.Length; i += 3) { data[i] = b; data[i + 1] = g; data[i + 2] = r; }
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            colours[path] = $"{r},{g},{b}";
            return path;
        }

        // Three 400x400 pictures, in the order the viewer steps through them.
        string[] Three()
        {
            Tga("a.tga", 400, 400, 255, 0, 0); Tga("b.tga", 400, 400, 0, 255, 0); Tga("c.tga", 400, 400, 0, 0, 255);
            // Returns full paths; tests index them as files[0..2] and expect the viewer to step in
            // that order.
            return Directory.GetFiles(dir, "*.tga");
        }

        static string Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true });
            // Reading all output before WaitForExit keeps a full pipe from stalling the child;
            // Trim drops the trailing newline.
            string output = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return output;
        }

        // Polls until done(get()) or 10 s pass, and returns what get() gave last.
        static string Wait(Func<string> get, Func<string, bool> done)
        {
            string value = get();
            // At most 100 retries 100 ms apart, roughly 10 s plus the probes' own time.
            for (int i = 0; i < 100 && !done(value); i++) { Thread.Sleep(100); value = get(); }
            return value;
        }

        static string Find(string name)
        {
            // xdotool prints nothing when no window matches, so the first line stays empty and
            // Wait retries.
            string id = Wait(() => Run("xdotool", $"search --onlyvisible --name \"{name}\"").Split('\n')[0], v => v != "");
            Assert.NotEqual("", id);
            return id;
        }

        string Start(string path)
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/rallarix.exe");
            // Running in dir lets a bare file name, as StepsToNextAndWraps passes, resolve to the
            // picture.
            viewer = Process.Start(new ProcessStartInfo("mono", path == null ? new[] { exe } : new[] { exe, path }) { WorkingDirectory = dir });
            return Find(path == null ? Box : Path.GetFileName(path));
        }

        // The viewer reads the keys and buttons each frame and steps again only a frame after they are up.
        static void Hold(string down, string up)
        {
            Run("xdotool", down);
            Thread.Sleep(300);
            Run("xdotool", up);
            Thread.Sleep(300);
        }

        static void Title(string w, string expected) => Assert.Equal(expected, Wait(() => Run("xdotool", "getwindowname " + w), v => v == expected));

        static string Shown(string path) => Path.GetFileName(path) + "             (400x400)";

        // import waits for a click, with the screen grabbed, when the window is gone; timeout ends it.
        static void Pixel(string w, int x, int y, string expected) => Assert.Equal(expected, Wait(() => Run("timeout", $"5 import -window {w} -crop 1x1+{x}+{y} -depth 8 txt:-").Split('(', ')')[1], v => v == expected));

        [Fact]
        public void NoFileShowsUsageAndExits()
        {
            string box = Start(null);
            Run("xdotool", $"windowfocus --sync {box} key Return");
            Assert.True(viewer.WaitForExit(10000));
        }

        [Fact]
        public void OpensPictureFittedCentredAndTitled()
        {
            string w = Start(Tga("a.tga", 1600, 400, 255, 0, 0));
            Title(w, "a.tga             (1600x400)");
            Pixel(w, 400, 300, "255,0,0");
            // The picture is far wider than tall, so row 100 is expected to lie outside it.
            Pixel(w, 400, 100, Grey);
        }

        [Fact]
        public void StepsToNextAndWraps()
        {
            string[] files = Three();
            string w = Start(Path.GetFileName(files[1]));
            Hold("keydown Right", "keyup Right");
            Title(w, Shown(files[2]));
            // A left click at x = 600, right of centre, is expected to step forward, wrapping from
            // the last file to the first.
            Hold($"mousemove --window {w} 600 300 mousedown 1", "mouseup 1");
            Title(w, Shown(files[0]));
            Pixel(w, 400, 300, colours[files[0]]);
            Pixel(w, 50, 300, Grey);
            // X button 5 is wheel down, expected to step forward; button 4 in the next test steps
            // back.
            Run("xdotool", "click 5");
            Title(w, Shown(files[1]));
        }

        [Fact]
        public void StepsToPreviousAndWraps()
        {
            string[] files = Three();
            string w = Start(files[0]);
            Hold("keydown Left", "keyup Left");
            Title(w, Shown(files[2]));
            // A left click at x = 200, left of centre, is expected to step back.
            Hold($"mousemove --window {w} 200 300 mousedown 1", "mouseup 1");
            Title(w, Shown(files[1]));
            Run("xdotool", "click 4");
            Title(w, Shown(files[0]));
        }

        [Fact]
        public void ResizeFitsPictureAgain()
        {
            string w = Start(Tga("a.tga", 1600, 400, 255, 0, 0));
            Run("xdotool", $"windowsize {w} 400 600");
            // Fitted to 400 wide, the 1600x400 picture becomes 400x100, centred near row 300, so
            // row 240 is grey.
            Pixel(w, 300, 240, Grey);
            Pixel(w, 300, 300, "255,0,0");
        }

        [Fact]
        public void RightClickShowsAboutBox()
        {
            string w = Start(Tga("a.tga", 40, 30, 255, 0, 0));
            Hold($"mousemove --window {w} 400 300 mousedown 3", "mouseup 3");
            Find(Box);
        }

        [Fact]
        public void EscapeEnds()
        {
            Start(Tga("a.tga", 40, 30, 255, 0, 0));
            Hold("keydown Escape", "keyup Escape");
            Assert.True(viewer.WaitForExit(10000));
            Assert.Equal(0, viewer.ExitCode);
        }

        [Fact]
        public void BrokenPictureShowsErrorAndSteppingGoesOn()
        {
            string[] files = Three();
            // Overwriting b.tga with text makes it fail to load.
            File.WriteAllText(files[1], "not a picture");
            string w = Start(files[0]);
            Hold("keydown Right", "keyup Right");
            Run("xdotool", $"windowfocus --sync {Find(Box)} key Return");
            Pixel(w, 400, 300, Grey);
            // Read once, not waited for: the title should already show the first file again.
            Assert.Equal(Shown(files[0]), Run("xdotool", "getwindowname " + w));
            Hold("keydown Right", "keyup Right");
            Title(w, Shown(files[2]));
        }
    }
}
