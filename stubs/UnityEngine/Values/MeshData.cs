// Part of the stand-in for the UnityEngine engine.
namespace UnityEngine
{
    // Indices of the bones that move one vertex.
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
    }

    // A mesh and where it stands, for Mesh.CombineMeshes.
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }
}
