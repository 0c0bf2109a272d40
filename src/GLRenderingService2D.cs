/*
 * Sets OpenGL blending for the 2D canvas. Setting Transparency turns on constant-alpha blending
 * for what is drawn afterwards, and Reset turns blending off and restores replace-style factors.
 */
using System;
using OpenGLCanvasBase;
using System.Runtime.InteropServices;

namespace OpenGLCanvas2DLib
{
    /// <summary>
    /// Rendering service of the 2D canvas. Transparency applies to what is drawn next, through
    /// constant-alpha blending (0 opaque, 1 invisible); Reset returns to opaque drawing.
    /// </summary>
    public class GLRenderingService2D : GLRenderingServiceBase
    {
        float m_transparency;

        public GLRenderingService2D(IntPtr hdc, IntPtr glrc) : base(hdc, glrc)
        {
        }

        public float Transparency
        {
            get
            {
                return m_transparency;
            }

            set
            {
                m_transparency = value;
                // Blending stays on after this setter until Reset; setting 0 keeps it enabled
                // while drawing fully opaque.
                OpenGLNative.glEnable(OpenGLNative.GL_BLEND);
                // The constant alpha is the opacity, so the result is (1 - t) source plus t
                // destination; t = 0.25 gives 0.75 of the new colour over 0.25 of what was there.
                OpenGLNative.glBlendColor(0.0f, 0.0f, 0.0f, 1.0f - value);
                OpenGLNative.glBlendFunc(OpenGLNative.GL_CONSTANT_ALPHA, OpenGLNative.GL_ONE_MINUS_CONSTANT_ALPHA);
            }
        }

        public void Reset()
        {
            m_transparency = 0.0f;
            OpenGLNative.glDisable(OpenGLNative.GL_BLEND);
            // ONE, ZERO makes the source replace the destination, the factors in force when
            // blending is off.
            OpenGLNative.glBlendFunc(OpenGLNative.GL_ONE, OpenGLNative.GL_ZERO);
        }

        private static class OpenGLNative
        {
            public const uint GL_ZERO = 0;
            public const uint GL_ONE = 1;
            public const uint GL_BLEND = 3042;
            public const uint GL_CONSTANT_ALPHA = 32771;
            public const uint GL_ONE_MINUS_CONSTANT_ALPHA = 32772;

            [DllImport("opengl32.dll")]
            public static extern void glEnable(uint cap);

            [DllImport("opengl32.dll")]
            public static extern void glDisable(uint cap);

            [DllImport("opengl32.dll")]
            public static extern void glBlendColor(float red, float green, float blue, float alpha);

            [DllImport("opengl32.dll")]
            public static extern void glBlendFunc(uint sfactor, uint dfactor);
        }
    }
}
