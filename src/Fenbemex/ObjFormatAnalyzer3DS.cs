/*
 * Defines two data holders: a material record, and an object record that keeps vertices as a flat
 * float list of three floats per vertex plus an index list into them. ObjectVO can report whether
 * it is empty, give its vertex count, and log every vertex that no index refers to.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Fenbemex
{
    internal class MaterialVO
    {
        
        public string name;
        public int diffuseColor;
        public string diffuseMapUrl = string.Empty;
        public byte[] diffuseBitmapData = null;
        public float opacity = 1;
    }
    internal class ObjectVO
    {
        public string materialName;
        public List<float> vertices = new List<float>();
        public List<float> uvs = new List<float>();
        public List<int> indices = new List<int>();

        public bool IsEmpty()
        {
            return vertices.Count == 0 || indices.Count == 0;
        }

        public int GetNumVertices()
        {
            // The flat list holds x, y and z for each vertex, so 9 floats give 3 vertices.
            return this.vertices.Count / 3;
        }

        public void FindUnusedVertex()
        {
            int numVertex = this.GetNumVertices();
            List<bool> list = new List<bool>();
            for (int i = 0; i < numVertex; i++)
            {
                list.Add(false);
            }

            foreach (int index in this.indices)
            {
                // Marks each referenced vertex. An index at or beyond the vertex count makes the
                // List indexer throw.
                list[index] = true;
            }

            for (int i = 0; i < list.Count; ++i)
            {
                if (!list[i])
                {
                    Debug.Log("        未使用点：" + i);
                }
            }
        }
    }
}
