using System;
using System.Drawing;
using System.Numerics;

namespace OpenGLCanvasBase
{
    /// <summary>
    /// A 4x4 homogeneous matrix acting on 2D points (x, y, 0, 1). A matrix made with a parent
    /// applies the parent first, so Transform(p) = own(parent.Transform(p)); a parent's later
    /// changes are seen by its children. Points use the row vector convention of
    /// System.Numerics, whose memory order is the one glMultMatrixf takes.
    /// </summary>
    public class ManagedMatrix
    {
        Matrix4x4 m_matrix;
        ManagedMatrix m_parent;

        /// <summary>
        /// A new matrix is the identity. Only size 4 is used.
        /// </summary>
        public ManagedMatrix(int size) : this(size, null)
        {
        }

        public ManagedMatrix(int size, ManagedMatrix parent)
        {
            m_matrix = Matrix4x4.Identity;
            m_parent = parent;
        }

        /// <summary>
        /// The whole chain, parent first.
        /// </summary>
        public Matrix4x4 Matrix
        {
            get
            {
                if (m_parent == null)
                {
                    return m_matrix;
                }
                return m_parent.Matrix * m_matrix;
            }
        }

        /// <summary>
        /// x' = (sxx x + sxy y + tx) / w, y' = (syx x + syy y + ty) / w, w = px x + py y + 1.
        /// </summary>
        public void LoadPerspectiveWarp(float sxx, float sxy, float syx, float syy, float tx, float ty, float px, float py)
        {
            m_matrix = new Matrix4x4(sxx, syx, 0.0f, px,
                sxy, syy, 0.0f, py,
                0.0f, 0.0f, 1.0f, 0.0f,
                tx, ty, 0.0f, 1.0f);
        }

        public void LoadTranslation(float x, float y)
        {
            m_matrix = Matrix4x4.CreateTranslation(x, y, 0.0f);
        }

        /// <summary>
        /// The standard rotation about the origin: (1, 0) turns towards (0, 1) for positive angles.
        /// </summary>
        public void LoadRotation(float degrees)
        {
            m_matrix = Matrix4x4.CreateRotationZ((float)(degrees * Math.PI / 180.0));
        }

        public void LoadIdentity()
        {
            m_matrix = Matrix4x4.Identity;
        }

        public PointF Transform(PointF point)
        {
            return Apply(Matrix, point);
        }

        public PointF InverseTransform(PointF point)
        {
            Matrix4x4 inverse;
            Matrix4x4.Invert(Matrix, out inverse);
            return Apply(inverse, point);
        }

        private static PointF Apply(Matrix4x4 matrix, PointF point)
        {
            Vector4 v = Vector4.Transform(new Vector4(point.X, point.Y, 0.0f, 1.0f), matrix);
            return new PointF(v.X / v.W, v.Y / v.W);
        }
    }
}
