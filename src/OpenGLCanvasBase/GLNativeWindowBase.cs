/*
 * Creates a GLX rendering context on a Windows Forms control's window and redraws through it on
 * every Paint of that control. The constructor opens the X display, picks a double-buffered RGBA
 * visual with depth, and creates the context and the subclass's rendering service before hooking
 * Paint. Each paint makes the context current, sizes the viewport, clears, lets the subclass draw
 * the scene and then the screen overlays, and swaps buffers. Dispose unhooks Paint, destroys the
 * context and closes the display.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace OpenGLCanvasBase
{
    /// <summary>
    /// OpenGL window on a parent control. The GL context is created through GLX on the control's
    /// X window (WGL is Windows' alone), and every paint of the parent renders the scene, then
    /// the screen overlays, and swaps the buffers.
    /// </summary>
    public abstract class GLNativeWindowBase : NativeWindow, IDisposable
    {
        protected GLRenderingServiceBase m_renderingService;
        protected IntPtr m_glrc;
        Control m_parent;
        IntPtr m_display;
        Color m_backgroundColor;

        protected GLNativeWindowBase(Control parent)
        {
            m_parent = parent;
            // Reading parent.Handle creates the control's window if needed; adopting it makes
            // Handle the drawable for glXMakeCurrent and glXSwapBuffers.
            AssignHandle(parent.Handle);
            m_display = GLXNative.XOpenDisplay(IntPtr.Zero);
            if (m_display == IntPtr.Zero)
            {
                throw new InvalidOperationException("The X display could not be opened.");
            }
            // RGBA, double buffering and a 16-bit depth buffer, with the list closed by None.
            int[] attributes = { GLXNative.GLX_RGBA, GLXNative.GLX_DOUBLEBUFFER,
                GLXNative.GLX_DEPTH_SIZE, 16, GLXNative.None };
            IntPtr visual = GLXNative.glXChooseVisual(m_display, GLXNative.XDefaultScreen(m_display), attributes);
            if (visual == IntPtr.Zero)
            {
                throw new InvalidOperationException("No GLX visual with RGBA, double buffer and depth.");
            }
            // A direct-rendering context that shares display lists with no other context.
            m_glrc = GLXNative.glXCreateContext(m_display, visual, IntPtr.Zero, true);
            // The visual info is needed only to create the context, so it is freed here, before
            // the check that may throw.
            GLXNative.XFree(visual);
            if (m_glrc == IntPtr.Zero)
            {
                throw new InvalidOperationException("The GLX context could not be created.");
            }
            // This virtual call runs before the derived constructor's body, so the override may
            // use m_glrc and the display but not fields the subclass sets.
            m_renderingService = CreateRenderingService();
            // Subscribed last, so no paint can render before the context and service exist, and a
            // throw above leaves Paint unhooked.
            m_parent.Paint += OnParentPaint;
        }

        public Color BackgroundColor
        {
            get
            {
                return m_backgroundColor;
            }

            set
            {
                m_backgroundColor = value;
            }
        }

        /// <summary>
        /// The X display connection that the GL context renders through.
        /// </summary>
        public IntPtr HDeviceContext
        {
            get
            {
                return m_display;
            }
        }

        public int Width
        {
            get
            {
                return m_parent.ClientSize.Width;
            }
        }

        public int Height
        {
            get
            {
                return m_parent.ClientSize.Height;
            }
        }

        protected abstract GLRenderingServiceBase CreateRenderingService();

        protected abstract void RenderSceneOverlays();

        protected abstract void RenderScreenOverlays();

        private void OnParentPaint(object sender, PaintEventArgs e)
        {
            // Made current at each paint so the GL calls below go to this window's context,
            // whatever was current before.
            GLXNative.glXMakeCurrent(m_display, Handle, m_glrc);
            // Reset on each paint so a resized control is fully covered.
            OpenGLNative.glViewport(0, 0, Width, Height);
            // Colour bytes are scaled to 0..1, e.g. LightGray's 211 becomes about 0.827.
            OpenGLNative.glClearColor(m_backgroundColor.R / 255.0f, m_backgroundColor.G / 255.0f,
                m_backgroundColor.B / 255.0f, m_backgroundColor.A / 255.0f);
            OpenGLNative.glClear(OpenGLNative.GL_COLOR_BUFFER_BIT | OpenGLNative.GL_DEPTH_BUFFER_BIT);
            // The scene goes first so screen overlays are drawn over it.
            RenderSceneOverlays();
            RenderScreenOverlays();
            // Shows the back buffer drawn above; without the swap nothing painted appears.
            GLXNative.glXSwapBuffers(m_display, Handle);
        }

        #region IDisposable Members
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The control is touched only on Dispose(); the finalizer path releases just the
                // native handles below.
                m_parent.Paint -= OnParentPaint;
                ReleaseHandle();
            }
            if (m_glrc != IntPtr.Zero)
            {
                // The context is released from being current before it is destroyed, and it goes
                // before the display it belongs to.
                GLXNative.glXMakeCurrent(m_display, IntPtr.Zero, IntPtr.Zero);
                GLXNative.glXDestroyContext(m_display, m_glrc);
                // Zeroed handles make a repeated Dispose skip them.
                m_glrc = IntPtr.Zero;
            }
            if (m_display != IntPtr.Zero)
            {
                GLXNative.XCloseDisplay(m_display);
                m_display = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~GLNativeWindowBase()
        {
            Dispose(false);
        }
        #endregion

        private static class GLXNative
        {
            public const int None = 0;
            public const int GLX_RGBA = 4;
            public const int GLX_DOUBLEBUFFER = 5;
            public const int GLX_DEPTH_SIZE = 12;

            [DllImport("libX11.so.6")]
            public static extern IntPtr XOpenDisplay(IntPtr displayName);

            [DllImport("libX11.so.6")]
            public static extern int XDefaultScreen(IntPtr display);

            [DllImport("libX11.so.6")]
            public static extern int XFree(IntPtr data);

            [DllImport("libX11.so.6")]
            public static extern int XCloseDisplay(IntPtr display);

            [DllImport("libGL.so.1")]
            public static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attributes);

            [DllImport("libGL.so.1")]
            public static extern IntPtr glXCreateContext(IntPtr display, IntPtr visual, IntPtr shareList, bool direct);

            [DllImport("libGL.so.1")]
            public static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);

            [DllImport("libGL.so.1")]
            public static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);

            [DllImport("libGL.so.1")]
            public static extern void glXDestroyContext(IntPtr display, IntPtr context);
        }

        private static class OpenGLNative
        {
            public const uint GL_DEPTH_BUFFER_BIT = 0x00000100;
            public const uint GL_COLOR_BUFFER_BIT = 0x00004000;

            [DllImport("opengl32.dll")]
            public static extern void glViewport(int x, int y, int width, int height);

            [DllImport("opengl32.dll")]
            public static extern void glClearColor(float red, float green, float blue, float alpha);

            [DllImport("opengl32.dll")]
            public static extern void glClear(uint mask);
        }
    }
}
