/*
 * Carries a canvas mouse event in one of two forms. The first is a button with a bare coordinate
 * pair; the second is built from a Windows Forms event and also keeps the window pixel point and a
 * caller-computed image-space point. X, Y and Location always return the coordinate pair. Args
 * built the first way report zero for WinX, WinY, ImgX and ImgY.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace OpenGLCanvas2DLib
{
    public class CanvasMouseEventArgs : EventArgs
    {
        MouseButtons m_button;
        float m_preferredXCoord;
        float m_preferredYCoord;
        Point m_winCoords;
        PointF m_imgCoords;

        /// <summary>
        /// Used for coordinates already mapped into another frame, such as an overlay's own; the
        /// window and image points stay at their default zero.
        /// </summary>
        public CanvasMouseEventArgs(MouseButtons button, float x, float y)
        {
            m_button = button;
            m_preferredXCoord = x;
            m_preferredYCoord = y;
        }

        /// <summary>
        /// The coordinate pair starts as the window pixel position, and imgCoords is the caller's
        /// mapping of that same point into image space.
        /// </summary>
        public CanvasMouseEventArgs(MouseEventArgs mea, PointF imgCoords)
        {
            m_button = mea.Button;
            m_preferredXCoord = mea.X;
            m_preferredYCoord = mea.Y;
            m_winCoords = mea.Location;
            m_imgCoords = imgCoords;
        }

        public MouseButtons Button
        {
            get
            {
                return m_button;
            }
        }

        public float X
        {
            get
            {
                return m_preferredXCoord;
            }
        }

        public float Y
        {
            get
            {
                return m_preferredYCoord;
            }
        }

        public PointF Location
        {
            get
            {
                return new PointF(m_preferredXCoord, m_preferredYCoord);
            }
        }

        /// <summary>
        /// Overlays read these window and image values to re-map the event; they are meaningful
        /// only for args built from a MouseEventArgs.
        /// </summary>
        internal int WinX
        {
            get
            {
                return m_winCoords.X;
            }
        }

        internal int WinY
        {
            get
            {
                return m_winCoords.Y;
            }
        }

        internal float ImgX
        {
            get
            {
                return m_imgCoords.X;
            }
        }

        internal float ImgY
        {
            get
            {
                return m_imgCoords.Y;
            }
        }
    }
}
