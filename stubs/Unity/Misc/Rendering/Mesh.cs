// Stand-in for Unity's UnityEngine.Mesh: vertex data kept in arrays; nothing is uploaded or drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Mesh()
        {
        }

        public Vector3[] vertices { get; set; } = new Vector3[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public Color[] colors { get; set; } = new Color[0];

        public int[] triangles { get; set; } = new int[0];

        public Vector3[] normals { get; set; } = new Vector3[0];

        public int vertexCount => vertices != null ? vertices.Length : 0;

        public Bounds bounds { get; set; }

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
            normals = new Vector3[0];
        }

        public void RecalculateBounds()
        {
        }

        public void RecalculateNormals()
        {
        }

        public void MarkDynamic()
        {
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
        }
    }
}
