/*
 * Holds fixed mesh data for a flat two-sided square and six solids. Each shape is three parallel
 * arrays: corner positions, faces given as index lists into those corners, and one 0-or-1 entry
 * per face in the matching FaceDir array. A face's corners are read by index from its own Corners
 * array, so every index must stay below that array's length. Each FaceDir array must keep the same
 * length and order as its Faces array. Nothing in this class changes the arrays, though they are
 * public and writable.
 */
using System;
using Microsoft.Xna.Framework;

public static class Polyhedra
{
    /// <summary>
    /// Each corner is (±1,±1,0) divided by √3, which puts it about 0.816 (√(2/3)) from the origin
    /// rather than at the unit length the cube reaches with the same divisor.
    /// </summary>
    public static Vector3[] PlaneCorners =
    {
        new Vector3(1,1,0) / (float)Math.Sqrt(3),
        new Vector3(1,-1,0) / (float)Math.Sqrt(3),
        new Vector3(-1,-1,0) / (float)Math.Sqrt(3),
        new Vector3(-1,1,0) / (float)Math.Sqrt(3),
    };
    /// <summary>
    /// The second face lists the same corners in reverse, so the square has one face per side. Seen
    /// from +z, 0→1→2→3 runs (1,1), (1,−1), (−1,−1), (−1,1), which is clockwise; the reversed list
    /// is clockwise seen from −z.
    /// </summary>
    public static int[][] PlaneFaces =
    {
        new int[] { 0, 1, 2, 3 }, 
        new int[] { 3, 2, 1, 0 }, 
    };
    /// <summary>
    /// One entry per face of PlaneFaces, by the same index.
    /// </summary>
    public static int[] PlaneFaceDir =
    {
        0,
        0
    };

    /// <summary>
    /// Dividing (±1,±1,±1) by √3 puts all eight corners at length 1: 1/3 + 1/3 + 1/3 = 1.
    /// </summary>
    public static Vector3[] CubeCorners =
    {
        new Vector3(1, 1, 1) / (float)Math.Sqrt(3),
        new Vector3(1, -1, 1)/ (float)Math.Sqrt(3),
        new Vector3(-1, -1, 1)/ (float)Math.Sqrt(3),
        new Vector3(-1, 1, 1)/ (float)Math.Sqrt(3),
        new Vector3(1, 1, -1)/ (float)Math.Sqrt(3),
        new Vector3(1, -1, -1)/ (float)Math.Sqrt(3),
        new Vector3(-1, -1, -1)/ (float)Math.Sqrt(3),
        new Vector3(-1, 1, -1)/ (float)Math.Sqrt(3)
    };
    /// <summary>
    /// Face 0 takes corners 1, 2, 3, 0, the z = +1 square, walking (1,−1), (−1,−1), (−1,1), (1,1)
    /// in the xy plane. That is clockwise seen from outside, the same turning sense found when
    /// checking face 0 of the plane, tetrahedron, octahedron, dodecahedron and icosahedron.
    /// </summary>
    public static int[][] CubeFaces =
    {
        new int[] { 1, 2, 3, 0 }, 
        new int[] { 3, 7, 4, 0 }, 
        new int[] { 4, 5, 1, 0 }, 
        new int[] { 2, 1, 5, 6 }, 
        new int[] { 7, 3, 2, 6 }, 
        new int[] { 5, 4, 7, 6 },
    };
    /// <summary>
    /// Alternates 0 and 1 across the six faces, in CubeFaces order.
    /// </summary>
    public static int[] CubeFaceDir =
    {
        0,
        1,
        0,
        1,
        0,  
        1,
    };

    /// <summary>
    /// Unit-length corners rounded to three places: corner 1 gives 0.943² + (1/3)² ≈ 0.889 + 0.111
    /// = 1, and the three lower corners share z = −1/3.
    /// </summary>
    public static Vector3[] TetrahedronCorners =
    {
        new Vector3(0,        0,        1),
        new Vector3(0.943f,   0,        -1/(3f)) ,
        new Vector3(-0.471f,  0.816f,   -1/(3f)),
        new Vector3(-0.471f,  -0.816f,   -1/(3f))
    };
    /// <summary>
    /// For face 0 (corners 0, 2, 1), the cross product (second − first) × (third − first) is about
    /// (−1.09, −1.89, −0.77). That points toward the origin, so the face is listed clockwise from
    /// outside.
    /// </summary>
    public static int[][] TetrahedronFaces =
    {
        new int[] { 0, 2, 1},
        new int[] { 3, 0, 1},
        new int[] { 0, 3, 2},
        new int[] { 2, 3, 1}
    };
    /// <summary>
    /// Not a strict alternation like most shapes here: only face 1 has 1.
    /// </summary>
    public static int[] TetrahedronFaceDir =
    {
        0,
        1,
        0,
        0
    };

    public static Vector3[] OctahedronCorners =
    {  
        new Vector3(0, 0, 1),
        new Vector3(1, 0, 0),
        new Vector3(0, 1, 0),
        new Vector3(-1, 0, 0),
        new Vector3(0, -1, 0),
        new Vector3(0, 0, -1),
    };
    /// <summary>
    /// Face 0 is corners 1, 0, 2, that is (1,0,0), (0,0,1), (0,1,0). (second − first) × (third −
    /// first) = (−1,0,1) × (−1,1,0) = (−1,−1,−1), which points inward, so the order is clockwise
    /// seen from outside.
    /// </summary>
    public static int[][] OctahedronFaces =
    {
        new int[] {1, 0, 2},
        new int[] {0, 1, 4},
        new int[] {3, 0, 4},
        new int[] {0, 3, 2},
        new int[] {5, 1, 2}, 
        new int[] {1, 5, 4}, 
        new int[] {5, 3, 4}, 
        new int[] {3, 5, 2}
    };
    /// <summary>
    /// The 0/1 phase flips after the first four faces: 0,1,0,1 then 1,0,1,0.
    /// </summary>
    public static int[] OctahedronFaceDir =
    {
        0,
        1,
        0,
        1,
        1,
        0,
        1,
        0
    };
    /// <summary>
    /// f scales every decahedron corner and must stay declared above DecahedronCorners. Static
    /// field initializers run in text order, so if f moved below, it would still be 0 when the
    /// corners were built and all twelve would sit at the origin.
    /// </summary>
    private static float f=0.7f;
    /// <summary>
    /// Corners 3 and 6 are exact negations of each other: (0.525, 0.85, −1.618)·f ≈ (0.368, 0.595,
    /// −1.133) and its opposite.
    /// </summary>
    public static Vector3[] DecahedronCorners = 
    {
        new Vector3(0.525f*f, 0.85f*f, 0.381f*f),
        new Vector3(-0.2f*f, 0.85f*f, 0.618f*f),
        new Vector3(-0.649f*f, 0.85f*f, 0*f),
        new Vector3(0.525f*f, 0.85f*f, -1.618f*f),
        new Vector3(1.051f*f, -0.2f*f, 0*f),
        new Vector3(0.85f*f, 0.2f*f, 0.618f*f),
        new Vector3(-0.525f*f, -0.85f*f, 1.618f*f),
        new Vector3(-1.051f*f, 0.2f*f, 0*f),
        new Vector3(-0.85f*f, -0.2f*f, -0.618f*f),
        new Vector3(0.2f*f, -0.85f*f, -0.618f*f),
        new Vector3(0.649f*f, -0.85f*f, 0*f),
        new Vector3(-0.525f*f, -0.85f*f, -0.381f*f)
    };
    /// <summary>
    /// Every face is a quadrilateral holding corner 3 or corner 6. Faces 0, 1, 4, 5 and 8 meet at
    /// 3; faces 2, 3, 6, 7 and 9 meet at 6.
    /// </summary>
    public static int[][] DecahedronFaces =
    {
        new int[] {0, 1, 2, 3},
        new int[] {4, 5, 0, 3},
        new int[] {1, 0, 5, 6},
        new int[] {7, 2, 1, 6},
        new int[] {2, 7, 8, 3},
        new int[] {10, 4, 3, 9},
        new int[] {5, 4, 10, 6},
        new int[] {11, 8, 7, 6},
        new int[] {8, 11, 9, 3},
        new int[] {10, 9, 11, 6}
    };
    /// <summary>
    /// Strict 0/1 alternation over the ten faces.
    /// </summary>
    public static int[] DecahedronFaceDir =
    {
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        1,
    };

    /// <summary>
    /// Corners lie on four rings of five at z = ±0.795 and ±0.188, each of length 1 to rounding:
    /// 0.607² + 0.795² ≈ 0.368 + 0.632 = 1.
    /// </summary>
    public static Vector3[] DodecahedronCorners =
    { 
        new Vector3(.607f, 0, .795f),
        new Vector3(.188f, .577f, .795f),
        new Vector3(-.491f, .357f, .795f),
        new Vector3(-.491f, -.357f, .795f),
        new Vector3(.188f, -.577f, .795f),
        new Vector3(.982f, 0, .188f),
        new Vector3(.304f, .934f, .188f),
        new Vector3(-.795f, .577f, .188f),
        new Vector3(-.795f, -.577f, .188f),
        new Vector3(.304f, -.934f, .188f),
        new Vector3(.795f, .577f, -.188f),
        new Vector3(-.304f, .934f, -.188f),
        new Vector3(-.982f, 0, -.188f),
        new Vector3(-.304f, -.934f, -.188f),
        new Vector3(.795f, -.577f, -.188f),
        new Vector3(.491f, .357f, -.795f),
        new Vector3(-.188f, .577f, -.795f),
        new Vector3(-.607f, 0, -.795f),
        new Vector3(-.188f, -.577f, -.795f),
        new Vector3(.491f, -.357f, -.795f)
    };
    /// <summary>
    /// Face 0 lists the top ring as 4, 3, 2, 1, 0, the reverse of its counterclockwise angle order
    /// (0°, 72°, 144°…), which makes it clockwise from +z. Face 11 is the bottom ring, and faces 1
    /// to 10 join neighbouring rings.
    /// </summary>
    public static int[][] DodecahedronFaces =
    { 
        new int[] { 4, 3, 2, 1, 0 },
        new int[] { 0, 1, 6, 10, 5 },
        new int[] { 1, 2, 7, 11, 6 },
        new int[] { 2, 3, 8, 12, 7 },
        new int[] { 3, 4, 9, 13, 8 },
        new int[] { 4, 0, 5, 14, 9 },
        new int[] { 10, 6, 11, 16, 15 },
        new int[] { 11, 7, 12, 17, 16 },
        new int[] { 12, 8, 13, 18, 17 },
        new int[] { 13, 9, 14, 19, 18 },
        new int[] { 14, 5, 10, 15, 19 },
        new int[] { 15, 16, 17, 18, 19 }
    };
    public static int[] DodecahedronFaceDir =
    {
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        1,
    };

    /// <summary>
    /// A pole at each end of z, plus two rings of five at z = ±0.447; 0.894² + 0.447² ≈ 0.8 + 0.2 =
    /// 1.
    /// </summary>
    public static Vector3[] IcosahedronCorners =
    { 
        new Vector3(0, 0, 1),
        new Vector3(0.894f,       0,          0.447f) ,
        new Vector3(0.276f,       0.851f,     0.447f) ,
        new Vector3(-0.724f,      0.526f,     0.447f) ,
        new Vector3(-0.724f,      -0.526f,    0.447f) ,
        new Vector3(0.276f,       -0.851f,    0.447f) ,
        new Vector3(0.724f,       0.526f,     -0.447f),
        new Vector3(-0.276f,      0.851f,     -0.447f),
        new Vector3(-0.894f,      0,          -0.447f),
        new Vector3(-0.276f,      -0.851f,    -0.447f),
        new Vector3(0.724f,       -0.526f,    -0.447f),
        new Vector3(0, 0, -1)
    };
    /// <summary>
    /// Faces 0–4 fan around the top pole (corner 0), faces 5–9 around the bottom pole (corner 11),
    /// and faces 10–19 use only ring corners, filling the band between the rings.
    /// </summary>
    public static int[][] IcosahedronFaces =
    {
        new int[] { 0, 2, 1 },
        new int[] { 0, 3, 2 },
        new int[] { 0, 4, 3 },
        new int[] { 0, 5, 4 },
        new int[] { 0, 1, 5 },
        new int[] { 7, 11, 6 },
        new int[] { 7, 8, 11 },
        new int[] { 8, 9, 11 },
        new int[] { 9, 10, 11 },
        new int[] { 10, 6, 11 },
        new int[] { 6, 1, 2 },
        new int[] { 7, 2, 3 },
        new int[] { 8, 3, 4 },
        new int[] { 9, 4, 5 },
        new int[] { 10, 5, 1 },
        new int[] { 7, 6, 2 },
        new int[] { 8, 7, 3 },
        new int[] { 9, 8, 4 },
        new int[] { 10, 9, 5 },
        new int[] { 6, 10, 1 },
    };
    /// <summary>
    /// Alternates 0 and 1, twenty entries for the twenty faces.
    /// </summary>
    public static int[] IcosahedronFaceDir =
    {
        0,
        1,
        0,
        1,
        0, 
        1,
        0,
        1,
        0,  
        1,
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        1,
    };
}
