/*
 * Checks polyhedron geometry and hit testing on the host's thread, where the graphics device
 * lives; Cube builds the cube from the Polyhedra tables, either centred or not.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace C3dKaleidoscope.Tests
{
    public class ShapeTests
    {
        readonly TestHost host = TestHost.Shared;

        Polyhedron Cube(bool centred) =>
            new Polyhedron("Cube", Polyhedra.CubeCorners, Polyhedra.CubeFaces, Polyhedra.CubeFaceDir, Color.Blue, host.GraphicsDevice, centred);

        [Fact]
        public void FacesAreFannedFromTheirCentresAndCentredOnesSplitAgain()
        {
            host.Invoke(() =>
            {
                // Each face is fanned into one triangle per edge: a cube gives 6 faces x 4 edges x
                // 3 vertices = 72, a centred cube doubles that to 144, and a tetrahedron gives 4 x
                // 3 x 3 = 36.
                Assert.Equal(6 * 4 * 3, Cube(false).vertices.Length);
                Assert.Equal(6 * 4 * 6, Cube(true).vertices.Length);
                Assert.Equal(4 * 3 * 3, new Polyhedron("Tetrahedron", Polyhedra.TetrahedronCorners, Polyhedra.TetrahedronFaces,
                    Polyhedra.TetrahedronFaceDir, Color.Red, host.GraphicsDevice, false).vertices.Length);
            });
        }

        [Fact]
        public void PickingHitsTheShapeUnderThePointAndMissesBeside()
        {
            host.Invoke(() =>
            {
                var shape = new PolyObject { Shape = Cube(false) };
                shape.Shape.World = Matrix.CreateScale(shape.Scale);
                // The camera sits at z = 4 looking at the origin, with the aspect of the 480x800
                // screen.
                var effect = new BasicEffect(host.GraphicsDevice)
                {
                    View = Matrix.CreateLookAt(new Vector3(0, 0, 4), Vector3.Zero, Vector3.Up),
                    Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 480f / 800, 0.1f, 500)
                };

                // (250, 390) lies near the screen centre (240, 400), so it hits the cube; the
                // corner (20, 20) misses, and there FindIntersectingVert returns null.
                Assert.True(shape.CheckSelected(effect, new Vector2(250, 390)));
                Assert.False(shape.CheckSelected(effect, new Vector2(20, 20)));
                Assert.InRange(shape.FindIntersectingVert(effect, new Vector2(250, 390)).Value, 0, 11);
                Assert.Null(shape.FindIntersectingVert(effect, new Vector2(20, 20)));
            });
        }
    }
}
