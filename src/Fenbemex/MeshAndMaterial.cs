/*
 * Plain container pairing mesh arrays (positions, normals, UVs, triangle indices) with a material
 * name.
 */
using UnityEngine;
namespace Fenbemex
{
    public class MeshAndMaterial
    {
        public Vector3[]    vertexs;
        public Vector3[]    normals;
        public Vector2[]    uvs;
        public int[]        triangles;
        public string       materialName;
    }
}
