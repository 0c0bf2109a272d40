using System;

namespace OpenGLCanvasBase
{
    /// <summary>
    /// Keeps the device context (the X display under GLX) and the GL context that a canvas
    /// window renders with.
    /// </summary>
    public abstract class GLRenderingServiceBase
    {
        protected IntPtr m_hdc;
        protected IntPtr m_glrc;

        protected GLRenderingServiceBase(IntPtr hdc, IntPtr glrc)
        {
            m_hdc = hdc;
            m_glrc = glrc;
        }
    }
}
