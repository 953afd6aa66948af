using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DotNetProcessing.Common
{
    /// <summary>
    /// The control a sketch draws on, through an off-screen bitmap that paints it. Each compiled
    /// sketch derives from it; the sketch's own setup(), draw() and mousePressed() are found by
    /// name, so the sketch text needs no override.
    /// </summary>
    public class Canvas : UserControl
    {
        public int width, height, mouseX, mouseY;

        static Random generator = new Random();

        Bitmap bitmap;
        Graphics graphics;
        Pen pen = new Pen(Color.Black);
        SolidBrush brush = new SolidBrush(Color.White);
        bool doFill = true;
        bool doStroke = true;
        Timer timer;

        public Canvas()
        {
            DoubleBuffered = true;
            size(100, 100);
        }

        /// <summary>
        /// Shows the sketch in a window titled with its class name, its client area the size that
        /// the sketch's setup chose, and returns when the window closes.
        /// </summary>
        public static void Run(Canvas sketch)
        {
            Form form = new Form();
            form.Text = sketch.GetType().Name;
            sketch.Start();
            form.ClientSize = sketch.Size;
            form.Controls.Add(sketch);
            form.ShowDialog();
            form.Dispose();
            // Lets the closed window go at once when the sketch runs in an AppDomain of its own.
            Application.DoEvents();
        }

        /// <summary>
        /// Runs setup() once, then draw() about 60 times a second.
        /// </summary>
        void Start()
        {
            if (timer != null) return;
            Call("setup");
            timer = new Timer();
            timer.Interval = 1000 / 60;
            timer.Tick += delegate { Call("draw"); Invalidate(); };
            timer.Start();
            Disposed += delegate { timer.Dispose(); };
        }

        void Call(string name)
        {
            MethodInfo method = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null) method.Invoke(this, null);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(bitmap, 0, 0);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mouseX = e.X;
            mouseY = e.Y;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mouseX = e.X;
            mouseY = e.Y;
            Call("mousePressed");
        }

        public void size(int w, int h)
        {
            bitmap = new Bitmap(w, h);
            graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.FromArgb(204, 204, 204));
            width = w;
            height = h;
            ClientSize = new Size(w, h);
        }

        public void background(float gray) { background(gray, gray, gray); }
        public void background(float r, float g, float b) { graphics.Clear(ToColor(r, g, b)); }
        public void fill(float gray) { fill(gray, gray, gray); }
        public void fill(float r, float g, float b) { brush.Color = ToColor(r, g, b); doFill = true; }
        public void noFill() { doFill = false; }
        public void stroke(float gray) { stroke(gray, gray, gray); }
        public void stroke(float r, float g, float b) { pen.Color = ToColor(r, g, b); doStroke = true; }
        public void noStroke() { doStroke = false; }

        public void line(float x1, float y1, float x2, float y2)
        {
            if (doStroke) graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        /// <summary>x, y is the top-left corner.</summary>
        public void rect(float x, float y, float w, float h)
        {
            if (doFill) graphics.FillRectangle(brush, x, y, w, h);
            if (doStroke) graphics.DrawRectangle(pen, x, y, w, h);
        }

        /// <summary>x, y is the centre.</summary>
        public void ellipse(float x, float y, float w, float h)
        {
            if (doFill) graphics.FillEllipse(brush, x - w / 2, y - h / 2, w, h);
            if (doStroke) graphics.DrawEllipse(pen, x - w / 2, y - h / 2, w, h);
        }

        public void point(float x, float y)
        {
            if (doStroke) using (Brush dot = new SolidBrush(pen.Color)) graphics.FillRectangle(dot, x, y, 1, 1);
        }

        public static float random(float high) { return random(0, high); }
        public static float random(float low, float high) { return low + (float)generator.NextDouble() * (high - low); }
        public static void println(object value) { Console.WriteLine(value); }

        /// <summary>Channels run from 0 to 255; values outside are clamped.</summary>
        static Color ToColor(float r, float g, float b)
        {
            return Color.FromArgb(Channel(r), Channel(g), Channel(b));
        }

        static int Channel(float value)
        {
            return (int)Math.Max(0, Math.Min(255, value));
        }
    }
}
