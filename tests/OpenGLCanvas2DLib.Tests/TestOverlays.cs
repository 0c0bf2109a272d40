/*
 * Test helpers that drive an OpenGL 2D canvas with synthetic input and record what reaches its
 * overlays. TestCanvas feeds mouse and key events into the canvas's own protected handlers. Box, a
 * scene overlay, and Marker, a screen overlay, append one labelled line per event to a list
 * supplied by the test, so several overlays sharing that list leave entries in arrival order. Both
 * draw through TestGL, which issues raw OpenGL calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DLib.Tests
{
    /// <summary>
    /// The canvas with its protected mouse and key handlers callable, as X events would call them.
    /// </summary>
    public class TestCanvas : OpenGLCanvas2D
    {
        public void SendMouseDown(int x, int y)
        {
            // Each press, release and click is reported as the left button with one click and zero
            // wheel delta.
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public void SendMouseUp(int x, int y)
        {
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public void SendMouseMove(int x, int y)
        {
            // A move carries no button and zero clicks, like a plain hover.
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }

        public void SendMouseClick(int x, int y)
        {
            OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        public void SendKeyDown(Keys key)
        {
            OnKeyDown(new KeyEventArgs(key));
        }
    }

    /// <summary>
    /// A scene overlay filling its OverlaySize with one colour; logs what reaches it.
    /// </summary>
    public class Box : GLSceneOverlayBase
    {
        /// <summary>
        /// Name that prefixes every log entry, so tests can tell overlays apart.
        /// </summary>
        string m_name;
        List<string> m_log;
        Color m_color;

        /// <summary>
        /// The log list belongs to the caller and is only appended to here. OverlaySize is set
        /// after the base constructor runs, and DoRender uses it as the far corner.
        /// </summary>
        public Box(IUserInteractive canvas, string name, List<string> log, SizeF size, Color color) : base(canvas, true)
        {
            m_name = name;
            m_log = log;
            m_color = color;
            OverlaySize = size;
        }

        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            Log("down", e);
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            Log("up", e);
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            Log("move", e);
        }

        protected override void OnMouseClick(object sender, CanvasMouseEventArgs e)
        {
            Log("click", e);
        }

        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            m_log.Add(m_name + " key " + e.KeyCode);
        }

        void Log(string what, CanvasMouseEventArgs e)
        {
            // Entries read as "name what X,Y". Coordinates keep at most two decimals and drop
            // trailing zeros, so 3 prints as 3 and 12.456 as 12.46.
            m_log.Add(string.Format("{0} {1} {2:0.##},{3:0.##}", m_name, what, e.X, e.Y));
        }

        protected override void DoRender()
        {
            // FillRectangle takes corners, not a size, so from origin 0,0 the size itself is the
            // far corner.
            TestGL.FillRectangle(m_color, 0.0f, 0.0f, OverlaySize.Width, OverlaySize.Height);
        }

        protected override void Destroy()
        {
            m_log.Add(m_name + " destroyed");
        }
    }

    /// <summary>
    /// A screen overlay filling a fixed pixel rectangle; logs what reaches it.
    /// </summary>
    public class Marker : GLScreenOverlayBase
    {
        string m_name;
        List<string> m_log;

        public Marker(IUserInteractive canvas, string name, List<string> log) : base(canvas, true)
        {
            m_name = name;
            m_log = log;
        }

        /// <summary>
        /// Exposes the protected clamping helper so tests can call it directly.
        /// </summary>
        public PointF Clamp(PointF pt, float offset)
        {
            return ClampPointCoordsToWindow(pt, offset);
        }

        public void RequestCursor(Cursor cursor)
        {
            SetCursor(cursor);
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            m_log.Add(string.Format("{0} move {1:0.##},{2:0.##}", m_name, e.X, e.Y));
        }

        protected override void DoRender()
        {
            // Corners 10,10 and 30,30 give a 20 by 20 square.
            TestGL.FillRectangle(Color.Lime, 10.0f, 10.0f, 30.0f, 30.0f);
        }

        protected override void Destroy()
        {
            m_log.Add(m_name + " destroyed");
        }
    }

    internal static class TestGL
    {
        /// <summary>
        /// OpenGL's enum value for quad primitives.
        /// </summary>
        const uint GL_QUADS = 7;

        /// <summary>
        /// Bound by library name, so these calls draw into whichever GL context is current on the
        /// calling thread.
        /// </summary>
        [DllImport("libGL.so.1")]
        static extern void glColor3ub(byte red, byte green, byte blue);

        [DllImport("libGL.so.1")]
        static extern void glBegin(uint mode);

        [DllImport("libGL.so.1")]
        static extern void glVertex2f(float x, float y);

        [DllImport("libGL.so.1")]
        static extern void glEnd();

        public static void FillRectangle(Color color, float left, float top, float right, float bottom)
        {
            // The colour is set before glBegin so every vertex of the quad takes it.
            glColor3ub(color.R, color.G, color.B);
            glBegin(GL_QUADS);
            // Vertices go round the perimeter in order, so the quad does not cross itself.
            glVertex2f(left, top);
            glVertex2f(right, top);
            glVertex2f(right, bottom);
            glVertex2f(left, bottom);
            glEnd();
        }
    }
}
