using System;
using System.Drawing;
using System.Windows.Forms;

namespace OpenGLCanvas2DLib
{
    /// <summary>
    /// What an overlay needs from the canvas it lives on: the rendering service, window refreshes,
    /// cursor requests, the canvas size and the canvas mouse and key events.
    /// </summary>
    public interface IUserInteractive
    {
        /// <summary>
        /// Null until the canvas has created its GL context.
        /// </summary>
        GLRenderingService2D RenderingService { get; }

        Size CanvasSize { get; }

        event EventHandler<CanvasMouseEventArgs> CanvasMouseDown;
        event EventHandler<CanvasMouseEventArgs> CanvasMouseUp;
        event EventHandler<CanvasMouseEventArgs> CanvasMouseMove;
        event EventHandler<CanvasMouseEventArgs> CanvasMouseClick;
        event KeyEventHandler CanvasKeyDown;

        void RefreshWindow();

        /// <summary>
        /// Called when a scene overlay's position or size changed, so the scene bounds follow.
        /// </summary>
        void NotifyOverlayMetricsChanged();

        /// <summary>
        /// sceneOverlay is true for requests from scene overlays, false for screen overlays.
        /// </summary>
        void SetCursor(Cursor cursor, bool sceneOverlay);
    }
}
