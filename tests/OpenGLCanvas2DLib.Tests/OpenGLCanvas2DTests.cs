/*
 * Drives the canvas as a user would. Each test gets a fresh shown form with the canvas docked and
 * InitGL done, registers Box and Marker overlays that write what reaches them into m_log, and then
 * sends synthetic input or paints and reads the screen. The asserts pin down the coordinates each
 * overlay kind receives and the order of delivery. They also cover what visibility and the
 * movement and selection switches let through, painted pixels, clamping, component rendering and
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DLib.Tests
{
    /// <summary>
    /// The canvas as a user joins it: docked in a shown 200x100 form, InitGL called.
    /// </summary>
    public class OpenGLCanvas2DTests : IDisposable
    {
        Form m_form;
        TestCanvas m_canvas;
        /// <summary>
        /// Overlays append one line per event, starting with their name, such as "box move 5,15".
        /// </summary>
        List<string> m_log = new List<string>();

        public OpenGLCanvas2DTests()
        {
            m_form = new Form();
            m_form.ClientSize = new Size(200, 100);
            m_canvas = new TestCanvas();
            m_canvas.Dock = DockStyle.Fill;
            m_form.Controls.Add(m_canvas);
            m_form.Show();
            // Pending messages are processed so the shown form has laid out the docked canvas at
            // 200x100 before InitGL.
            Application.DoEvents();
            m_canvas.InitGL();
        }

        public void Dispose()
        {
            m_form.Dispose();
        }

        /// <summary>
        /// Zoom 2, flipped horizontally, rotated left, the global matrix moving image Y by 5; a
        /// 40x20 box at (10, 0), its warp doubling X. Its own point (5, 15) is then window pixel
        /// (80, 60), and it covers the window strip x 70..110, y 0..80.
        /// </summary>
        Box RegisterWarpedScene()
        {
            Box box = new Box(m_canvas, "box", m_log, new SizeF(40.0f, 20.0f), Color.Red);
            m_canvas.RegisterOverlay(box);
            box.TopLeft = new PointF(10.0f, 0.0f);
            box.SetPerspectiveWarp(2.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 0.0f);
            GLRenderingSettings settings = m_canvas.RenderingSettings;
            settings.ZoomFactor = 2.0f;
            settings.RotateLeft = true;
            m_canvas.RenderingSettings = settings;
            m_canvas.FlipHorizontally = true;
            // Only ty is set, so the global matrix just shifts image Y by 5.
            m_canvas.SetPerspectiveMatrix(1.0f, 0.0f, 0.0f, 1.0f, 0.0f, 5.0f, 0.0f, 0.0f);
            return box;
        }

        [Fact]
        public void CreatingAnOverlayBeforeInitGLThrows()
        {
            using (TestCanvas canvas = new TestCanvas())
            {
                // This canvas never had InitGL called, so building an overlay on it throws.
                Assert.Throws<InvalidOperationException>(() => new Box(canvas, "box", m_log, SizeF.Empty, Color.Red));
            }
        }

        [Fact]
        public void BoundsFollowTopLeft()
        {
            Box box = new Box(m_canvas, "box", m_log, new SizeF(100.0f, 50.0f), Color.Red);
            m_canvas.RegisterOverlay(box);
            Assert.Equal(new RectangleF(0.0f, 0.0f, 100.0f, 50.0f), m_canvas.BoundingRectangle);
            box.TopLeft = new PointF(-10.0f, 20.0f);
            // The box now spans y 20..70, yet the expected bounds start at y 0, so they keep the
            // origin as well as covering the box.
            Assert.Equal(new RectangleF(-10.0f, 0.0f, 100.0f, 70.0f), m_canvas.BoundingRectangle);
        }

        [Fact]
        public void RegisterEventsCallsScreenOverlaysFirstLastRegisteredFirst()
        {
            m_canvas.RegisterOverlay(new Box(m_canvas, "scene1", m_log, SizeF.Empty, Color.Red));
            m_canvas.RegisterOverlay(new Box(m_canvas, "scene2", m_log, SizeF.Empty, Color.Red));
            m_canvas.RegisterOverlay(new Marker(m_canvas, "screen1", m_log));
            m_canvas.RegisterOverlay(new Marker(m_canvas, "screen2", m_log));
            m_canvas.RegisterEvents();
            // The window centre; the first word of each log line gives the delivery order.
            m_canvas.SendMouseMove(100, 50);
            Assert.Equal(new[] { "screen2", "screen1", "scene2", "scene1" },
                m_log.ConvertAll(line => line.Split(' ')[0]));
        }

        [Fact]
        public void SceneOverlayGetsItsOwnCoordinatesAndScreenOverlayWindowPixels()
        {
            RegisterWarpedScene();
            m_canvas.RegisterOverlay(new Marker(m_canvas, "marker", m_log));
            m_canvas.RegisterEvents();
            m_canvas.SendMouseMove(80, 60);
            // The marker gets raw window pixels and is logged first; the box gets the image point
            // carried back through the global matrix, its position and its warp.
            Assert.Equal(new[] { "marker move 80,60", "box move 5,15" }, m_log);
        }

        [Fact]
        public void VisibleMovementAndSelectionDecideWhatReachesAnOverlay()
        {
            Box box = new Box(m_canvas, "box", m_log, new SizeF(200.0f, 100.0f), Color.Red);
            m_canvas.RegisterOverlay(box);
            m_canvas.RegisterEvents();
            box.MovementEnabled = false;
            // With movement off, the expected log has nothing from this down and up, while the
            // move, the click and the later up are logged.
            m_canvas.SendMouseDown(100, 50);
            m_canvas.SendMouseUp(100, 50);
            m_canvas.SendMouseMove(100, 50);
            m_canvas.SendMouseClick(100, 50);
            m_canvas.SendMouseUp(100, 50);
            box.SelectionEnabled = false;
            m_canvas.SendMouseMove(100, 50);
            m_canvas.SendMouseClick(100, 50);
            box.MovementEnabled = true;
            box.Visible = false;
            // While invisible the box gets neither the down nor key A; once visible again, key B
            // arrives.
            m_canvas.SendMouseDown(100, 50);
            m_canvas.SendKeyDown(Keys.A);
            box.Visible = true;
            m_canvas.SendKeyDown(Keys.B);
            Assert.Equal(new[] { "box move 100,50", "box click 100,50", "box up 100,50", "box key B" }, m_log);
        }

        /// <summary>
        /// What the screen shows of the canvas after a paint.
        /// </summary>
        Bitmap PaintAndCapture()
        {
            // Refresh paints synchronously, so the screen holds the new frame before it is copied.
            m_canvas.Refresh();
            Bitmap shot = new Bitmap(m_canvas.ClientSize.Width, m_canvas.ClientSize.Height);
            using (Graphics graphics = Graphics.FromImage(shot))
            {
                // CopyFromScreen reads the visible screen, so the shown form must be uncovered for
                // these pixels to be the canvas's.
                graphics.CopyFromScreen(m_canvas.PointToScreen(Point.Empty), Point.Empty, shot.Size);
            }
            return shot;
        }

        [Fact]
        public void PaintShowsBackgroundSceneWhereTheMouseMapsAndTransparentScreenOverlay()
        {
            Box box = RegisterWarpedScene();
            Marker marker = new Marker(m_canvas, "marker", m_log);
            marker.Transparency = 0.5f;
            m_canvas.RegisterOverlay(marker);
            using (Bitmap shot = PaintAndCapture())
            {
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(80, 60).ToArgb());
                // Both points fall outside the box's strip x 70..110, y 0..80 and show the
                // background.
                Assert.Equal(Color.LightGray.ToArgb(), shot.GetPixel(120, 60).ToArgb());
                Assert.Equal(Color.LightGray.ToArgb(), shot.GetPixel(80, 90).ToArgb());
                Color blend = shot.GetPixel(20, 20);
                // At transparency 0.5 each channel is the mean of marker and background. Over
                // LightGray's 211, these ranges fit a marker red near 0, giving (0 + 211) / 2 ≈
                // 105, and a marker green near 255, giving (255 + 211) / 2 = 233.
                Assert.InRange(blend.R, 104, 107);
                Assert.InRange(blend.G, 232, 234);
            }
            box.Visible = false;
            using (Bitmap shot = PaintAndCapture())
            {
                Assert.Equal(Color.LightGray.ToArgb(), shot.GetPixel(80, 60).ToArgb());
            }
        }

        [Fact]
        public void ScreenOverlayClampsToTheWindowAndSetsTheCursor()
        {
            Marker marker = new Marker(m_canvas, "marker", m_log);
            // In the 200x100 canvas with margin 5, x 250 is pulled to 200 - 5 = 195 and y -3 up to
            // 5.
            Assert.Equal(new PointF(195.0f, 5.0f), marker.Clamp(new PointF(250.0f, -3.0f), 5.0f));
            marker.RequestCursor(Cursors.Hand);
            Assert.Equal(Cursors.Hand, m_canvas.Cursor);
        }

        [Fact]
        public void ComponentRendersWithTheCanvasSettingsAndService()
        {
            m_canvas.HideLabels = true;
            Component component = new Component();
            component.Render(m_canvas.RenderingSettings, m_canvas.RenderingService);
            // The settings reach DoRender as the canvas returns them, so HideLabels set on the
            // canvas arrives there.
            Assert.True(component.Settings.HideLabels);
            Assert.Same(m_canvas.RenderingService, component.Service);
        }

        [Fact]
        public void DisposingTheCanvasDisposesItsOverlays()
        {
            m_canvas.RegisterOverlay(new Box(m_canvas, "box", m_log, SizeF.Empty, Color.Red));
            m_canvas.RegisterOverlay(new Marker(m_canvas, "marker", m_log));
            m_canvas.RegisterEvents();
            m_form.Dispose();
            // After disposal no move is logged; each overlay logs only its Destroy, in the order
            // they were registered.
            m_canvas.SendMouseMove(100, 50);
            Assert.Equal(new[] { "box destroyed", "marker destroyed" }, m_log);
        }

        class Component : GLComponentBase
        {
            public GLRenderingSettings Settings;
            public GLRenderingService2D Service;

            protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService,
                ManagedShader activeShader)
            {
                Settings = renderingSettings;
                Service = renderService;
            }
        }
    }
}
