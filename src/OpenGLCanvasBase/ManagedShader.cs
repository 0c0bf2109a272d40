using System;

namespace OpenGLCanvasBase
{
    /// <summary>
    /// A shader program handed through to components; the 2D library passes it on without using
    /// any of its members.
    /// </summary>
    public class ManagedShader
    {
    }
}
