/*
 * Native 2D OpenGL window that keeps two overlay lists and the view state used to draw them. Scene
 * overlays are drawn in image space: each frame sets an orthographic projection centred on the
 * window, scales by zoom and flips, then multiplies in the rotation matrix. That matrix is
 * constructed on the translation matrix, which is constructed on the perspective warp matrix.
 * Registering a scene overlay recomputes the bounding rectangle of all scene overlays, and that
 * reloads the translation that centres the rectangle; the rotate flags reload the rotation. Screen
 * overlays are drawn in plain window pixels, and disposing the window disposes every registered
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Windows.Forms;
using OpenGLCanvasBase;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace OpenGLCanvas2DLib
{
    #region GLNativeWindow
    internal class GLNativeWindow2D : GLNativeWindowBase
    {
        // Private variables and objects
        public static readonly Color DefaultBackgroundColor = Color.LightGray;
        /// <summary>
        /// Union of all scene overlays' rectangles; it always contains the origin because both
        /// corners start at (0,0).
        /// </summary>
        private RectangleF m_boundingRectangle;
        private bool m_hideComponentOverlays;
        List<GLSceneOverlayBase> m_sceneOverlays;
        List<GLScreenOverlayBase> m_screenOverlays;
        /// <summary>
        /// Filled member by member in the constructor without being created, so it is a value type
        /// and the RenderingSettings getter hands out a copy.
        /// </summary>
        GLRenderingSettings m_renderingSettings;
        ManagedMatrix m_perspectiveWarpMatrix;
        ManagedMatrix m_planarTranslationMatrix;
        /// <summary>
        /// The end of the matrix chain; WarpCoords, UnwarpCoords and RenderSceneOverlays read only
        /// this matrix.
        /// </summary>
        ManagedMatrix m_planarRotationMatrix;

        // Methods
        internal GLNativeWindow2D(Control parent) : base(parent)
        {
            // If setup fails, the partly built base is disposed before the exception reaches the
            // caller.
            try 
	        {
                BackgroundColor = DefaultBackgroundColor;
                // Defaults are zoom 1, orientation along +X and vector multiplier 1; the flip and
                // rotate flags keep their default false.
                m_renderingSettings.ZoomFactor = 1.0f;
                m_renderingSettings.TemplateOrientation = new PointF(1.0f, 0.0f);
                m_renderingSettings.VectorMultiplier = 1.0f;


                m_sceneOverlays = new List<GLSceneOverlayBase>();
                m_screenOverlays = new List<GLScreenOverlayBase>();
                // Initialize identity matrices
                m_perspectiveWarpMatrix = new ManagedMatrix(4);
                // Constructed on the warp matrix, and the rotation matrix below is constructed on
                // this one, forming the chain the scene is drawn through.
                m_planarTranslationMatrix = new ManagedMatrix(4, m_perspectiveWarpMatrix);
                m_planarRotationMatrix = new ManagedMatrix(4, m_planarTranslationMatrix);
	        }
	        catch
	        {
                base.Dispose(true);
                throw;
	        }
        }

        internal GLRenderingService2D RenderingService
        {
            get
            {
                // The cast relies on the base holding the object returned by
                // CreateRenderingService below.
                return (GLRenderingService2D)m_renderingService;
            }
        }

        internal RectangleF BoundingRectangle
        {
            get
            {
                return m_boundingRectangle;
            }
        }

        internal GLRenderingSettings RenderingSettings
        {
            get
            {
                return m_renderingSettings;
            }

            // Replacing the settings also reloads the rotation matrix from the new rotate flags.
            // Zoom and flips need no reload because ViewScale reads them on every frame.
            set
            {
                m_renderingSettings = value;
                UpdateRotationMatrix();
            }
        }

        /// <summary>
        /// The zoom with the flips' signs: view coordinates times this are window pixels from the
        /// window centre.
        /// </summary>
        internal PointF ViewScale
        {
            get
            {
                // Example: zoom 2 with only FlipHorizontally set gives (-2, 2), mirroring X about
                // the window centre.
                return new PointF(m_renderingSettings.ZoomFactor * (m_renderingSettings.FlipHorizontally ? -1.0f : 1.0f),
                    m_renderingSettings.ZoomFactor * (m_renderingSettings.FlipVertically ? -1.0f : 1.0f));
            }
        }

        internal PointF TemplateOrientation
        {
            get
            {
                return m_renderingSettings.TemplateOrientation;
            }

            // Stored only; no matrix is reloaded and no redraw is requested.
            set
            {
                m_renderingSettings.TemplateOrientation = value;
            }
        }

        internal float VectorMultiplier
        {
            get
            {
                return m_renderingSettings.VectorMultiplier;
            }

            set
            {
                m_renderingSettings.VectorMultiplier = value;
            }
        }

        internal bool FlipHoriz
        {
            get
            {
                return m_renderingSettings.FlipHorizontally;
            }

            set
            {
                // Takes effect on the next frame through ViewScale; no matrix depends on it.
                m_renderingSettings.FlipHorizontally = value;
            }
        }

        internal bool FlipVert
        {
            get
            {
                return m_renderingSettings.FlipVertically;
            }

            set
            {
                m_renderingSettings.FlipVertically = value;
            }
        }

        internal bool RotateL
        {
            get
            {
                return m_renderingSettings.RotateLeft;
            }

            // Each rotate setter reloads the rotation matrix, since the rotation is not read from
            // the settings while drawing.
            set
            {
                m_renderingSettings.RotateLeft = value;
                UpdateRotationMatrix();
            }
        }

        internal bool RotateR
        {
            get
            {
                return m_renderingSettings.RotateRight;
            }

            set
            {
                m_renderingSettings.RotateRight = value;
                UpdateRotationMatrix();
            }
        }

        internal bool HideLabels
        {
            get
            {
                return m_renderingSettings.HideLabels;
            }

            set
            {
                m_renderingSettings.HideLabels = value;
            }
        }

        internal bool HideComponentOverlays
        {
            get
            {
                return m_hideComponentOverlays;
            }

            set
            {
                m_hideComponentOverlays = value;
            }
        }

        /// <summary>
        /// Each overlay lands in at most one list, because the two overlay base classes are
        /// siblings; an overlay of neither kind is only flagged as registered. Registering an
        /// overlay that is already listed returns early, before any list or flag changes.
        /// </summary>
        internal void RegisterOverlay(GLOverlayBase overlay)
        {
            GLSceneOverlayBase so = overlay as GLSceneOverlayBase;
            if (so != null)
            {
                if (m_sceneOverlays.Contains(so))
                {
                    return;
                }
                m_sceneOverlays.Add(so);
                // Only scene overlays count toward the bounding rectangle, and so toward the
                // centring translation.
                UpdateBoundingRectangle();
            }
            GLScreenOverlayBase sso = overlay as GLScreenOverlayBase;
            if (sso != null)
            {
                if (m_screenOverlays.Contains(sso))
                {
                    return;
                }
                m_screenOverlays.Add(sso);
            }
            overlay.OverlayRegistered = true;
        }

        /// <summary>
        /// Walks both lists from the back, all screen overlays before any scene overlay, so the
        /// most recently registered screen overlay subscribes first. Overlays that are already
        /// subscribed ignore the call.
        /// </summary>
        internal void RegisterEvents()
        {
            for (int i = (m_screenOverlays.Count - 1); i >= 0; i--)
            {
                m_screenOverlays[i].RegisterEventHandlers();
            }
            for (int i = (m_sceneOverlays.Count - 1); i >= 0; i--)
            {
                m_sceneOverlays[i].RegisterEventHandlers();
            }
        }

        /// <summary>
        /// Loads the warp at the far end of the chain; no redraw is requested here.
        /// </summary>
        internal void SetPerspectiveMatrix(float sxx, float sxy, float syx, float syy, float tx, float ty,
            float px, float py)
        {
            m_perspectiveWarpMatrix.LoadPerspectiveWarp(sxx, sxy, syx, syy, tx, ty, px, py);
        }

        /// <summary>
        /// Example: overlays at (10,20) sized 100×50 and at (-30,0) sized 20×20 give corners
        /// (-30,0) and (110,70), so the rectangle is (-30,0,140,70).
        /// </summary>
        internal void UpdateBoundingRectangle()
        {
            PointF topLeft, botRight;
            topLeft = new PointF(0.0f, 0.0f);
            botRight = new PointF(0.0f, 0.0f);
            foreach (GLSceneOverlayBase overlay in m_sceneOverlays)
            {
                if (overlay.TopLeft.X < topLeft.X)
                {
                    topLeft.X = overlay.TopLeft.X;
                }
                if (overlay.TopLeft.Y < topLeft.Y)
                {
                    topLeft.Y = overlay.TopLeft.Y;
                }
                if ((overlay.TopLeft.X + overlay.OverlaySize.Width) > botRight.X)
                {
                    botRight.X = overlay.TopLeft.X + overlay.OverlaySize.Width;
                }
                if ((overlay.TopLeft.Y + overlay.OverlaySize.Height) > botRight.Y)
                {
                    botRight.Y = overlay.TopLeft.Y + overlay.OverlaySize.Height;
                }
            }
            m_boundingRectangle = new RectangleF(topLeft.X, topLeft.Y, Math.Abs(botRight.X - topLeft.X),
                Math.Abs(botRight.Y - topLeft.Y));
            // Update translation matrix here
            double h, w;
            // The translation is (-(X + W/2), -(Y + H/2)), which moves the rectangle's centre to
            // the origin. For (-30,0,140,70), w = -70 and h = -35, so the translation is
            // (-40,-35), the negative of the centre (40,35).
            h = - m_boundingRectangle.Height * 0.5;
            w = - m_boundingRectangle.Width * 0.5;
            m_planarTranslationMatrix.LoadTranslation((float)(w - m_boundingRectangle.X), (float)(h - m_boundingRectangle.Y));
        }

        /// <summary>
        /// Maps a point forward through the rotation matrix and the chain it is built on;
        /// UnwarpCoords applies the inverse of the same matrix.
        /// </summary>
        internal PointF WarpCoords(PointF coords)
        {
            return m_planarRotationMatrix.Transform(coords);
        }

        internal PointF UnwarpCoords(PointF coords)
        {
            return m_planarRotationMatrix.InverseTransform(coords);
        }

        #region IDisposable Members
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // On the finalizer path the overlays are left alone; each overlay has its own
            // finalizer.
            if (!disposing)
            {
                // Invoked by the GC. Do NOT destroy / dispose managed resources!
                base.Dispose(false);
            }
            else
            {
                // Invoked by user: It's okay to destroy or dispose the managed resources here
                try
                {
                    // The lists are not cleared afterward. The finally block still disposes the
                    // base if an overlay's Dispose throws, although the remaining overlays are
                    // then skipped.
                    foreach (GLSceneOverlayBase so in m_sceneOverlays)
                    {
                        if (so != null)
                        {
                            so.Dispose();
                        }
                    }
                    foreach (GLScreenOverlayBase sso in m_screenOverlays)
                    {
                        if (sso != null)
                        {
                            sso.Dispose();
                        }
                    }
                }
                finally
                {
                    base.Dispose(true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Called by the base to build the service, passing it the window's device context and
        /// m_glrc.
        /// </summary>
        protected override GLRenderingServiceBase CreateRenderingService()
        {
            return new GLRenderingService2D(HDeviceContext, m_glrc);
        }

        /// <summary>
        /// Image space: the origin at the window centre with Y down, scaled by the zoom and the
        /// flips, then the planar chain of WarpCoords; each overlay places itself at its TopLeft.
        /// </summary>
        protected override void RenderSceneOverlays()
        {
            OpenGLNative.glMatrixMode(OpenGLNative.GL_PROJECTION);
            OpenGLNative.glLoadIdentity();
            // Bottom is +Height/2 and top is -Height/2, so the origin sits at the window centre
            // with Y growing downward, one unit per pixel before scaling. On an 800×600 window, X
            // spans -400 to 400.
            OpenGLNative.glOrtho(-Width * 0.5, Width * 0.5, Height * 0.5, -Height * 0.5, -1, 1);
            OpenGLNative.glMatrixMode(OpenGLNative.GL_MODELVIEW);
            OpenGLNative.glLoadIdentity();
            PointF scale = ViewScale;
            // Matrices multiplied later act on vertices first, so a point passes through the
            // chain, then the zoom and flips, then the projection.
            OpenGLNative.glScalef(scale.X, scale.Y, 1.0f);
            Matrix4x4 chain = m_planarRotationMatrix.Matrix;
            OpenGLNative.glMultMatrixf(ref chain);
            // Depth testing is off while overlays draw and is turned back on afterward, matching
            // RenderScreenOverlays.
            OpenGLNative.glDisable(OpenGLNative.GL_DEPTH_TEST);

            foreach (GLSceneOverlayBase overlay in m_sceneOverlays)
            {
                overlay.Render();
            }

            OpenGLNative.glEnable(OpenGLNative.GL_DEPTH_TEST);
        }

        protected override void RenderScreenOverlays()
        {
            // NOTE:  Set the orthogonal projection matrix
            OpenGLNative.glMatrixMode(OpenGLNative.GL_PROJECTION);
            OpenGLNative.glLoadIdentity();
            // Maps window pixels with the origin near the top-left corner and Y growing downward.
            OpenGLNative.glOrtho(0.0001, Width, Height, 0.0001, -1, 1);
            // NOTE:  Select the modelview matrix
            OpenGLNative.glMatrixMode(OpenGLNative.GL_MODELVIEW);
            // NOTE:  Reset the modelview matrix to identity
            OpenGLNative.glLoadIdentity();
            // NOTE:  disable hidden line surface removal
            OpenGLNative.glDisable(OpenGLNative.GL_DEPTH_TEST);

            foreach (GLScreenOverlayBase overlay in m_screenOverlays)
            {
                overlay.Render();
            }

            OpenGLNative.glEnable(OpenGLNative.GL_DEPTH_TEST);
        }

        /// <summary>
        /// Only one flag on its own selects a rotation: left alone gives -90, right alone gives
        /// +90, and both or neither load identity.
        /// </summary>
        protected void UpdateRotationMatrix()
        {
            if (m_renderingSettings.RotateLeft && !m_renderingSettings.RotateRight)
            {
                m_planarRotationMatrix.LoadRotation(- 90.0f);
                return;
            }
            if (!m_renderingSettings.RotateLeft && m_renderingSettings.RotateRight)
            {
                m_planarRotationMatrix.LoadRotation(90.0f);
                return;
            }
            m_planarRotationMatrix.LoadIdentity();
        }

        /// <summary>
        /// Fixed-function OpenGL entry points from opengl32.dll; the constants are the standard
        /// OpenGL enum values for the three names.
        /// </summary>
        private static class OpenGLNative
        {
            public const uint GL_MODELVIEW = 5888;
            public const uint GL_PROJECTION = 5889;
            public const uint GL_DEPTH_TEST = 2929;

            [DllImport("opengl32.dll")]
            public static extern void glMatrixMode(uint mode);

            [DllImport("opengl32.dll")]
            public static extern void glLoadIdentity();

            [DllImport("opengl32.dll")]
            public static extern void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar);

            [DllImport("opengl32.dll")]
            public static extern void glScalef(float x, float y, float z);

            /// <summary>
            /// The Matrix4x4 is passed by reference, so the native call reads its 16 floats in
            /// place.
            /// </summary>
            [DllImport("opengl32.dll")]
            public static extern void glMultMatrixf(ref Matrix4x4 m);

            [DllImport("opengl32.dll")]
            public static extern void glDisable(uint cap);

            [DllImport("opengl32.dll")]
            public static extern void glEnable(uint cap);
        }
    }
    #endregion
}
