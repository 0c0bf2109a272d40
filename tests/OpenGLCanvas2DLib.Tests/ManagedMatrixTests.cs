/*
 * Checks that ManagedMatrix applies the parent first, rotates in the standard direction, divides
 * by w and undoes the whole chain on inverse, using worked points.
 */
using System;
using System.Drawing;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DLib.Tests
{
    public class ManagedMatrixTests
    {
        [Fact]
        public void ChildAppliesParentFirstAndRotatesTheStandardWay()
        {
            ManagedMatrix parent = new ManagedMatrix(4);
            ManagedMatrix child = new ManagedMatrix(4, parent);
            // The parent is loaded after the child exists, so the child must see the later change:
            // (1, 0) moves to (11, 0), then a 90 degree turn gives (0, 11).
            parent.LoadTranslation(10.0f, 0.0f);
            child.LoadRotation(90.0f);
            PointF p = child.Transform(new PointF(1.0f, 0.0f));
            Assert.Equal(0.0f, p.X, 4);
            Assert.Equal(11.0f, p.Y, 4);
        }

        [Fact]
        public void PerspectiveWarpDividesAndInverseTransformUndoesTheChain()
        {
            ManagedMatrix warp = new ManagedMatrix(4);
            ManagedMatrix translation = new ManagedMatrix(4, warp);
            warp.LoadPerspectiveWarp(2.0f, 0.5f, 0.1f, 1.5f, 3.0f, -4.0f, 0.001f, 0.002f);
            // At (10, 20): w = 0.001·10 + 0.002·20 + 1 = 1.05, x = 2·10 + 0.5·20 + 3 = 33, y =
            // 0.1·10 + 1.5·20 - 4 = 27.
            Assert.Equal(33.0f / 1.05f, warp.Transform(new PointF(10.0f, 20.0f)).X, 3);
            Assert.Equal(27.0f / 1.05f, warp.Transform(new PointF(10.0f, 20.0f)).Y, 3);
            translation.LoadTranslation(-5.0f, 7.0f);
            PointF back = translation.InverseTransform(translation.Transform(new PointF(10.0f, 20.0f)));
            Assert.Equal(10.0f, back.X, 3);
            Assert.Equal(20.0f, back.Y, 3);
        }
    }
}
