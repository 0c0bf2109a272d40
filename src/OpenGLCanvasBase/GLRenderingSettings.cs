using System;
using System.Drawing;

namespace OpenGLCanvasBase
{
    /// <summary>
    /// View settings shared by the canvas window and the components it renders. A default value
    /// has zoom 0; the window sets its own start values.
    /// </summary>
    public struct GLRenderingSettings
    {
        public float ZoomFactor;
        public float VectorMultiplier;
        public PointF TemplateOrientation;
        public bool FlipHorizontally;
        public bool FlipVertically;
        public bool RotateLeft;
        public bool RotateRight;
        public bool HideLabels;
    }
}
