/*
 * Passes an OBJ file's text to ObjFormatAnalyzer and builds a Unity object tree from the groups it
 * reports. The root is named after the file, and each group becomes a child with a MeshFilter and
 * a MeshRenderer. Faces share no vertices: every face corner copies its own position, normal and
 * UV, so the triangle array just counts 0, 1, 2 and upward. Quad faces are split into two
 * triangles.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
namespace Fenbemex
{
    public static class ObjFormatAnalyzerFactory
    {
        public static GameObject AnalyzeToGameObject(string objFilePath)
        {
            // A missing path returns null instead of letting File.ReadAllText throw.
            if (!File.Exists(objFilePath))
                return null;

            var analyzer = new ObjFormatAnalyzer();

            analyzer.Analyze(File.ReadAllText(objFilePath));

            // The root name is the text between the last '/' and the last '.': "models/house.obj"
            // gives "house". With no '/', LastIndexOf returns -1, so "house.obj" gives start 0 and
            // length 5.
            var gameObject = new GameObject(objFilePath.Substring(objFilePath.LastIndexOf('/') + 1,
                                                                  objFilePath.LastIndexOf('.') - objFilePath.LastIndexOf('/') - 1));
            for (var i = 0; i < analyzer.GroupList.Count; ++i)
            {
                var childGameObject = new GameObject(analyzer.GroupList[i].name);
                childGameObject.transform.parent = gameObject.transform;

                var meshRenderer = childGameObject.AddComponent<MeshRenderer>();
                var meshFilter = childGameObject.AddComponent<MeshFilter>();

                var mesh = new Mesh();
                var vertexs = analyzer.GroupList[i].VertexArr;
                var normals = analyzer.GroupList[i].VertexNormalArr;
                var textures = analyzer.GroupList[i].VertexTextureArr;
                var faces = analyzer.GroupList[i].FaceArr;
                // Faces are split by kind only to size the triangle array; the loop below still
                // walks the full face list in its original order.
                var triFaces = analyzer.GroupList[i].FaceArr.Where(m => !m.IsQuad).ToArray();
                var quadFaces = analyzer.GroupList[i].FaceArr.Where(m => m.IsQuad).ToArray();

                var meshVertices = new List<Vector3>();
                var meshNormals = new List<Vector3>();
                var meshUVs = new List<Vector2>();
                // Three indices per triangle face and six per quad: 2 triangles and 1 quad give
                // 2*3 + 6 = 12 slots.
                var meshTriangles = new int[triFaces.Length * 3 + quadFaces.Length * 6];

                // tri is both the next free slot in meshTriangles and the index of the next vertex
                // to append, because each slot gets exactly one new vertex.
                var tri = 0;
                for (var faceIndex = 0; faceIndex < faces.Length; ++faceIndex)
                {
                    var face = faces[faceIndex];

                    // Each slot holds its own position, so vertex n is used only by slot n.
                    meshTriangles[tri] = tri;
                    meshTriangles[tri + 1] = tri + 1;
                    meshTriangles[tri + 2] = tri + 2;

                    {
                        // Indices are read as 1-based, as OBJ writes them, hence the - 1. A
                        // corner's position, normal and UV are appended together, which keeps the
                        // three lists the same length and aligned. Every point needs normal and
                        // texture indices, since an index of 0 becomes -1 and throws.
                        var tempVertex = vertexs[face.Points[0].VertexIndex - 1];
                        meshVertices.Add(new Vector3(tempVertex.X, tempVertex.Y, tempVertex.Z));

                        var tempNormal = normals[face.Points[0].NormalIndex - 1];
                        meshNormals.Add(new Vector3(tempNormal.X, tempNormal.Y, tempNormal.Z));

                        var tempTexture = textures[face.Points[0].TextureIndex - 1];
                        meshUVs.Add(new Vector2(tempTexture.X, tempTexture.Y));
                    }
                    {
                        var tempVertex = vertexs[face.Points[1].VertexIndex - 1];
                        meshVertices.Add(new Vector3(tempVertex.X, tempVertex.Y, tempVertex.Z));

                        var tempNormal = normals[face.Points[1].NormalIndex - 1];
                        meshNormals.Add(new Vector3(tempNormal.X, tempNormal.Y, tempNormal.Z));

                        var tempTexture = textures[face.Points[1].TextureIndex - 1];
                        meshUVs.Add(new Vector2(tempTexture.X, tempTexture.Y));
                    }
                    {
                        var tempVertex = vertexs[face.Points[2].VertexIndex - 1];
                        meshVertices.Add(new Vector3(tempVertex.X, tempVertex.Y, tempVertex.Z));

                        var tempNormal = normals[face.Points[2].NormalIndex - 1];
                        meshNormals.Add(new Vector3(tempNormal.X, tempNormal.Y, tempNormal.Z));

                        var tempTexture = textures[face.Points[2].TextureIndex - 1];
                        meshUVs.Add(new Vector2(tempTexture.X, tempTexture.Y));
                    }

                    // Quad 0,1,2,3 becomes triangles 0,1,2 (above) and 0,2,3 (below), split along
                    // the 0–2 diagonal with the same winding.
                    if (face.IsQuad)
                    {
                        meshTriangles[tri + 3] = tri + 3;
                        meshTriangles[tri + 4] = tri + 4;
                        meshTriangles[tri + 5] = tri + 5;

                        // Skips past the first triangle; together with the += 3 at the end of the
                        // loop, a quad advances tri by 6.
                        tri = tri + 3;

                        {
                            var tempVertex = vertexs[face.Points[0].VertexIndex - 1];
                            meshVertices.Add(new Vector3(tempVertex.X, tempVertex.Y, tempVertex.Z));

                            var tempNormal = normals[face.Points[0].NormalIndex - 1];
                            meshNormals.Add(new Vector3(tempNormal.X, tempNormal.Y, tempNormal.Z));

                            var tempTexture = textures[face.Points[0].TextureIndex - 1];
                            meshUVs.Add(new Vector2(tempTexture.X, tempTexture.Y));
                        }
                        {
                            var tempVertex = vertexs[face.Points[2].VertexIndex - 1];
                            meshVertices.Add(new Vector3(tempVertex.X, tempVertex.Y, tempVertex.Z));

                            var tempNormal = normals[face.Points[2].NormalIndex - 1];
                            meshNormals.Add(new Vector3(tempNormal.X, tempNormal.Y, tempNormal.Z));

                            var tempTexture = textures[face.Points[2].TextureIndex - 1];
                            meshUVs.Add(new Vector2(tempTexture.X, tempTexture.Y));
                        }
                        {
                            var tempVertex = vertexs[face.Points[3].VertexIndex - 1];
                            meshVertices.Add(new Vector3(tempVertex.X, tempVertex.Y, tempVertex.Z));

                            var tempNormal = normals[face.Points[3].NormalIndex - 1];
                            meshNormals.Add(new Vector3(tempNormal.X, tempNormal.Y, tempNormal.Z));

                            var tempTexture = textures[face.Points[3].TextureIndex - 1];
                            meshUVs.Add(new Vector2(tempTexture.X, tempTexture.Y));
                        }
                    }

                    // Example: a triangle followed by a quad moves tri through 0, 3, 6 and 9,
                    // filling slots 0–8 and appending 9 vertices.
                    tri = tri + 3;
                }

                mesh.vertices = meshVertices.ToArray();
                mesh.normals = meshNormals.ToArray();
                mesh.uv = meshUVs.ToArray();

                // Set after the vertices, because Unity checks each triangle index against the
                // current vertex count.
                mesh.triangles = meshTriangles;
                meshFilter.mesh = mesh;
                meshRenderer.material = new Material(Shader.Find("Standard"));
            }

            return gameObject;
        }
    }
}
