/*
 * Reads OBJ text line by line into vertex, normal and texture lists that belong to the whole file,
 * plus a face list per group. Each "g" or "o" line starts a new group, even when the name repeats.
 * Faces that appear before any group go into "default". Each group's face list becomes an array at
 * the end of Analyze.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Fenbemex
{
    /// <summary>
    /// Parses Wavefront OBJ text into groups. Face indices are 1-based over the whole file, so
    /// every group shares the file's vertex, normal and texture lists.
    /// </summary>
    public class ObjFormatAnalyzer
    {
        public class Vector
        {
            public float X, Y, Z;
        }

        public class FacePoint
        {
            public int VertexIndex, TextureIndex, NormalIndex;
        }

        public class Face
        {
            public FacePoint[] Points;
            public bool IsQuad { get { return Points.Length == 4; } }
        }

        public class Group
        {
            public string name;
            public List<Vector> VertexArr;
            public List<Vector> VertexNormalArr;
            public List<Vector> VertexTextureArr;
            public Face[] FaceArr;
        }

        public List<Group> GroupList = new List<Group>();

        private List<Vector> vertexs = new List<Vector>();
        private List<Vector> normals = new List<Vector>();
        private List<Vector> textures = new List<Vector>();
        /// <summary>
        /// Kept parallel to GroupList, so the faces of group i are in entry i.
        /// </summary>
        private List<List<Face>> groupFaces = new List<List<Face>>();

        public void Analyze(string text)
        {
            List<Face> faces = null;
            foreach (var line in text.Split('\n'))
            {
                // Trimming removes a trailing '\r' from lines that end in "\r\n".
                var parts = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                switch (parts[0])
                {
                    case "v":
                        vertexs.Add(ReadVector(parts));
                        break;
                    case "vn":
                        normals.Add(ReadVector(parts));
                        break;
                    case "vt":
                        textures.Add(ReadVector(parts));
                        break;
                    case "g":
                    case "o":
                        // A name made of several words is joined again with single spaces.
                        faces = AddGroup(parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : "default");
                        break;
                    case "f":
                        if (faces == null)
                            faces = AddGroup("default");
                        faces.Add(ReadFace(parts));
                        break;
                }
            }
            // Face arrays are filled only after the whole text has been parsed.
            for (var i = 0; i < GroupList.Count; ++i)
                GroupList[i].FaceArr = groupFaces[i].ToArray();
        }

        private List<Face> AddGroup(string name)
        {
            // Each group stores references to the shared lists, not copies. Vertices read after a
            // group starts still belong to that group.
            GroupList.Add(new Group { name = name, VertexArr = vertexs, VertexNormalArr = normals, VertexTextureArr = textures });
            groupFaces.Add(new List<Face>());
            return groupFaces[groupFaces.Count - 1];
        }

        // Missing components (a "vt" with only u and v) stay 0.
        private static Vector ReadVector(string[] parts)
        {
            var v = new Vector();
            v.X = float.Parse(parts[1], CultureInfo.InvariantCulture);
            v.Y = parts.Length > 2 ? float.Parse(parts[2], CultureInfo.InvariantCulture) : 0;
            v.Z = parts.Length > 3 ? float.Parse(parts[3], CultureInfo.InvariantCulture) : 0;
            return v;
        }

        // Points are "v", "v/vt", "v//vn" or "v/vt/vn"; an index left out is 0.
        private static Face ReadFace(string[] parts)
        {
            // The face has one point per token after "f". For example, "f 1 2 3 4" gives four
            // points, so IsQuad is true.
            var face = new Face { Points = new FacePoint[parts.Length - 1] };
            for (var i = 1; i < parts.Length; ++i)
            {
                var idx = parts[i].Split('/');
                var point = new FacePoint();
                point.VertexIndex = int.Parse(idx[0]);
                // An empty middle part means no texture index. For example, "3//7" splits into
                // ["3", "", "7"] and gives vertex 3, texture 0, normal 7.
                point.TextureIndex = idx.Length > 1 && idx[1].Length > 0 ? int.Parse(idx[1]) : 0;
                point.NormalIndex = idx.Length > 2 ? int.Parse(idx[2]) : 0;
                face.Points[i - 1] = point;
            }
            return face;
        }
    }
}
