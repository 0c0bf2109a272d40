/*
 * Base for overlays placed in image space at TopLeft, each with its own perspective warp. Changing
 * TopLeft or OverlaySize on a registered overlay notifies the host so the window's bounding
 * rectangle can be recomputed. Incoming mouse events are mapped from image coordinates into the
 * overlay's frame by subtracting TopLeft and then inverting the warp. Rendering applies the same
 * two steps forward around the base Render. Cursor changes go to the host with true.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Numerics;
using System.Windows.Forms;
using OpenGLCanvasBase;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace OpenGLCanvas2DLib
{
    public abstract class GLSceneOverlayBase : GLOverlayBase
    {
        PointF m_topLeft;
        /// <summary>
        /// Starts at (-1,-1), converted from a Size, until a subclass sets it.
        /// </summary>
        SizeF m_overlaySize;
        ManagedMatrix m_perspectiveMatrix;

        public PointF TopLeft
        {
            get 
            {
                return m_topLeft;
            }

            set
            {
                // An equal value returns without notifying; an unregistered overlay only stores
                // the new position.
                if (m_topLeft != value)
                {
                    m_topLeft = value;
                    // Bounding rectangle must be updated
                    if (OverlayRegistered)
                    {
                        UserInteractive.NotifyOverlayMetricsChanged();
                    }
                }
            }
        }

        public SizeF OverlaySize
        {
            get
            {
                return m_overlaySize;
            }
            
            protected set
            {
                if (m_overlaySize != value)
                {
                    m_overlaySize = value;
                    // Bounding rectangle must be updated
                    if (OverlayRegistered)
                    {
                        UserInteractive.NotifyOverlayMetricsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the overlay's warp and refreshes only if the overlay is visible, registered and
        /// set to auto-refresh.
        /// </summary>
        public void SetPerspectiveWarp(float sxx, float sxy, float syx, float syy, float tx, float ty, float px, float py)
        {
            m_perspectiveMatrix.LoadPerspectiveWarp(sxx, sxy, syx, syy, tx, ty, px, py);
            AutoRefreshWindow();
        }

        public void ResetPerspectiveWarp()
        {
            // Reloads the warp with a 1,0,0,1 s diagonal and zero t and p terms.
            m_perspectiveMatrix.LoadPerspectiveWarp(1.0f, 0.0f, 0.0f, 1.0f, 0f, 0f, 0f, 0f);
            AutoRefreshWindow();
        }

        protected GLSceneOverlayBase(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
            m_topLeft = new PointF(0f, 0f);
            m_overlaySize = new Size(-1, -1);
            m_perspectiveMatrix = new ManagedMatrix(4);
        }

        /// <summary>
        /// Example: with TopLeft at (100,50), an event at image point (130,80) becomes (30,30)
        /// before the inverse warp. The result carries only the button and the mapped pair, so its
        /// window and image fields are zero.
        /// </summary>
        protected override CanvasMouseEventArgs TransformIncomingMouseCoords(CanvasMouseEventArgs e)
        {
            // Map (window) image coordinates to this overlay coordinates
            // Translate to this overlay's coordinates
            PointF o = new PointF(e.ImgX - m_topLeft.X, e.ImgY - m_topLeft.Y);
            // Inverse perspective transform
            PointF p = m_perspectiveMatrix.InverseTransform(o);
            return new CanvasMouseEventArgs(e.Button, p.X, p.Y);
        }

        /// <summary>
        /// Runs the incoming steps in reverse: the warp is applied first, then TopLeft is added
        /// back.
        /// </summary>
        protected override CanvasMouseEventArgs TransformOutgoingMouseCoords(CanvasMouseEventArgs e)
        {
            // Map from this overlay coordinates to (window) image coordinates
            // Perspective transform
            PointF p = m_perspectiveMatrix.Transform(e.Location);
            // Translate back to image coordinates
            return new CanvasMouseEventArgs(e.Button, p.X + m_topLeft.X, p.Y + m_topLeft.Y);
        }

        /// <summary>
        /// Draws in this overlay's own coordinates: the warp first, then the offset to TopLeft,
        /// the same mapping as TransformOutgoingMouseCoords.
        /// </summary>
        internal override void Render()
        {
            // Pushing and popping keeps this overlay's offset and warp from leaking into the next
            // overlay the window draws.
            OpenGLNative.glPushMatrix();
            OpenGLNative.glTranslatef(m_topLeft.X, m_topLeft.Y, 0.0f);
            Matrix4x4 warp = m_perspectiveMatrix.Matrix;
            OpenGLNative.glMultMatrixf(ref warp);
            base.Render();
            OpenGLNative.glPopMatrix();
        }

        protected override void SetCursor(Cursor cursor)
        {
            // Passes true to mark the cursor request as coming from a scene overlay; screen
            // overlays pass false.
            UserInteractive.SetCursor(cursor, true);
        }

        private void SetPerspectiveMatrix(float sxx, float sxy, float syx, float syy, float tx, float ty, float px, float py)
        {
            m_perspectiveMatrix.LoadPerspectiveWarp(sxx, sxy, syx, syy, tx, ty, px, py);
            AutoRefreshWindow();
        }

        #region IDisposable Members
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // DestroyOnce runs here first, so the base Dispose's own call finds it already done.
            // The finally block lets the base unsubscribe even if Destroy throws.
            if (!disposing)
            {
                // Invoked by the GC
                try
                {
                    DestroyOnce();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
            else
            {
                // Invoked by user: It's okay to destroy or dispose the managed resources here
                try
                {
                    DestroyOnce();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Fixed-function OpenGL entry points used only by Render.
        /// </summary>
        private static class OpenGLNative
        {
            [DllImport("opengl32.dll")]
            public static extern void glPushMatrix();

            [DllImport("opengl32.dll")]
            public static extern void glPopMatrix();

            [DllImport("opengl32.dll")]
            public static extern void glTranslatef(float x, float y, float z);

            [DllImport("opengl32.dll")]
            public static extern void glMultMatrixf(ref Matrix4x4 m);
        }
    }
}
