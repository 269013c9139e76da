/*
 * Builds flat-shaded, textured triangle meshes from polyhedron corner and face lists, and
 * animates, hit-tests and draws them. Polyhedron turns each face into a fan of triangles around
 * the face centroid, or twice as many in centered mode. It keeps private copies of its input so
 * faces can be rotated or flipped and the mesh rebuilt; any rebuild zeroes texture coordinates, so
 * UpdateVerts must follow. PolyObject owns one Polyhedron in Shape: InitAnimation randomizes a
 * launch, UpdateAnimation moves, spins, grows and fades it after a start delay, and Draw writes
 * Shape.World, which both hit tests then read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace C3dKaleidoscope
{
    public class PolyObject
    {
        Random r = new Random();
        public Vector3 Angle = Vector3.Zero;
        public float Scale = 0.5f;
        public float TargetScale = 0.5f;

        public Polyhedron Shape;

        public Vector3 Pos;
        public Vector3 Vel;
        public Vector3 Accel;
        public Vector3 AngVel;
        public Vector3 TargetPos;

        public bool IsSelected = false;
        public bool IsAnimating = false;
        public bool IsAnimationComplete = false;

        /// <summary>
        /// Until this moment, UpdateAnimation and Draw both return at once, so objects start at
        /// staggered times.
        /// </summary>
        DateTime startdelayTime;

        float ScaleDelta = 0;

        /// <summary>
        /// Finds the depth at which the effect's model origin projects, unprojects the tap at that
        /// depth, and reports a hit when that point lies closer than Scale to the shape center
        /// placed by Shape.World.
        /// </summary>
        internal bool CheckSelected(BasicEffect effect, Vector2 position)
        {
            Viewport viewPort = effect.GraphicsDevice.Viewport;

            Vector3 center, tapPoint;
            // Only the Z of this projection is used, as the depth for unprojecting the 2D tap.
            center = viewPort.Project(Vector3.Zero, effect.Projection, effect.View, effect.World);

            tapPoint = viewPort.Unproject(new Vector3(position, center.Z), effect.Projection, effect.View, effect.World);
            Vector3 centerPoint = Vector3.Transform(Shape.Center, Shape.World);

            float mag = (tapPoint - centerPoint).Length();

            return mag < Scale;
        }

        /// <summary>
        /// Returns the index of the first vertex of the nearest triangle the tap ray hits, or null
        /// on a miss; dividing it by three gives the triangle number.
        /// </summary>
        public int? FindIntersectingVert(BasicEffect effect, Vector2 position)
        {
            Ray ray = CalculateCursorRay(effect, position);

            // Moving the ray into object space with the inverse World lets the stored vertex
            // positions be tested untransformed.
            Matrix invMatrix = Matrix.Invert(Shape.World);

            ray.Position = Vector3.Transform(ray.Position, invMatrix);
            // TransformNormal drops the translation; the direction is not renormalized, but every
            // triangle is measured along this same ray, so ranking stays consistent.
            ray.Direction = Vector3.TransformNormal(ray.Direction, invMatrix);

            float? minDistance = null;
            int? result = null;

            //Test each triangle in turn
            for (int vertex = 0; vertex < Shape.vertices.Length; vertex += 3)
            {
                float? distance;

                RayIntersectsTriangle(ref ray,
                                      ref Shape.vertices[vertex].Position,
                                      ref Shape.vertices[vertex + 1].Position,
                                      ref Shape.vertices[vertex + 2].Position,
                                      out distance);

                if (distance == null)
                    continue;

                // Only a strictly smaller distance replaces the best, so on a tie the earlier
                // triangle wins.
                if (minDistance == null || distance < minDistance)
                {
                    minDistance = distance;
                    result = vertex;
                }
            }

            return result;
        }

        /// <summary>
        /// Möller–Trumbore test: yields the distance along the ray, in units of the direction's
        /// length, or null when nothing is hit in front of the origin.
        /// </summary>
        static void RayIntersectsTriangle(ref Ray ray,
                                  ref Vector3 vertex1,
                                  ref Vector3 vertex2,
                                  ref Vector3 vertex3,
                                  out float? result)
        {
            Vector3 edge1, edge2;

            Vector3.Subtract(ref vertex2, ref vertex1, out edge1);
            Vector3.Subtract(ref vertex3, ref vertex1, out edge2);

            Vector3 directionCrossEdge2;

            Vector3.Cross(ref ray.Direction, ref edge2, out directionCrossEdge2);

            float determinant;

            // Near zero means the ray runs parallel to the triangle's plane; both signs pass, so
            // triangles are hit from either side.
            Vector3.Dot(ref edge1, ref directionCrossEdge2, out determinant);

            //don't cull division by zero
            if (determinant > -float.Epsilon && determinant < float.Epsilon)
            {
                result = null;
                return;
            }

            float inverseDeterminant = 1.0f / determinant;

            Vector3 distanceVector;
            Vector3.Subtract(ref ray.Position, ref vertex1, out distanceVector);

            float triangleU;

            // U and V are barycentric weights: inside needs both non-negative with a sum of at
            // most 1, e.g. U=0.3, V=0.5 passes, U=0.6, V=0.5 fails.
            Vector3.Dot(ref distanceVector, ref directionCrossEdge2, out triangleU);
            triangleU *= inverseDeterminant;

            //Barycentric test U
            if (triangleU < 0 || triangleU > 1)
            {
                result = null;
                return;
            }

            Vector3 distanceCrossEdge1;

            Vector3.Cross(ref distanceVector, ref edge1, out distanceCrossEdge1);

            float triangleV;

            Vector3.Dot(ref ray.Direction, ref distanceCrossEdge1, out triangleV);
            triangleV *= inverseDeterminant;

            //Barycentric test V
            if (triangleV < 0 || triangleU + triangleV > 1)
            {
                result = null;
                return;
            }

            float rayDistance;

            Vector3.Dot(ref edge2, ref distanceCrossEdge1, out rayDistance);
            rayDistance *= inverseDeterminant;

            //Only want intersection on the "positive" side of the ray
            if (rayDistance < 0)
            {
                result = null;
                return;
            }

            result = rayDistance;
        }


        /// <summary>
        /// Unprojects the screen point at depth 0 (near plane) and depth 1 (far plane) and aims
        /// from the near point to the far one.
        /// </summary>
        public Ray CalculateCursorRay(BasicEffect effect, Vector2 Position)
        {
            Matrix projMatrix = effect.Projection;
            Matrix viewMatrix = effect.View;

            Vector3 nearSource = new Vector3(Position, 0f);
            Vector3 farSource = new Vector3(Position, 1f);

            // The identity world matrix yields world-space points, which FindIntersectingVert then
            // maps into object space.
            Vector3 nearPoint = effect.GraphicsDevice.Viewport.Unproject(nearSource, projMatrix, viewMatrix, Matrix.Identity);

            Vector3 farPoint = effect.GraphicsDevice.Viewport.Unproject(farSource, projMatrix, viewMatrix, Matrix.Identity);

            Vector3 direction = farPoint - nearPoint;
            direction.Normalize();

            return new Ray(nearPoint, direction);
        }



        /// <summary>
        /// After waiting 0.5 to 1.5 seconds the object starts at the origin, scale 0.1, full
        /// opacity.
        /// </summary>
        public void InitAnimation()
        {
            IsAnimationComplete = false;
            IsAnimating = true;
            startdelayTime = DateTime.Now.AddSeconds(r.NextDouble() * 1 + 0.5);
            Scale = 0.1f;
            Shape.AlphaAmt = 1f;
            // Opacity drops 0.005 to 0.01 per update, so roughly 90 to 180 updates pass before it
            // falls below 0.1.
            Shape.AlphaVel = -(float)(r.NextDouble() * 0.005f + 0.005f);
            // Growth of 0.005 to 0.015 per update; at 0.01 over 90 updates scale goes from 0.1 to
            // 1.0.
            ScaleDelta = (float)r.NextDouble() * 0.01f + 0.005f;

            // Each component lies between -0.005 and about 0.0029 radians per update.
            AngVel = new Vector3((float)r.NextDouble() * (45f / 180 * (float)Math.PI) * 0.01f - 0.005f,
                                 (float)r.NextDouble() * (45f / 180 * (float)Math.PI) * 0.01f - 0.005f,
                                 (float)r.NextDouble() * (45f / 180 * (float)Math.PI) * 0.01f - 0.005f);

            Accel = Vector3.Zero;

            // Drift stays in the XY plane, each component within ±0.01 per update.
            Vel = new Vector3((float)(r.NextDouble() * 0.02 - 0.01),
                              (float)(r.NextDouble() * 0.02 - 0.01),
                              0);
            Pos = new Vector3(0, 0, 0);
        }

        /// <summary>
        /// One step per call, not scaled by elapsed time, so speed follows how often the caller
        /// runs it.
        /// </summary>
        public void UpdateAnimation()
        {
            if (startdelayTime > DateTime.Now) {
                return;
            }

            // Ending depends on opacity alone; once stopped, Draw skips the object.
            if (Shape.AlphaAmt < 0.1f)
            {
                IsAnimationComplete = true;
                IsAnimating = false;
                return;
            }

            Vel += Accel;
            Pos += Vel;
            Angle += AngVel;
            Scale += ScaleDelta;
            Shape.AlphaAmt += Shape.AlphaVel;
        }

        /// <summary>
        /// Skips drawing during the delay or when not animating; otherwise rebuilds Shape.World
        /// from the animation state.
        /// </summary>
        internal void Draw(BasicEffect basicEffect)
        {
            if (startdelayTime > DateTime.Now || !IsAnimating) {
                return;
            }
            // XNA applies these left to right: scale, then rotation about X, Y and Z in turn, then
            // translation to Pos.
            Shape.World = Matrix.CreateScale(Scale) *
                          Matrix.CreateRotationX(Angle.X) *
                          Matrix.CreateRotationY(Angle.Y) *
                          Matrix.CreateRotationZ(Angle.Z) *
                          Matrix.CreateTranslation(Pos);

            // The effect's texture replaces the shape's own one-pixel texture on every draw.
            Shape.texture = basicEffect.Texture;

            Shape.Draw(basicEffect.View, basicEffect.Projection, basicEffect.GraphicsDevice);
        }
    }

    /// <summary>
    /// Every face is assumed to have as many corners as the first; vertices form a triangle list,
    /// three per triangle.
    /// </summary>
    public class Polyhedron
    {
        public Texture2D texture;
        BasicEffect be;
        Matrix world;
        public VertexPositionNormalTexture[] vertices;
        /// <summary>
        /// Mirror addressing reflects the texture where UpdateVerts pushes coordinates outside 0 to
        /// 1.
        /// </summary>
        SamplerState linearMirror;

        /// <summary>
        /// When true, each edge yields two triangles meeting at its midpoint, doubling the mesh.
        /// </summary>
        public bool isCentered = false;
        public int faceVertCnt;
        /// <summary>
        /// Evenly spaced unit vectors, one per face corner, used by UpdateVerts to place texture
        /// coordinates.
        /// </summary>
        Vector2[] rotVectors;

        public Matrix World
        {
            get
            {
                return world;
            }
            set
            {
                world = value;
            }
        }

        public Vector3 Center = Vector3.Zero;

        //values used for rebuilding
        Vector3[] origCorners;
        /// <summary>
        /// Deep copies of the face index lists; RotateFace reorders them in place.
        /// </summary>
        int[][] origfaces;
        /// <summary>
        /// Per-face texture direction, 0 or 1, toggled by FlipFace and read by UpdateVerts.
        /// </summary>
        int[] origfaceDirs;

        //Animation Values
        public float AlphaAmt;
        public float AlphaVel = 0.01f;

        public string Name;

        /// <summary>
        /// Copies the geometry, builds the mesh with zero texture coordinates, and creates a lit,
        /// textured effect.
        /// </summary>
        public Polyhedron(string sName, Vector3[] corners,
                                        int[][] faces,
                                        int[] faceDirs,
                                        Color color,
                                        GraphicsDevice g,
                                        bool isCent)
        {
            Name = sName;
            isCentered = isCent;
            CopyOrigs(corners, faces, faceDirs);

            linearMirror = new SamplerState()
            {
                AddressU = TextureAddressMode.Mirror,
                AddressV = TextureAddressMode.Mirror,
                AddressW = TextureAddressMode.Mirror,
                Filter = TextureFilter.Linear
            };


            vertices = CreateVertices(corners, faces);

            // A one-pixel texture of the given color, so the mesh shows flat color until another
            // texture is assigned.
            texture = new Texture2D(g, 1, 1, false, SurfaceFormat.Color);
            texture.SetData<Color>(new Color[] { color });

            be = new BasicEffect(g);
            be.EnableDefaultLighting();
            be.LightingEnabled = true;
            be.SpecularColor = Vector3.One * 0.55f;
            be.Texture = texture;
            be.TextureEnabled = true;
        }

        void CopyOrigs(Vector3[] corners, int[][] faces, int[] faceDirs)
        {
            origCorners = new Vector3[corners.Length];

            int i = 0;
            foreach (Vector3 v in corners)
            {
                origCorners[i++] = v;
            }

            origfaces = new int[faces.Length][];
            i = 0;
            for (; i < (faces).Length; i++) {
                origfaces[i] = new int[faces[i].Length];

                int j = 0;
                for (; j < faces[i].Length; j++) { 
                    origfaces[i][j] = faces[i][j];
                }
            }

            origfaceDirs = new int[faceDirs.Length];
            i = 0;
            for (; i < faceDirs.Length; i++) {
                origfaceDirs[i] = faceDirs[i];
            }
        }

        /// <summary>
        /// Shifts a face's corner list left by one, e.g. [4, 7, 2] becomes [7, 2, 4], so its fan
        /// and texture mapping rotate one step.
        /// </summary>
        public void RotateFace(int face)
        {
            int fc = origfaces[face][0];
            for (int i = 0; i < faceVertCnt - 1; i++) {
                origfaces[face][i] = origfaces[face][i + 1];
            }
            origfaces[face][faceVertCnt - 1] = fc;

            // Rebuilding zeroes every texture coordinate, so UpdateVerts must run before the next
            // draw.
            this.vertices = CreateVertices(origCorners, origfaces);
        }

        /// <summary>
        /// Toggles direction 0 and 1, reversing how UpdateVerts lays texture offsets around the
        /// face.
        /// </summary>
        internal void FlipFace(int face)
        {
            origfaceDirs[face] = 1 - origfaceDirs[face];
            // The rebuild ignores directions, so the flip shows only after UpdateVerts.
            vertices = CreateVertices(origCorners, origfaces);
        }

        
        /// <summary>
        /// Loads world, view, projection, texture and AlphaAmt into the effect, then draws every
        /// triangle alpha-blended with linear mirrored sampling.
        /// </summary>
        public void Draw(Matrix view, Matrix projection, GraphicsDevice g)
        {
            be.World = world;
            be.View = view;
            be.Texture = texture;
            be.Projection = projection;
            be.Alpha = AlphaAmt;
            be.CurrentTechnique.Passes[0].Apply();

            g.SamplerStates[0] = linearMirror;

            be.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            g.DrawUserPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList,
                                                             vertices,
                                                             0,
                                                             vertices.Length / 3);
        }

        /// <summary>
        /// Each centroid gets textCoords[0]; each outer corner gets textCoords[0] plus a rotVectors
        /// entry times half the distance to textCoords[1]. Centered meshes go elsewhere.
        /// </summary>
        public void UpdateVerts(Vector2[] textCoords, Vector2 center, float xd, float yd)
        {
            if (isCentered) { 
                UpdateVertsCentered(textCoords, center, xd, yd);
                return;
            }

            int vertCurrent = 0;
            int textureRotation = 0;
            // E.g. textCoords[0]=(0.5,0.5), textCoords[1]=(0.7,0.5) give a radius of 0.1.
            float textRadius = (textCoords[1] - textCoords[0]).Length() / 2;

            foreach (int fd in origfaceDirs)
            {
                // Direction 0 walks rotVectors forward from index 0; any other value walks
                // backward from the last index.
                textureRotation = fd == 0 ? 0 : faceVertCnt - 1;

                for (int j = 0; j < faceVertCnt; j++)
                {

                    vertices[vertCurrent++].TextureCoordinate = textCoords[0];

                    if (fd == 0)
                    {
                        // For three corners, direction 0 gives current/previous corners
                        // (rot[1],rot[0]), (rot[2],rot[1]), (rot[0],rot[2]); direction 1 gives
                        // (rot[2],rot[0]), (rot[1],rot[2]), (rot[0],rot[1]).
                        vertices[vertCurrent++].TextureCoordinate = textCoords[0] + rotVectors[(textureRotation + 1) % faceVertCnt] * textRadius;
                        vertices[vertCurrent++].TextureCoordinate = textCoords[0] + rotVectors[textureRotation % (faceVertCnt)] * textRadius;
                    }
                    else
                    {
                        vertices[vertCurrent++].TextureCoordinate = textCoords[0] + rotVectors[textureRotation % (faceVertCnt)] * textRadius;
                        vertices[vertCurrent++].TextureCoordinate = textCoords[0] + rotVectors[(textureRotation + 1) % faceVertCnt] * textRadius;
                    }

                    // Going backward, -1 appears only after a face's last triangle, where it is
                    // never used.
                    textureRotation = (fd == 0) ? (textureRotation + 1) % faceVertCnt : (textureRotation - 1) % faceVertCnt;
                }
            }
        }

        /// <summary>
        /// Triangles come in pairs per edge, (centroid, corner, midpoint) then (centroid, midpoint,
        /// previous corner); alternating puts textCoords[1] on corners and textCoords[2] on
        /// midpoints, so neighbours mirror.
        /// </summary>
        private void UpdateVertsCentered(Vector2[] textCoords, Vector2 center, float xd, float yd)
        {
            int vertCurrent = 0;

            for (int i = 0; i < vertices.Length / 3; i++) {

                // Integer division makes this true for 0, 2, 4…, the first triangle of each pair.
                bool isEven = (i / 2) * 2 == i;

                vertices[vertCurrent++].TextureCoordinate = textCoords[0];

                if (isEven)
                {
                    vertices[vertCurrent++].TextureCoordinate = textCoords[1];
                    vertices[vertCurrent++].TextureCoordinate = textCoords[2];
                }
                else
                {
                    vertices[vertCurrent++].TextureCoordinate = textCoords[2];
                    vertices[vertCurrent++].TextureCoordinate = textCoords[1];
                }
            }
        }

        /// <summary>
        /// Fans each face around its centroid, one triangle per edge or two when centered, and
        /// resets Center, faceVertCnt and rotVectors.
        /// </summary>
        VertexPositionNormalTexture[] CreateVertices(Vector3[] corners, int[][] faces)
        {

            faceVertCnt = faces[0].Length;

            // A cube, 6 four-corner faces, gives 24 triangles and 72 vertices, or 144 vertices
            // when centered.
            int vertCnt = faces.Sum(face => faceVertCnt);

            if (isCentered) {
                vertCnt = vertCnt * 2;
            }

            VertexPositionNormalTexture[] v = new VertexPositionNormalTexture[vertCnt * 3];

            Center = Vector3.Zero;

            int vertCurrent = 0;
            foreach (int[] face in faces)
            {
                Vector3 fcCenter;
                fcCenter = face.Aggregate(Vector3.Zero, (current, t) => current + corners[t]);
                fcCenter /= faceVertCnt;

                Center += fcCenter;

                for (int i = 0; i < faceVertCnt; i++)
                {
                    Vector3 currentVert = corners[face[i]];
                    Vector3 lastVert = i == 0 ? corners[face[faceVertCnt - 1]] : corners[face[i - 1]];

                    if (this.isCentered)
                    {
                        Vector3 midway = (currentVert + lastVert) / 2;

                        v[vertCurrent++] = new VertexPositionNormalTexture(fcCenter, Vector3.Zero, Vector2.Zero);
                        v[vertCurrent++] = new VertexPositionNormalTexture(currentVert, Vector3.Zero, Vector2.Zero);
                        v[vertCurrent++] = new VertexPositionNormalTexture(midway, Vector3.Zero, Vector2.Zero);
                        v[vertCurrent++] = new VertexPositionNormalTexture(fcCenter, Vector3.Zero, Vector2.Zero);
                        v[vertCurrent++] = new VertexPositionNormalTexture(midway, Vector3.Zero, Vector2.Zero);
                        v[vertCurrent++] = new VertexPositionNormalTexture(lastVert, Vector3.Zero, Vector2.Zero);
                    }
                    else
                    {
                        v[vertCurrent++] = new VertexPositionNormalTexture(fcCenter, Vector3.Zero, Vector2.Zero);
                        v[vertCurrent++] = new VertexPositionNormalTexture(currentVert, Vector3.Zero, Vector2.Zero);
                        v[vertCurrent++] = new VertexPositionNormalTexture(lastVert, Vector3.Zero, Vector2.Zero);
                    }
                }

                /* <=============================
                 * This sets the triangle normals
                 * =============================>
                 */

                Vector3 a = v[vertCurrent - 1].Position - v[vertCurrent - 3].Position,
                        b = v[vertCurrent - 1].Position - v[vertCurrent - 2].Position;

                // The face's last triangle supplies one normal for all its vertices, giving flat
                // shading; its direction follows the corner winding.
                Vector3 cross = Vector3.Cross(a, b);

                if (this.isCentered)
                {
                    for (int i = 0; i < (faceVertCnt * 6); i++)
                    {
                        v[(vertCurrent - 1) - i].Normal = cross;
                    }
                }
                else
                {
                    for (int i = 0; i < (faceVertCnt * 3); i++)
                    {
                        v[(vertCurrent - 1) - i].Normal = cross;
                    }
                }
            }

            // This averages face centroids, not corners, so unevenly spread corners can shift it.
            Center /= faces.Length;

            rotVectors = new Vector2[faceVertCnt];

            for (int i = 0; i < faceVertCnt; i++) {

                // For four corners: (1,0), (0,1), (-1,0), (0,-1).
                float rads = (2f * (float)Math.PI) / faceVertCnt * i;
                rotVectors[i] = new Vector2((float)Math.Cos(rads), (float)Math.Sin(rads));
            }

            return v;
        }
    }
}
