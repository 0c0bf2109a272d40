/*
 * Shared base for canvas overlays, holding visibility, transparency and the flags that gate input.
 * The constructor requires a host with a rendering service and keeps one delegate per event, so
 * the same instances are subscribed and later removed. Private handlers filter each event by
 * visibility and the enable flags, map it through TransformIncomingMouseCoords, then call the
 * virtual hook; a mouse-up is forwarded only after a forwarded down or click. Render sets the
 * service's transparency, calls DoRender and resets the service.
 */
using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;

namespace OpenGLCanvas2DLib
{
    public abstract class GLOverlayBase : IDisposable
    {
        /// <summary>
        /// The host that supplies input events, the rendering service, the canvas size and window
        /// refreshes.
        /// </summary>
        IUserInteractive m_userInteraction;
        /// <summary>
        /// Kept between 0 and 1 by the setter; it starts at 0.
        /// </summary>
        float m_transparency;
        bool m_visible;
        bool m_overlayRegistered;
        bool m_eventsRegistered;
        bool m_autoRefresh;
        bool m_movementEnabled;
        bool m_selectionEnabled;
        /// <summary>
        /// Set when a down or click is forwarded and cleared when the matching up is forwarded.
        /// </summary>
        bool m_expectingMouseUp;
        /// <summary>
        /// Guards Destroy so it runs at most once, however many Dispose levels ask for it.
        /// </summary>
        bool m_destroyed;
        /// <summary>
        /// The delegates are kept so that subscribing and unsubscribing use the same instances.
        /// </summary>
        EventHandler<CanvasMouseEventArgs> m_onMouseDownPrivateHandler;
        EventHandler<CanvasMouseEventArgs> m_onMouseUpPrivateHandler;
        EventHandler<CanvasMouseEventArgs> m_onMouseMovePrivateHandler;
        EventHandler<CanvasMouseEventArgs> m_onMouseClickPrivateHandler;
        KeyEventHandler m_onKeyDownPrivateHandler;

        protected abstract void DoRender();
        protected abstract void Destroy();
        protected abstract void SetCursor(Cursor cursor);

        public float Transparency
        {
            get
            {
                return m_transparency;
            }

            set
            {
                // The range check comes first, so an out-of-range value throws even when an
                // overlay is not registered.
                if ((value < 0.0f) || (value > 1.0f))
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // Assigning the current value does nothing, so no refresh is triggered.
                if (m_transparency != value)
                {
                    m_transparency = value;
                    AutoRefreshWindow();
                }
            }
        }

        public bool Visible
        {
            get
            {
                return m_visible;
            }

            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    // Unlike AutoRefreshWindow, visibility is not required here, so hiding an
                    // overlay still redraws the window to remove it.
                    if (m_overlayRegistered && m_autoRefresh)
                    {
                        m_userInteraction.RefreshWindow();
                    }
                }
            }
        }

        public bool OverlayRegistered
        {
            get
            {
                return m_overlayRegistered;
            }

            // The window sets this when it registers the overlay; it gates every refresh request.
            internal set
            {
                m_overlayRegistered = value;
            }
        }

        public bool AutoRefresh
        {
            get
            {
                return m_autoRefresh;
            }

            internal set
            {
                m_autoRefresh = value;
            }
        }

        public bool MovementEnabled
        {
            get
            {
                return m_movementEnabled;
            }

            set
            {
                m_movementEnabled = value;
            }
        }

        public bool SelectionEnabled
        {
            get
            {
                return m_selectionEnabled;
            }

            set
            {
                m_selectionEnabled = value;
            }
        }

        protected GLOverlayBase(IUserInteractive userInteraction, bool autoRefresh)
        {
            // Both the host and its rendering service must exist before any overlay is built.
            if (userInteraction == null || userInteraction.RenderingService == null)
            {
                throw new InvalidOperationException("OpenGL canvas is not properly initialized!" +
                    "Please make sure that the InitGL() method of the control is called before creating overlays.");
            }
            m_userInteraction = userInteraction;
            m_visible = true;
            m_autoRefresh = autoRefresh;
            // A new overlay starts visible, movable and selectable, with transparency 0.
            m_movementEnabled = true;
            m_selectionEnabled = true;
            m_onMouseDownPrivateHandler = OnMouseDownPrivate;
            m_onMouseUpPrivateHandler = OnMouseUpPrivate;
            m_onMouseMovePrivateHandler = OnMouseMovePrivate;
            m_onMouseClickPrivateHandler = OnMouseClickPrivate;
            m_onKeyDownPrivateHandler = OnKeyDownPrivate;
        }

        protected IUserInteractive UserInteractive
        {
            get
            {
                return m_userInteraction;
            }
        }

        protected GLRenderingService2D RenderService
        {
            get
            {
                return m_userInteraction.RenderingService;
            }
        }

        /// <summary>
        /// Identity at this level; scene overlays override it to map into their own frame.
        /// </summary>
        protected virtual CanvasMouseEventArgs TransformIncomingMouseCoords(CanvasMouseEventArgs e)
        {
            return e;
        }

        /// <summary>
        /// Identity at this level; the scene overlay override maps in the opposite direction to the
        /// incoming one.
        /// </summary>
        protected virtual CanvasMouseEventArgs TransformOutgoingMouseCoords(CanvasMouseEventArgs e)
        {
            return e;
        }

        protected virtual void OnMouseDown(Object sender, CanvasMouseEventArgs e)
        { }

        protected virtual void OnMouseUp(Object sender, CanvasMouseEventArgs e)
        { }

        protected virtual void OnMouseMove(Object sender, CanvasMouseEventArgs e)
        { }

        protected virtual void OnMouseClick(Object sender, CanvasMouseEventArgs e)
        { }

        protected virtual void OnKeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        { }

        /// <summary>
        /// Refreshes only when the overlay is visible, registered and set to auto-refresh.
        /// </summary>
        protected void AutoRefreshWindow()
        {
            if (m_visible && m_overlayRegistered && m_autoRefresh)
            {
                m_userInteraction.RefreshWindow();
            }
        }

        /// <summary>
        /// Idempotent: a second call adds nothing while the flag stays set.
        /// </summary>
        internal void RegisterEventHandlers()
        {
            if (!m_eventsRegistered)
            {
                m_userInteraction.CanvasMouseDown += m_onMouseDownPrivateHandler;
                m_userInteraction.CanvasMouseUp += m_onMouseUpPrivateHandler;
                m_userInteraction.CanvasMouseMove += m_onMouseMovePrivateHandler;
                m_userInteraction.CanvasMouseClick += m_onMouseClickPrivateHandler;
                m_userInteraction.CanvasKeyDown += m_onKeyDownPrivateHandler;
                m_eventsRegistered = true;
            }
        }

        /// <summary>
        /// Removes the same delegate instances added above; does nothing if the handlers were never
        /// subscribed.
        /// </summary>
        internal void UnregisterEventHandlers()
        {
            if (m_eventsRegistered)
            {
                m_userInteraction.CanvasMouseDown -= m_onMouseDownPrivateHandler;
                m_userInteraction.CanvasMouseUp -= m_onMouseUpPrivateHandler;
                m_userInteraction.CanvasMouseMove -= m_onMouseMovePrivateHandler;
                m_userInteraction.CanvasMouseClick -= m_onMouseClickPrivateHandler;
                m_userInteraction.CanvasKeyDown -= m_onKeyDownPrivateHandler;
            }
        }

        /// <summary>
        /// A hidden overlay draws nothing and leaves the service untouched. Otherwise the service
        /// is reset after drawing, so the next overlay does not inherit this overlay's
        /// transparency.
        /// </summary>
        internal virtual void Render()
        {
            if (m_visible)
            {
                m_userInteraction.RenderingService.Transparency = m_transparency;
                DoRender();
                m_userInteraction.RenderingService.Reset();
            }
        }

        private void OnMouseDownPrivate(System.Object sender, CanvasMouseEventArgs e)
        {
            // A mouse-down needs movement enabled, while a click needs selection enabled; either
            // one arms the matching mouse-up.
            if (m_movementEnabled && m_visible)
            {
                OnMouseDown(sender, TransformIncomingMouseCoords(e));
                m_expectingMouseUp = true;
            }
        }

        private void OnMouseUpPrivate(System.Object sender, CanvasMouseEventArgs e)
        {
            // A mouse-up is not filtered by visibility or the flags, so an overlay hidden or
            // disabled after a forwarded down still receives the matching up.
            if (m_expectingMouseUp)
            {
                OnMouseUp(sender, TransformIncomingMouseCoords(e));
                m_expectingMouseUp = false;
            }
        }

        private void OnMouseMovePrivate(System.Object sender, CanvasMouseEventArgs e)
        {
            // Moves are forwarded while visible if either movement or selection is enabled.
            if (m_movementEnabled || m_selectionEnabled)
            {
                if (m_visible)
                {
                    OnMouseMove(sender, TransformIncomingMouseCoords(e));
                }
            }
        }

        private void OnMouseClickPrivate(System.Object sender, CanvasMouseEventArgs e)
        {
            if (m_selectionEnabled && m_visible)
            {
                OnMouseClick(sender, TransformIncomingMouseCoords(e));
                m_expectingMouseUp = true;
            }
        }

        private void OnKeyDownPrivate(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Key presses need only visibility; no coordinates are mapped.
            if (m_visible)
            {
                OnKeyDown(sender, e);
            }
        }

        /// <summary>
        /// Each Dispose override along the class chain asks for Destroy; only the first call runs it.
        /// </summary>
        internal void DestroyOnce()
        {
            if (!m_destroyed)
            {
                m_destroyed = true;
                Destroy();
            }
        }

        #region IDisposable Members
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches do the same work: Destroy runs once, then the event handlers are
            // unsubscribed.
            if (!disposing)
            {
                // Invoked by the GC
                DestroyOnce();
                UnregisterEventHandlers();
            }
            else
            {
                // Invoked by user: It's okay to destroy or dispose the managed resources here
                DestroyOnce();
                UnregisterEventHandlers();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running Dispose(false) after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~GLOverlayBase()
        {
            Dispose(false);
        }
        #endregion
    }
}
