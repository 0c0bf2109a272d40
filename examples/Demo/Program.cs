/*
 * Runs a Windows Forms demo of the 2D canvas. On load the form creates the canvas's GL window,
 * registers two overlays and then hooks up the canvas events. One overlay is a rectangle that is
 * hit-tested and dragged in its own coordinates. The other is a marker that follows the mouse in
 * window pixels and is clamped inside the window. Both draw through the small OpenGL helper at the
 * end.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using OpenGLCanvas2DLib;

namespace Demo
{
    /// <summary>
    /// A form with the canvas docked in it: a blue rectangle in image space that the mouse drags,
    /// and a red marker in window pixels that follows the mouse.
    /// </summary>
    public class DemoForm : Form
    {
        OpenGLCanvas2D m_canvas;

        public DemoForm()
        {
            Text = "OpenGLCanvas2D demo";
            ClientSize = new Size(640, 480);
            m_canvas = new OpenGLCanvas2D();
            m_canvas.Dock = DockStyle.Fill;
            Controls.Add(m_canvas);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The GL window must exist before any overlay is built on this canvas; building one
            // earlier throws InvalidOperationException.
            m_canvas.InitGL();
            m_canvas.RegisterOverlay(new RectangleOverlay(m_canvas));
            m_canvas.RegisterOverlay(new MarkerOverlay(m_canvas));
            // Comes only after both overlays are registered, following the canvas's order of
            // InitGL, registration, then events.
            m_canvas.RegisterEvents();
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new DemoForm());
        }
    }

    /// <summary>
    /// A rectangle dragged by the mouse; its events arrive in its own coordinates.
    /// </summary>
    public class RectangleOverlay : GLSceneOverlayBase
    {
        bool m_dragging;
        PointF m_grab;

        public RectangleOverlay(IUserInteractive canvas) : base(canvas, true)
        {
            OverlaySize = new SizeF(200.0f, 120.0f);
        }

        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            // In its own coordinates the rectangle spans 0..Width by 0..Height, so the hit test
            // needs no position; a press outside leaves m_dragging false.
            m_dragging = (e.X >= 0.0f) && (e.Y >= 0.0f) && (e.X <= OverlaySize.Width) && (e.Y <= OverlaySize.Height);
            m_grab = e.Location;
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            if (m_dragging)
            {
                // Adds how far the mouse moved from the grab point, e.g. grab (50, 30) and a move
                // at (55, 32) shift TopLeft by (5, 2); with no warp, the grab point then lies
                // under the cursor again, so m_grab stays.
                TopLeft = new PointF(TopLeft.X + e.X - m_grab.X, TopLeft.Y + e.Y - m_grab.Y);
            }
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            m_dragging = false;
        }

        protected override void DoRender()
        {
            DemoGL.glColor3f(0.2f, 0.4f, 0.8f);
            // DrawRectangle takes corners, so width and height serve as right and bottom only
            // because left and top are 0.
            DemoGL.DrawRectangle(0.0f, 0.0f, OverlaySize.Width, OverlaySize.Height);
        }

        protected override void Destroy()
        {
        }
    }

    /// <summary>
    /// A marker at the last mouse position, kept inside the window.
    /// </summary>
    public class MarkerOverlay : GLScreenOverlayBase
    {
        const float HalfSize = 6.0f;
        PointF m_position;

        public MarkerOverlay(IUserInteractive canvas) : base(canvas, true)
        {
            // Clamping the origin with the half size starts the marker at (6, 6), its whole square
            // inside the window.
            m_position = ClampPointCoordsToWindow(PointF.Empty, HalfSize);
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            m_position = ClampPointCoordsToWindow(e.Location, HalfSize);
            AutoRefreshWindow();
        }

        protected override void DoRender()
        {
            DemoGL.glColor3f(0.9f, 0.1f, 0.1f);
            // Left, top, right and bottom around the position give a 12-pixel square centred on
            // the mouse.
            DemoGL.DrawRectangle(m_position.X - HalfSize, m_position.Y - HalfSize, m_position.X + HalfSize, m_position.Y + HalfSize);
        }

        protected override void Destroy()
        {
        }
    }

    internal static class DemoGL
    {
        const uint GL_QUADS = 7;

        [DllImport("opengl32.dll")]
        public static extern void glColor3f(float red, float green, float blue);

        [DllImport("opengl32.dll")]
        static extern void glBegin(uint mode);

        [DllImport("opengl32.dll")]
        static extern void glVertex2f(float x, float y);

        [DllImport("opengl32.dll")]
        static extern void glEnd();

        public static void DrawRectangle(float left, float top, float right, float bottom)
        {
            // Vertices go around the rectangle in order, so the quad's edges don't cross.
            glBegin(GL_QUADS);
            glVertex2f(left, top);
            glVertex2f(right, top);
            glVertex2f(right, bottom);
            glVertex2f(left, bottom);
            glEnd();
        }
    }
}
