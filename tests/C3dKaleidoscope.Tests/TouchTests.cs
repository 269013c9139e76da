/*
 * xUnit tests drive GamePage through the shared TestHost with taps, drags, double taps and wheel
 * pinches, then read private fields by reflection to check the effect. The effects checked are
 * drift pausing, image panning, zoom and its limits, scope-type cycling, shape selection and the
 * scope vertex layouts. The constructor puts the page into an animating, image-sourced state with
 * mirrored faces before each test. GamePage settings such as zoomFactor and kaleidoscopeType are
 * static and the host is shared, so a value one test leaves behind is what the next test starts
 * from.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using WindowsPhone;
using Xunit;

namespace C3dKaleidoscope.Tests
{
    /// <summary>Gestures on GamePage, fed to TouchPanel as the host feeds the mouse and the wheel.</summary>
    public class TouchTests
    {
        /// <summary>
        /// Fixed touch point reused by several tests; unlike Center below, it never reads the page.
        /// </summary>
        static readonly Vector2 Centre = new Vector2(240, 400);
        readonly TestHost host = TestHost.Shared;
        readonly GamePage page;

        public TouchTests()
        {
            page = host.OnGamePage();
            // Setup runs inside host.Invoke, and the following Wait lets the host settle before
            // any test sends input.
            host.Invoke(() =>
            {
                page.Setup3dShapes(GamePage.Mirror3DFaces);
                GamePage.animating = true;
                GamePage.curSource = GamePage.inputSource.image;
            });
            host.Wait();
        }

        /// <summary>
        /// Center is read inside host.Invoke, while the static fields below are read directly by
        /// reflection.
        /// </summary>
        Vector2 Center => host.Invoke(() => (Vector2)TestHost.Field(page, "center"));
        static PolyObject Selected => (PolyObject)TestHost.Field(typeof(GamePage), "tappedShape");
        static PolyObject[] Shapes => (PolyObject[])TestHost.Field(typeof(GamePage), "shapes");
        static Vector3 Spin => (Vector3)TestHost.Field(typeof(GamePage), "ballRotVel");

        [Fact]
        public void TapPausesTheDriftAndAnotherResumesIt()
        {
            // A tap pauses the drift, so two reads 200 ms apart must match; a second tap must let
            // center move again.
            host.Tap(new Vector2(240, 700));
            var paused = Center;
            host.Wait(200);
            Assert.Equal(paused, Center);

            host.Tap(new Vector2(240, 700));
            host.Wait(200);
            Assert.NotEqual(paused, Center);
        }

        [Fact]
        public void DragPansTheSourceImage()
        {
            // The drift is paused first, so only the drag can change center.
            host.Tap(new Vector2(240, 700));
            var before = Center;
            host.Finger(TouchLocationState.Pressed, new Vector2(100, 600));
            for (int x = 150; x <= 300; x += 50) host.Finger(TouchLocationState.Moved, new Vector2(x, 600));
            host.Finger(TouchLocationState.Released, new Vector2(300, 600), 80);
            // A 200-pixel rightward drag is expected to lower center.X by 0.2, which is 0.001 per
            // pixel, and to leave Y unchanged.
            Assert.Equal(before.X - 0.2f, Center.X, 3);
            Assert.Equal(before.Y, Center.Y, 3);
        }

        [Fact]
        public void WheelPinchMovesTheEye()
        {
            host.Invoke(() => GamePage.zoomFactor = 3);
            host.Invoke(() => PhoneHost.Pinch(10));
            host.Wait();
            // Pinch(10) takes zoom from 3 to 2.9, which is 0.01 per wheel unit; Pinch(-10) brings
            // it back to 3.
            Assert.Equal(2.9f, GamePage.zoomFactor, 3);
            var view = host.Invoke(() => ((BasicEffect)TestHost.Field(page, "basicEffect")).View);
            // The camera Z must match a look-at from (0, 0, 2.9), showing that zoom moves the eye.
            Assert.Equal(Matrix.CreateLookAt(new Vector3(0, 0, 2.9f), Vector3.Zero, Vector3.Up).Translation.Z, view.Translation.Z, 3);

            host.Invoke(() => PhoneHost.Pinch(-10));
            host.Wait();
            Assert.Equal(3f, GamePage.zoomFactor, 3);
        }

        [Fact]
        public void ZoomStaysWithinOneAndFive()
        {
            host.Invoke(() => GamePage.zoomFactor = 1.1f);
            host.Invoke(() => PhoneHost.Pinch(40));
            host.Wait();
            // 1.1 − 40 × 0.01 = 0.7 is clamped to 1; 4.9 + 0.4 = 5.3 is clamped to 5.
            Assert.Equal(1f, GamePage.zoomFactor);

            host.Invoke(() => GamePage.zoomFactor = 4.9f);
            host.Invoke(() => PhoneHost.Pinch(-40));
            host.Wait();
            Assert.Equal(5f, GamePage.zoomFactor);
        }

        [Fact]
        public void DoubleTapOnEmptySpaceCyclesTheScopeType()
        {
            host.Invoke(() => GamePage.kaleidoscopeType = GamePage.KaleType.Kaleidoscope);
            // Select is lazy, so the three double taps run only when ToArray enumerates it, one
            // per element and in order.
            var seen = new[] { 0, 1, 2 }.Select(_ =>
            {
                host.DoubleTap(Centre);
                return GamePage.kaleidoscopeType;
            });
            Assert.Equal(new[] { GamePage.KaleType.NoBackground, GamePage.KaleType.Teleidoscope, GamePage.KaleType.Kaleidoscope }, seen.ToArray());
        }

        [Fact]
        public void ShapeIsSelectedRotatedStoppedPickedAndDeselected()
        {
            var type = GamePage.kaleidoscopeType;
            // The third shape is double-tapped at its projected screen centre; it becomes the
            // selection, growing to scale 1 while the others shrink to 0.01.
            var target = Shapes[2];
            host.DoubleTap(host.Invoke(() => OnScreen(target.Shape)));
            Assert.Same(target, Selected);
            Assert.Equal(type, GamePage.kaleidoscopeType);
            Assert.All(Shapes, s => Assert.Equal(s == target ? 1f : 0.01f, s.TargetScale));

            host.Invoke(() => GamePage.rotChangeTimer = DateTime.MaxValue);
            var spin = Spin;
            host.Finger(TouchLocationState.Pressed, Centre);
            host.Finger(TouchLocationState.Moved, Centre + new Vector2(60, 30));
            host.Finger(TouchLocationState.Released, Centre + new Vector2(60, 30), 80);
            // A drag of (+60, +30) must raise both the X and the Y spin.
            Assert.True(Spin.X > spin.X && Spin.Y > spin.Y, "a drag spins the shape");

            var animating = GamePage.animating;
            host.Wait(300);
            // A 1200 ms press keeps the selection, the animating flag and a nonzero spin.
            host.Finger(TouchLocationState.Pressed, Centre, 1200);
            host.Finger(TouchLocationState.Released, Centre, 80);
            Assert.Same(target, Selected);
            Assert.Equal(animating, GamePage.animating);
            Assert.NotEqual(Vector3.Zero, Spin);

            host.Wait(300);
            // A single tap stops the spin but keeps the shape selected; the double tap after it
            // deselects and resets every scale to 0.5.
            host.Tap(Centre);
            Assert.Equal(Vector3.Zero, Spin);
            Assert.Same(target, Selected);

            host.DoubleTap(Centre);
            Assert.Null(Selected);
            Assert.All(Shapes, s => Assert.Equal(0.5f, s.TargetScale));
        }

        [Fact]
        public void ScopesHaveTheirVerticesIndicesAndTextureCorners()
        {
            var c = new Vector2(0, 0);
            var right = new Vector2(0.75f, 0);
            // Corners of an equilateral triangle of side 0.75 with y pointing down: up ≈ (0.375,
            // −0.6495).
            var up = new Vector2(0.375f, -0.75f * (float)Math.Sqrt(3) / 2);

            host.Invoke(() => GamePage.kaleidoscopeType = GamePage.KaleType.Teleidoscope);
            host.DoubleTap(Centre);
            var (vertices, center) = host.Invoke(() => (((VertexPositionColorTexture[])TestHost.Field(page, "vertices")).ToArray(), (Vector2)TestHost.Field(page, "center")));
            var corners = new[] { c, right, (right + up) / 2 };
            // 144 = 6 × 8 × 3 vertices in groups of six, two triangles per group, using corners 0,
            // 1, 2, 1, 0, 2. Corner 2 is the midpoint of right and up.
            Assert.Equal(6 * 8 * 3, vertices.Length);
            for (int k = 0; k < vertices.Length; k++)
                Assert.InRange(Vector2.Distance(center + corners[new[] { 0, 1, 2, 1, 0, 2 }[k % 6]], vertices[k].TextureCoordinate), 0, 1e-5f);

            host.Invoke(() => GamePage.kaleidoscopeType = GamePage.KaleType.NoBackground);
            host.DoubleTap(Centre);
            var (grid, indices, middle) = host.Invoke(() => (((VertexPositionColorTexture[])TestHost.Field(page, "vertices")).ToArray(),
                (short[])TestHost.Field(page, "indices"), (Vector2)TestHost.Field(page, "center")));
            corners = new[] { c, right, up };
            // 8 × 8 grid vertices with 7 × 7 cells of two triangles, which gives 294 indices.
            Assert.Equal(64, grid.Length);
            Assert.Equal(7 * 7 * 6, indices.Length);
            Assert.All(indices, i => Assert.InRange(i, 0, 63));
            for (int k = 0; k < grid.Length; k++)
                Assert.InRange(Vector2.Distance(middle + corners[(k / 8 % 2 * 2 + k % 8) % 3], grid[k].TextureCoordinate), 0, 1e-5f);
            // One more double tap moves the type on from NoBackground.
            host.DoubleTap(Centre);
        }

        /// <summary>Where the centre of the shape is drawn.</summary>
        Vector2 OnScreen(Polyhedron shape)
        {
            var effect = (BasicEffect)TestHost.Field(page, "basicEffect");
            // Projects the shape's world-space centre through the effect's view and projection to
            // pixel coordinates. It is called inside host.Invoke.
            var p = effect.GraphicsDevice.Viewport.Project(Vector3.Transform(shape.Center, shape.World), effect.Projection, effect.View, Matrix.Identity);
            return new Vector2(p.X, p.Y);
        }
    }
}
