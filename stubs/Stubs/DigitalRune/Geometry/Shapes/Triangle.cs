// Stand-in for the physics library's triangle, which is not available here. Only the corners that
// TriangleMesh.GetTriangle hands out.
using DigitalRune.Mathematics.Algebra;

namespace DigitalRune.Geometry.Shapes
{
    /// <summary>
    /// Three corners of a triangle.
    /// </summary>
    public struct Triangle
    {
        public Vector3F Vertex0;
        public Vector3F Vertex1;
        public Vector3F Vertex2;

        public Triangle( Vector3F vertex0, Vector3F vertex1, Vector3F vertex2 )
        {
            Vertex0 = vertex0;
            Vertex1 = vertex1;
            Vertex2 = vertex2;
        }
    }
}
