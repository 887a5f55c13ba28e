/*
 * Reads a little-endian binary model and turns it into Unity meshes, materials and game objects,
 * or into OBJ text. The model is a list of nested chunks, each a 2-byte id and a 4-byte size that
 * counts its own 6-byte header. ParserItem3D walks the top-level chunks through Parse, which hands
 * mesh chunks to ParseMesh and material chunks to ParseMaterial; their readers append to
 * currentObject or currentMtl, the entry created last. Callers then gather texture paths with
 * GetMapUrls, supply bytes through SetTextures, and build output with GetResult and
 * GenerateGameObject or GetOBJ. Missing textures come from a cache or from download coroutines,
 * which share the owner's wwwDic so a file already being fetched is waited on rather than fetched
 * twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

namespace Fenbemex{
    public class SelfDefinedObjFormatAnalyzer : MonoBehaviour{

        //自定义OBJ格式的结构：以chunk为单位，每个chunk呢有如下层次结构：
        //[id][size][data...]
        //其中，id占两个字节，短整型。size占4个字节，整型，表示总的大小，由于有三层结构，所以第一层、第二层表示的size均为总的大小。

        private const int CHUNK_MESH_ID = 1;//mesh chunk，该chunk用来表示所有的mesh数据，每个mesh chunk，是由如下形式的结构组成的。
                                                //每个mesh由对应的顶点、UV、法线、三角形面组成，其中UV可有可无，如果没有，则为0。
        private const int CHUNK_MESH_VERTEX_ID = 11;//顶点
        private const int CHUNK_MESH_UV_ID = 12;//uv
        private const int CHUNK_MESH_FACE_ID = 13;//三角形面
        private const int CHUNK_MESH_MATERIAL_NAME = 14;//材质的字符值

        private const int CHUNK_MESH_FACE_SUB_ID = 131;//obj与vertex、uv、法向量空间不一致的问题
        private const int CHUNK_MTL_ID = 2;//材质chunk
        //材质chunk
        private const int CHUNK_MTL_DIFFUSE_COLOR_ID = 21;//漫反射颜色的chunk id
        private const int CHUNK_MTL_DIFFUSE_MAP_ID = 22;//漫反射贴图的chunk id
        private const int CHUNK_MTL_OPACITY_ID = 23;//透明度chunk
        private const int CHUNK_MTL_NAME = 24;//材质的字符值

        /// <summary>
        /// Key passed to SelfPlayerPrefs.GetString to get the asset number, which names the texture
        /// cache entry, the download path and the local maps folder.
        /// </summary>
        private string itemName;//下载的模型名字

        /// <summary>
        /// Kept in file order; GetOBJ shifts each object's indices by the vertex counts of the
        /// objects before it, so this order fixes the exported numbering.
        /// </summary>
        private List<ObjectVO> objects = new List<ObjectVO>();
        private List<MaterialVO> mtls = new List<MaterialVO>();

        /// <summary>
        /// Its Position is a single shared cursor: ReadChunkInfo seeks it to a header and leaves it
        /// at the data, where the sub-readers continue, so a reader must run straight after its
        /// header is read.
        /// </summary>
        private SelfByteArray data;//二进制数据
        /// <summary>
        /// Set by Parse each time a mesh chunk starts; every mesh sub-chunk reader writes into
        /// whichever object this holds at that moment.
        /// </summary>
        private ObjectVO currentObject;//当前正在解析的obj
        private MaterialVO currentMtl;//当前解析的材质

        public SelfDefinedObjFormatAnalyzer() {

        }
        /// <summary>
        /// Owner whose wwwDic maps a texture URL to its running WWW request; it is checked before
        /// each use because it may be null or destroyed.
        /// </summary>
        private CreateWorld thiz;
        /// <summary>
        /// Forces little-endian order and parses from the current Position over BytesAvailable
        /// bytes; results are appended to the existing lists, so a second call adds to the first
        /// call's objects and materials.
        /// </summary>
        public void ParserItem3D(SelfByteArray data, string name, CreateWorld thiz) {
            this.thiz = thiz;
            itemName = name;
            this.data = data;
            this.data.endian = SelfByteArray.LITTLE_ENDIAN;
            Parse((int)data.Position, (int)data.BytesAvailable);
        }

        //获取所有的贴图网络地址
        public List<string> GetMapUrls() {
            // One entry per material with a non-empty path, in material order, so a path shared by
            // two materials appears twice.
            List<string> mapUrls = new List<string>();
            foreach (MaterialVO mtl in mtls) {
                if (mtl.diffuseMapUrl.Length > 0) {
                    mapUrls.Add(mtl.diffuseMapUrl);
                }
            }
            return mapUrls;
        }

        //填充纹理字节数据
        public void SetTextures(List<string> mapUrls, List<byte[]> bitmapDatas) {
            // The two lists are read as parallel, with the path at i owning the bytes at i;
            // matching is by exact string, and a material whose path is absent keeps its earlier
            // bitmap data.
            foreach (MaterialVO mtl in mtls) {
                for (int i = 0; i < mapUrls.Count; i++) {
                    if (mtl.diffuseMapUrl == mapUrls[i]) {
                        mtl.diffuseBitmapData = bitmapDatas[i];
                        break;
                    }
                }
            }
        }

        //通过该函数，获取解析出来的mesh
        public List<MeshAndMaterial> GetResult() {
            // Empty objects and those GenerateMesh rejects are left out, so an index into the
            // result need not match an index into objects.
            List<MeshAndMaterial> result = new List<MeshAndMaterial>();
            foreach (ObjectVO vo in objects) {
                if (!vo.IsEmpty()) {
                    MeshAndMaterial mesh = GenerateMesh(vo);
                    if (mesh != null) {
                        result.Add(mesh);
                    }
                }
            }
            return result;
        }

        //打印解析信息
        public string GeDebugInfo(string mapRoot) {
            string rr = string.Empty;

            int i = 0;
            foreach (ObjectVO vo in objects) {
                rr += "物体：" + (i++) + "\n";
                rr += "\t顶点个数：" + vo.GetNumVertices() + "\n";
                rr += "\t三角形个数：" + vo.indices.Count / 3 + "\n";
                rr += "\t材质：" + vo.materialName + "\n";
                rr += "\n";
            }
            //还要打印材质的具体情况
            rr += "\n";
            foreach (MaterialVO vo in mtls) {
                rr += "材质：" + vo.name + "\n";

                //颜色转换成16进制形式，需要补零
                string hex = Convert.ToString(vo.diffuseColor, 16);
                for (int j = hex.Length; j < 6; j++) hex = hex.Insert(0, "0");

                rr += "\t颜色：0x" + hex + "\n";
                if (vo.diffuseMapUrl.Length > 0) {
                    rr += "\t贴图：" + mapRoot + vo.diffuseMapUrl + "\n";
                }
                rr += "\t透明度：" + vo.opacity + "\n";
                rr += "\n";
            }
            return rr;
        }

        //将自定义的格式转换成obj格式
        public string GetOBJ() {
            // Merges every object into one vertex, UV and index list; for example, if the first
            // object has 4 vertices, index 0 of the second becomes 4 here and 5 in the face line.
            List<float> vertices = new List<float>();
            List<float> uvs = new List<float>();
            List<int> faceVectorIndices = new List<int>();
            int numPreviousVertices = 0;
            for (int i = 0; i < objects.Count; i++) {
                ObjectVO vo = objects[i];
                for (int m = 0; m < vo.vertices.Count; m++) {
                    vertices.Add(vo.vertices[m]);
                }
                for (int m = 0; m < vo.uvs.Count; m++) {
                    uvs.Add(vo.uvs[m]);
                }
                foreach (int index in vo.indices) {
                    faceVectorIndices.Add(index + numPreviousVertices);
                }

                // After the loop this holds the total vertex count, which decides the face format
                // below.
                numPreviousVertices += vo.GetNumVertices();
            }
            // OBJ indices start at 1; faces name UVs too when every vertex has one.
            System.Text.StringBuilder obj = new System.Text.StringBuilder();
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            // The i + 2 bound drops a trailing incomplete triple instead of reading past the list.
            for (int i = 0; i + 2 < vertices.Count; i += 3) {
                obj.AppendFormat(invariant, "v {0} {1} {2}\n", vertices[i], vertices[i + 1], vertices[i + 2]);
            }
            for (int i = 0; i + 1 < uvs.Count; i += 2) {
                obj.AppendFormat(invariant, "vt {0} {1}\n", uvs[i], uvs[i + 1]);
            }
            // UV form only when the UV pair count equals the total vertex count, e.g. 8 vertices
            // with 16 UV floats; one object without UVs makes the counts differ and every face
            // uses the plain form.
            string face = uvs.Count / 2 == numPreviousVertices ? "f {0}/{0} {1}/{1} {2}/{2}\n" : "f {0} {1} {2}\n";
            for (int i = 0; i + 2 < faceVectorIndices.Count; i += 3) {
                obj.AppendFormat(face, faceVectorIndices[i] + 1, faceVectorIndices[i + 1] + 1, faceVectorIndices[i + 2] + 1);
            }
            return obj.ToString();
        }








        //==============================================================================
        //Private
        //==============================================================================


        //解析chunk的头信息，包括id(2字节)，size(包括chunk的头、所有层次的data的size)，data开始的索引位置
        private ChunkInfo ReadChunkInfo(int dataPosition) {
            // Seeks absolutely, so a caller can jump to any header without caring where the
            // previous read stopped.
            data.Position = (uint)dataPosition;
            ChunkInfo chunk = new ChunkInfo();
            chunk.id = data.ReadShort();
            chunk.size = data.ReadInt();
            // The size includes the 6-byte header: a chunk at 100 with size 18 has 12 data bytes
            // starting at 106, and the next chunk starts at 118.
            chunk.dataSize = chunk.size - 6;
            //chunk data的开始位置以及chunk的下一个位置
            chunk.dataPosition = (int)data.Position;
            chunk.nextChunkPosition = dataPosition + chunk.size;
            return chunk;
        }

        //读取chunk，检查到chunk id，执行对应的子解析器函数，并重复执行。最终检查到文件尾停止执行。
        private void Parse(int dataPosition, int bytesAvailable) {
            // Fewer than 6 bytes cannot hold a header, which ends the recursion at the end of the
            // data.
            if (bytesAvailable < 6) {
                return;
            }
            //先解析头
            ChunkInfo chunk = ReadChunkInfo(dataPosition);
            // Unknown ids are only logged; the header size still lets the walk skip over them.
            switch (chunk.id) {
                case CHUNK_MESH_ID: {
                        currentObject = new ObjectVO();
                        objects.Add(currentObject);
                        ParseMesh(chunk.dataPosition, chunk.dataSize);
                    }
                    break;
                case CHUNK_MTL_ID: {
                        currentMtl = new MaterialVO();
                        mtls.Add(currentMtl);
                        ParseMaterial(chunk.dataPosition, chunk.dataSize);
                    }
                    break;
                default: {
                        Debug.Log("未识别的chunk id：" + chunk.id);
                    }
                    break;
            }
            //递归地读取
            Parse(chunk.nextChunkPosition, bytesAvailable - chunk.size);
        }

        //解析mesh chunk
        private void ParseMesh(int dataPosition, int bytesAvailable) {
            // Walks sub-chunks inside one mesh chunk by the same header rules until fewer than 6
            // bytes remain.
            while (bytesAvailable >= 6) {
                ChunkInfo chunk = ReadChunkInfo(dataPosition);
                switch (chunk.id) {
                    // Each reader starts where ReadChunkInfo left the cursor, at the first data
                    // byte of this sub-chunk.
                    case CHUNK_MESH_VERTEX_ID: {
                            ReadVertices(chunk.dataSize);
                        }
                        break;
                    case CHUNK_MESH_UV_ID: {
                            ReadUvs(chunk.dataSize);
                        }
                        break;
                    case CHUNK_MESH_FACE_ID: {
                            ParseFace(chunk.dataSize);
                        }
                        break;
                    case CHUNK_MESH_MATERIAL_NAME: {
                            //顶点的相关属性是根据材质名称
                            currentObject.materialName = ReadName(chunk.dataSize);
                        }
                        break;
                    default: {
                            Debug.Log("未识别的chunk id：" + chunk.id);
                        }
                        break;
                }
                // Advancing by the header size, not by what the reader consumed, keeps the next
                // header aligned even if a reader reads fewer bytes than the chunk holds.
                dataPosition = chunk.nextChunkPosition;
                bytesAvailable -= chunk.size;
            }
        }

        //读取三角形面
        private void ParseFace(int dataSize) {
            // Indices are 2-byte unsigned shorts, so a face chunk of 12 data bytes gives 6 indices,
            // i.e. 2 triangles; an odd trailing byte is skipped.
            for (int i = 0; i < dataSize / 2; i++) {
                // The ushort cast maps the signed read into 0 to 65535, so a stored -1 becomes
                // index 65535.
                currentObject.indices.Add((ushort)data.ReadShort());
            }
        }

        //解析材质
        private void ParseMaterial(int dataPosition, int bytesAvailable) {
            while (bytesAvailable >= 6) {
                ChunkInfo chunk = ReadChunkInfo(dataPosition);
                switch (chunk.id) {
                    case CHUNK_MTL_DIFFUSE_COLOR_ID: {
                            // Reads 4 bytes as a packed RGB integer, which GenerateMaterial later
                            // splits into red, green and blue.
                            currentMtl.diffuseColor = data.ReadInt();
                        }
                        break;
                    case CHUNK_MTL_DIFFUSE_MAP_ID: {
                            // All dataSize bytes are taken as the path, each byte decoded on its
                            // own with Encoding.Default.
                            string url = string.Empty;
                            for (int i = 0; i < chunk.dataSize; i++) {
                                byte[] bytes = new byte[1];
                                bytes[0] = data.ReadByte();
                                url += System.Text.Encoding.Default.GetString(bytes);
                            }
                            // Backslashes become slashes and only the text after the last dot is
                            // lowercased, so "Maps\Wood.JPG" becomes "Maps/Wood.jpg"; a path with
                            // no dot keeps its case.
                            url = url.Replace(@"\", "/");
                            string[] tem = url.Split(new char[] { '.' });
                            if (tem.Length > 1) {
                                tem[tem.Length - 1] = tem[tem.Length - 1].ToLower();
                                string str = string.Empty;
                                for (int i = 0; i < tem.Length; i++) {
                                    str += tem[i];
                                    if (i != tem.Length - 1)
                                        str += ".";
                                }
                                url = str;
                            }
                            currentMtl.diffuseMapUrl = url;
                        }
                        break;
                    case CHUNK_MTL_OPACITY_ID: {
                            // A value below 0.99 later selects the transparent shader and sets the
                            // material alpha.
                            currentMtl.opacity = data.ReadFloat();
                        }
                        break;
                    case CHUNK_MTL_NAME: {
                            currentMtl.name = ReadName(chunk.dataSize);
                        }
                        break;
                    default: {
                            Debug.Log("未识别的chunk id：" + chunk.id);
                        }
                        break;
                }
                dataPosition = chunk.nextChunkPosition;
                bytesAvailable -= chunk.size;
            }
        }

        //读取三维顶点
        private void ReadVertices(int dataSize) {
            // Floats come as consecutive x, y, z triples; any bytes beyond a multiple of 4 are not
            // read.
            for (int i = 0; i < dataSize / 4; i++) {
                currentObject.vertices.Add(data.ReadFloat());
            }
        }

        //读取名称
        private string ReadName(int dataSize) {
            // Reads all dataSize bytes, each decoded separately with Encoding.Default, and returns
            // them joined.
            string name = string.Empty;
            for (int i = 0; i < dataSize; i++) {
                byte[] bytes = new byte[1];
                bytes[0] = data.ReadByte();
                name += System.Text.Encoding.Default.GetString(bytes);
            }
            return name;
        }

        //读取uv
        private void ReadUvs(int dataSize) {
            // Floats are stored as u, v pairs, one pair per vertex when present.
            for (int i = 0; i < dataSize / 4; i++) {
                currentObject.uvs.Add(data.ReadFloat());
            }
        }

        //根据材质名称，获取对应的材质信息
        private MaterialVO GetMtlByName(string name) {
            // Returns the first material whose name matches exactly; null makes GenerateMaterial
            // fall back to plain gray.
            foreach (MaterialVO vo in mtls) {
                if (vo.name == name) {
                    return vo;
                }
            }
            return null;
        }

        //生成最终可用的网格数据
        public GameObject GenerateGameObject(MeshAndMaterial mam) {
            // The new object starts at y -100000 and nothing here moves it.
            GameObject obj = new GameObject("part");
            obj.transform.position = new Vector3(0f, -100000f, 0f);
            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the mesh's current vertex array.
            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
            MeshFilter filter = obj.AddComponent<MeshFilter>();

            Mesh mesh = new Mesh();
            mesh.vertices = mam.vertexs;
            mesh.triangles = mam.triangles;
            mesh.uv = mam.uvs;
            mesh.normals = mam.normals;

            filter.mesh = mesh;
            //材质
            renderer.material = GenerateMaterial(mam.materialName);
            return obj;
        }

        //生成材质
        private Material GenerateMaterial(string materialName) {
            MaterialVO mtllib = GetMtlByName(materialName);
            // Standard shader by default; Transparent/Diffuse when the matched material's opacity
            // is below 0.99.
            Shader shader = Shader.Find("Standard");
            if (mtllib != null && mtllib.opacity < 0.99) {
                shader = Shader.Find("Transparent/Diffuse");
            }
            var material = new Material(shader);

            if (mtllib != null) {
                // Three cases: bytes supplied through SetTextures, only a path known, or neither,
                // in which case the packed diffuse color is used.
                if (mtllib.diffuseBitmapData != null) {
                    string assetNoTemp = SelfPlayerPrefs.GetInstance.GetString(itemName);
                    Texture2D texture = TextureCache.GetInstance.GetModelTexture2D(assetNoTemp, mtllib.diffuseMapUrl, mtllib.diffuseBitmapData);
                    if (texture)
                        material.mainTexture = texture;
                } else if (mtllib.diffuseMapUrl.Length > 0) {
                    //自定义格式一般是pvr.ccz格式的，由后台的optimize目录生成，现在要全部保存为jpg格式
                    string assetNoTemp = SelfPlayerPrefs.GetInstance.GetString(itemName);
                    // Any extension other than .jpg or .png is swapped for .jpg, e.g. "maps/a.tga"
                    // becomes "maps/a.jpg"; a path without a dot is logged and cleared so no
                    // texture is looked for.
                    if (!mtllib.diffuseMapUrl.EndsWith(".jpg") && !mtllib.diffuseMapUrl.EndsWith(".png")) {
                        if (mtllib.diffuseMapUrl.LastIndexOf('.') < 0) {
                            Debug.Log("materialVO.diffuseMapUrl数据有误:" + mtllib.diffuseMapUrl);
                            mtllib.diffuseMapUrl = string.Empty;
                        } else {
                            mtllib.diffuseMapUrl = mtllib.diffuseMapUrl.Replace(mtllib.diffuseMapUrl.Substring(mtllib.diffuseMapUrl.LastIndexOf('.')), ".jpg");
                        }
                    }

                    if (mtllib.diffuseMapUrl.Length > 0) {
                        //首先到本地去查找改纹理是否存在
                        Texture2D texture = TextureCache.GetInstance.GetModelTexture2D(assetNoTemp, mtllib.diffuseMapUrl, null);
                        if (texture) {
                            material.mainTexture = texture;
                        } else {
                            // The download URL joins a fixed base, the asset number and the
                            // relative path; with an empty asset number a warning is queued
                            // instead of a download.
                            string filePath = "http://images.example/deco/item/" + assetNoTemp + "/" + mtllib.diffuseMapUrl;
                            if (assetNoTemp == string.Empty) {
                            WarningManager.errors.Add(new WarningModel("找不到AssetNo！", null, null, 1f, "确定", "取消", null));
                            }
                            else
                            {
                                // The coroutine runs on this component and sets the texture later,
                                // so the material returned now starts untextured.
                                base.StartCoroutine(LoadSelfTexture(filePath, material));
                            }
                        }
                    }
                } else {
                    // For example 0x3366 gives "3366", padded to "003366", so R is 0, G 51 and B
                    // 102, which gives the color 0, 0.2, 0.4.
                    string hex = Convert.ToString(mtllib.diffuseColor, 16);
                    for (int i = hex.Length; i < 6; i++) hex = hex.Insert(0, "0");

                    byte colorR = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    byte colorG = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    byte colorB = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    byte colorA = byte.Parse("FF", System.Globalization.NumberStyles.HexNumber);
                    material.color = new Color(colorR / 255f, colorG / 255f, colorB / 255f, colorA / 255f);
                }
                // Runs after the texture or color is set, so only alpha changes and the RGB
                // already chosen is kept.
                if (mtllib.opacity < 0.99) {
                    material.color = new Color(material.color.r, material.color.g, material.color.b, mtllib.opacity);
                }
            } else {
                //设置为灰色
                material.color = new Color(0.5f, 0.5f, 0.5f);
            }

            return material;
        }


        //根据最后的got顶点和索引数据，计算出重新考虑法线的顶点数据
        private MeshAndMaterial GenerateMesh(ObjectVO vo) {
            // Groups the flat float lists into Vector3 triples and Vector2 pairs; an object
            // without UVs yields an empty UV array.
            List<Vector3> vectors = new List<Vector3>();
            for (int i = 0; i < vo.vertices.Count; i += 3) {
                vectors.Add(new Vector3(vo.vertices[i], vo.vertices[i + 1], vo.vertices[i + 2]));
            }

            List<Vector2> uvs = new List<Vector2>();
            if (vo.uvs.Count == 0) {

            } else {
                for (int i = 0; i < vo.uvs.Count; i += 2) {
                    uvs.Add(new Vector2(vo.uvs[i], vo.uvs[i + 1]));
                }
            }
            //UV的个数与顶点的个数成正比，唉，实在不理解自定义格式设计为什么要分开存储顶点和UV
            //索引
            List<int> indices = vo.indices;
            // One zero normal per vertex, to which the normal of each triangle using that vertex
            // is added below.
            List<Vector3> normals = new List<Vector3>();

            for (int i = 0; i < vectors.Count; i++) {
                normals.Add(new Vector3(0f, 0f, 0f));
            }

            //当需要载入大型模型的时候报错
            if (vectors.Count > 65535) {
                Debug.Log("BUG:模型顶点数超过65535");
                return null;
            }
            for (int i = 0; i < indices.Count; i += 3) {
                //得到每一个三角形的三个顶点索引
                int index1 = indices[i];
                int index2 = indices[i + 1];
                int index3 = indices[i + 2];
                //判断是否异常
                if (index1 < 0 || index1 >= vectors.Count) {
                    indices[i] = 0;
                    indices[i + 1] = 0;
                    indices[i + 2] = 0;
                    continue;
                }
                if (index2 < 0 || index2 >= vectors.Count) {
                    indices[i] = 0;
                    indices[i + 1] = 0;
                    indices[i + 2] = 0;
                    continue;
                }
                if (index3 < 0 || index3 >= vectors.Count) {
                    indices[i] = 0;
                    indices[i + 1] = 0;
                    indices[i + 2] = 0;
                    continue;
                }

                //得到每个顶点的坐标
                Vector3 p1 = vectors[index1];
                Vector3 p2 = vectors[index2];
                Vector3 p3 = vectors[index3];
                // The normal is the cross product of differences of the unit edge directions: for
                // (0,0,0), (1,0,0), (0,1,0) the sum below is (0, 0, 2.414), which normalizes to
                // (0, 0, 1).
                Vector3 n1 = (p1 - p2).normalized;
                Vector3 n2 = (p2 - p3).normalized;
                Vector3 n3 = (p3 - p1).normalized;

                float d1x = n2.x - n1.x;
                float d1y = n2.y - n1.y;
                float d1z = n2.z - n1.z;
                float d2x = n3.x - n1.x;
                float d2y = n3.y - n1.y;
                float d2z = n3.z - n1.z;
                float d1d2x = d2z * d1y - d2y * d1z;
                float d1d2y = d2x * d1z - d2z * d1x;
                float d1d2z = d2y * d1x - d2x * d1y;
                //标准化，法向量的定义推出
                float value = (float)Math.Sqrt(d1d2x * d1d2x + d1d2y * d1d2y + d1d2z * d1d2z);
                // A degenerate triangle gives a zero vector, which is left as is and adds nothing
                // to its vertices.
                if (value > 0) {
                    d1d2x /= value;
                    d1d2y /= value;
                    d1d2z /= value;
                }
                // Normals are summed per vertex and not normalized here, so a vertex shared by two
                // coplanar triangles ends with length 2.
                normals[index1] = new Vector3(normals[index1].x + d1d2x, normals[index1].y + d1d2y, normals[index1].z + d1d2z);
                normals[index2] = new Vector3(normals[index2].x + d1d2x, normals[index2].y + d1d2y, normals[index2].z + d1d2z);
                normals[index3] = new Vector3(normals[index3].x + d1d2x, normals[index3].y + d1d2y, normals[index3].z + d1d2z);
            }

            // Triangles include collapsed 0,0,0 entries, which draw nothing but keep the index
            // count a multiple of 3.
            return new MeshAndMaterial() { vertexs = vectors.ToArray(), normals = normals.ToArray(), uvs = uvs.ToArray(), triangles = indices.ToArray(), materialName = vo.materialName };
        }

        //导入自定义格式的纹理
        private IEnumerator LoadSelfTexture(string filepath, Material mtl) {
            // Paths that are not http URLs become file URLs so WWW can read them.
            if (!filepath.StartsWith("http")) {
                filepath = "file://" + filepath;
            }
            //在Create中有重复的方法，再次检查
            if (thiz && thiz.wwwDic.ContainsKey(filepath)) {
                while (true) {
                    //判断经CreateWorld中有没有下载完成该图片，如果下载完成，会替换UnityEngine.Texture2D，所以当前这行代码的不会执行
                    string assetNo = SelfPlayerPrefs.GetInstance.GetString(itemName);
                    // The file name is the text after the last slash, the same name
                    // DownloadSelfTextureSuccess uses when it saves.
                    string fileName = filepath.Substring(filepath.LastIndexOf("/") + 1, filepath.Length - filepath.LastIndexOf("/") - 1);
                    string modelPath = Application.persistentDataPath + "/Model/" + assetNo + "/maps/" + fileName;
                    string modelPath1 = modelPath;
                    if (modelPath1.EndsWith(".jpg"))
                    {
                        // The other download may have saved the .pkm form, so both names are
                        // checked.
                        modelPath1 = modelPath.Replace(".jpg", ".pkm");
                    }
                    if ( File.Exists(modelPath) || File.Exists(modelPath1) )
                    {

                        Texture2D texture = TextureCache.GetInstance.GetModelTexture2D(assetNo, "maps/" + fileName, null);
                        if (texture) {
                            if (File.Exists(modelPath)) {
                                Debug.Log("相同纹理下载完成,等待加载纹理中的模型 替换纹理:" + modelPath);
                            } else {
                                Debug.Log("相同纹理下载完成,等待加载纹理中的模型 替换纹理:" + modelPath1);
                            }
                            mtl.mainTexture = texture;
                            yield break;
                        }
                    }
                    // The other download has ended without leaving a texture, so stop waiting.
                    if (!thiz.wwwDic.ContainsKey(filepath)) {
                        yield break;
                    }
                    yield return new WaitForSeconds(1f);
                }
            }
            // For a .jpg URL, the .pkm file at the same path is tried first; on success the .jpg
            // request below is not made.
            if (filepath.EndsWith(".jpg")) {
                string ext = ".jpg";
                ext = ".pkm";
                string specialFilePath = filepath.Replace(".jpg", ext);
                WWW specialWWW = new WWW(specialFilePath);
                if (thiz && !thiz.wwwDic.ContainsKey(filepath)) {
                    // Registered under the .jpg URL, the key that waiting coroutines and the
                    // cleanup in DownloadSelfTextureSuccess both use.
                    thiz.wwwDic.Add(filepath, specialWWW);
                }
                yield return specialWWW;
                // On error the key is removed so the .jpg request below can register itself.
                if (!string.IsNullOrEmpty(specialWWW.error)) {
                    if (thiz != null) {
                        thiz.wwwDic.Remove(filepath);
                        Debug.Log("没有找到" + ext + "格式的图片(路径:" + specialFilePath + ")");
                    }
                    specialWWW.Dispose();
                } else if (specialWWW.isDone) {
                    StartCoroutine(DownloadSelfTextureSuccess(specialWWW, specialFilePath, mtl));
                    yield break;
                }
            }


            // Reached for non-.jpg paths or when the .pkm request failed or did not finish.
            WWW www = new WWW(filepath);
            if (thiz && !thiz.wwwDic.ContainsKey(filepath)) {
                thiz.wwwDic.Add(filepath, www);
            }
            yield return www;
            // A failed request removes its key, so a coroutine waiting on this URL stops at its
            // next check.
            if (!string.IsNullOrEmpty(www.error)) {
                if (thiz != null) {
                    if (thiz.ProgressTipLabel != null)
                        thiz.ProgressTipLabel.text = "纹理下载出错！";
                    thiz.wwwDic.Remove(filepath);
                    Debug.Log("没有找到jpg格式的图片(路径:" + filepath + ")");
                }
                www.Dispose();
            } else if (www.isDone) {
                StartCoroutine(DownloadSelfTextureSuccess(www, filepath, mtl));
            }
        }

        /// <summary>
        /// Saves the downloaded bytes to the maps folder under the persistent data path, builds the
        /// cached texture from them, assigns it to the material and then frees the URL's wwwDic
        /// entry.
        /// </summary>
        private IEnumerator DownloadSelfTextureSuccess(WWW www, string filepath, Material mtl) {
            string assetNo = SelfPlayerPrefs.GetInstance.GetString(itemName);
            string savePath = Application.persistentDataPath + "/Model/" + assetNo + "/maps";
            string imageName = filepath.Substring(filepath.LastIndexOf("/") + 1, filepath.Length - filepath.LastIndexOf("/") - 1);
            if (!Directory.Exists(savePath)) {
                Directory.CreateDirectory(savePath);
            }
            Debug.Log("保存文件的路径:" + savePath + "/" + imageName);
            // An empty body is treated as failure, so the file is neither saved nor used, and the
            // download is no longer counted as running.
            if (www.bytes.Length == 0) {
                Debug.Log("文件下载失败???");
                if (thiz != null) {
                    thiz.wwwDic.Remove(filepath.Replace(".pvr.ccz", ".jpg").Replace(".pkm",".jpg"));
                }
                www.Dispose();
                yield break;
            }
            // An existing file is not overwritten, but the texture is still built from the new
            // bytes.
            if (!File.Exists(savePath + "/" + imageName)) {
                Stream f = File.Create(savePath + "/" + imageName);
                f.Write(www.bytes, 0, www.bytes.Length);
                f.Close();
                f.Dispose();
            }
            // Keyed as "maps/" plus the file name, the same key the polling loop in
            // LoadSelfTexture asks the cache for.
            Texture2D texture = TextureCache.GetInstance.GetModelTexture2D(assetNo, "maps/" + imageName, www.bytes);
            if (texture) {
                Debug.Log("替换纹理:" + savePath + "/" + imageName);
                mtl.mainTexture = texture;
            }

            //放在这里删除，不仅是为了优化资源，也是为了能判断出当前有几个预览相同纹理的模型还在下载纹理，如果被替换的.jpg与本地的.jpg比较，可能仍会创建很多个相同WWW的同时被使用下载
            if (thiz != null) {
                // Maps the downloaded name back to the registered key, e.g. ".../a.pkm" becomes
                // ".../a.jpg".
                filepath = filepath.Replace(".pvr.ccz", ".jpg").Replace(".pkm",".jpg");
                thiz.wwwDic.Remove(filepath);
            }
            www.Dispose();
        }
    }
}
