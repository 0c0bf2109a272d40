/*
 * Hosts the 2D GL canvas as a Windows Forms control and forwards nearly all view state to its GL
 * window. Each view setter writes the window's value and invalidates, so the next paint draws it.
 * Mouse events are converted from client pixels to image coordinates before canvas events are
 * raised, while key events pass on unchanged. InitGL must run before any member that reaches the
 * window: until then m_window is null, and only RenderingService checks for that.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DLib
{
    /// <summary>
    /// The 2D OpenGL canvas control. InitGL() creates its GL window; overlays made on this canvas
    /// are then registered, and the control's mouse and key events reach them as canvas events,
    /// each mouse event with its point in image space.
    /// </summary>
    public class OpenGLCanvas2D : UserControl, IUserInteractive
    {
        /// <summary>
        /// Null until InitGL and again after Dispose.
        /// </summary>
        GLNativeWindow2D m_window;

        public event EventHandler<CanvasMouseEventArgs> CanvasMouseDown;
        public event EventHandler<CanvasMouseEventArgs> CanvasMouseUp;
        public event EventHandler<CanvasMouseEventArgs> CanvasMouseMove;
        public event EventHandler<CanvasMouseEventArgs> CanvasMouseClick;
        public event KeyEventHandler CanvasKeyDown;

        public OpenGLCanvas2D()
        {
            // GL draws the whole client area; without these Mono paints over it.
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Creates the GL window on this control; overlays can be created only after it.
        /// </summary>
        public void InitGL()
        {
            m_window = new GLNativeWindow2D(this);
        }

        public GLRenderingService2D RenderingService
        {
            get
            {
                // Returns null rather than throwing before InitGL, as the interface promises.
                return (m_window == null) ? null : m_window.RenderingService;
            }
        }

        public Size CanvasSize
        {
            get
            {
                // The client size, so it follows docking and resizing.
                return ClientSize;
            }
        }

        public RectangleF BoundingRectangle
        {
            get
            {
                // Like the other view members, this reads m_window directly and needs InitGL
                // first.
                return m_window.BoundingRectangle;
            }
        }

        public GLRenderingSettings RenderingSettings
        {
            get
            {
                return m_window.RenderingSettings;
            }

            set
            {
                m_window.RenderingSettings = value;
                // Invalidate only queues a paint; the new settings appear when the window's paint
                // handler next runs.
                Invalidate();
            }
        }

        public PointF TemplateOrientation
        {
            get
            {
                return m_window.TemplateOrientation;
            }

            set
            {
                m_window.TemplateOrientation = value;
                Invalidate();
            }
        }

        public float VectorMultiplier
        {
            get
            {
                return m_window.VectorMultiplier;
            }

            set
            {
                m_window.VectorMultiplier = value;
                Invalidate();
            }
        }

        public bool FlipHorizontally
        {
            get
            {
                return m_window.FlipHoriz;
            }

            set
            {
                m_window.FlipHoriz = value;
                Invalidate();
            }
        }

        public bool FlipVertically
        {
            get
            {
                return m_window.FlipVert;
            }

            set
            {
                m_window.FlipVert = value;
                Invalidate();
            }
        }

        public bool RotateLeft
        {
            get
            {
                return m_window.RotateL;
            }

            set
            {
                m_window.RotateL = value;
                Invalidate();
            }
        }

        public bool RotateRight
        {
            get
            {
                return m_window.RotateR;
            }

            set
            {
                m_window.RotateR = value;
                Invalidate();
            }
        }

        public bool HideLabels
        {
            get
            {
                return m_window.HideLabels;
            }

            set
            {
                m_window.HideLabels = value;
                Invalidate();
            }
        }

        public bool HideComponentOverlays
        {
            get
            {
                return m_window.HideComponentOverlays;
            }

            set
            {
                m_window.HideComponentOverlays = value;
                Invalidate();
            }
        }

        public void RegisterOverlay(GLOverlayBase overlay)
        {
            m_window.RegisterOverlay(overlay);
            // A repaint follows so a newly registered overlay appears without further input.
            Invalidate();
        }

        public void RegisterEvents()
        {
            m_window.RegisterEvents();
        }

        public void SetPerspectiveMatrix(float sxx, float sxy, float syx, float syy, float tx, float ty,
            float px, float py)
        {
            m_window.SetPerspectiveMatrix(sxx, sxy, syx, syy, tx, ty, px, py);
            Invalidate();
        }

        public void RefreshWindow()
        {
            Invalidate();
        }

        public void NotifyOverlayMetricsChanged()
        {
            // The bounds are recomputed before the repaint, so the next paint and
            // BoundingRectangle both see the moved or resized overlay.
            m_window.UpdateBoundingRectangle();
            Invalidate();
        }

        public void SetCursor(Cursor cursor, bool sceneOverlay)
        {
            // Requests from scene overlays and from screen overlays both set the control's own
            // cursor.
            Cursor = cursor;
        }

        /// <summary>
        /// Raises a canvas mouse event with the image point of e, the inverse of drawing: window
        /// pixels relative to the centre, divided by the zoom and the flips, then the planar chain
        /// undone.
        /// </summary>
        private void RaiseCanvasMouseEvent(EventHandler<CanvasMouseEventArgs> handler, MouseEventArgs e)
        {
            // With no subscriber the conversion is skipped entirely.
            if (handler != null)
            {
                PointF scale = m_window.ViewScale;
                // Example: client 200x100, mouse (80, 60) and ViewScale (-2, 2) give view ((80 -
                // 100) / -2, (60 - 50) / 2) = (10, 5), which UnwarpCoords then carries back
                // through the planar chain.
                PointF view = new PointF((e.X - ClientSize.Width * 0.5f) / scale.X,
                    (e.Y - ClientSize.Height * 0.5f) / scale.Y);
                handler(this, new CanvasMouseEventArgs(e, m_window.UnwarpCoords(view)));
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The base handler runs first, so the control's own MouseDown subscribers see the
            // event before the overlays.
            base.OnMouseDown(e);
            RaiseCanvasMouseEvent(CanvasMouseDown, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            RaiseCanvasMouseEvent(CanvasMouseUp, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            RaiseCanvasMouseEvent(CanvasMouseMove, e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            RaiseCanvasMouseEvent(CanvasMouseClick, e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (CanvasKeyDown != null)
            {
                // Key events carry no point, so they pass through without conversion.
                CanvasKeyDown(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The window is disposed only on explicit disposal, and nulling it lets a second
            // Dispose skip it.
            if (disposing && (m_window != null))
            {
                m_window.Dispose();
                m_window = null;
            }
            base.Dispose(disposing);
        }
    }
}
