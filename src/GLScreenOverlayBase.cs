/*
 * Base for overlays drawn in window pixels rather than image space. It adds no coordinate mapping,
 * so its handlers see event coordinates as the host delivers them. It offers a helper that keeps
 * points inside the canvas, sends cursor changes to the host with false, and runs Destroy before
 * handing off to the base Dispose.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvasBase;
using System.Runtime.ExceptionServices;

namespace OpenGLCanvas2DLib
{
    public abstract class GLScreenOverlayBase : GLOverlayBase
    {
        protected GLScreenOverlayBase(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
        }

        /// <summary>
        /// Clamps each axis to the range from offset to the canvas size minus offset. Example: on
        /// an 800×600 canvas with offset 5, the point (-10,700) becomes (5,595); if offset exceeds
        /// half the size, the upper bound wins.
        /// </summary>
        protected PointF ClampPointCoordsToWindow(PointF pt, float offset)
        {
            Size canvasSize = UserInteractive.CanvasSize;
            return new PointF(Math.Min(Math.Max(pt.X, offset), canvasSize.Width - offset),
                Math.Min(Math.Max(pt.Y, offset), canvasSize.Height - offset));
        }

        protected override void SetCursor(Cursor cursor)
        {
            UserInteractive.SetCursor(cursor, false);
        }

        #region IDisposable Members
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // The finally block lets the base unsubscribe the handlers even if Destroy throws.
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
    }
}
