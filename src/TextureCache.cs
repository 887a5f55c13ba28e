/*
 * Loads model textures from local files or supplied image bytes and caches each Texture2D, so a
 * repeat request returns the same instance. m_textureCacheDic maps a key (the file path, or an MD5
 * of the bytes) to its texture. m_modelTextureDic lists the keys loaded for each assetNo, so one
 * model's textures can be destroyed together. GetModelTexture2D first tries a .pkm ETC1 file next
 * to the requested name and only then the file itself, looking in streamingAssetsPath before
 * persistentDataPath. Decoded RGB24 images are repacked to RGB565 with 8x8 ordered dithering.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texture2D缓存(单例)
/// </summary>
public class TextureCache
{
    private Dictionary<string, Texture2D> m_textureCacheDic;
  
    /// <summary>
    /// Each key is added to a list here only when it is first added to m_textureCacheDic, so every
    /// listed key appears once and exists in the cache until it is removed from both.
    /// </summary>
    private Dictionary<string, List<string>> m_modelTextureDic;

    private static TextureCache m_instance;
    public static TextureCache GetInstance
	{
        get
        {
            if (m_instance == null)
            {
                // Created lazily on first access; both dictionaries must exist before any other
                // member is used.
                m_instance = new TextureCache();
                m_instance.m_textureCacheDic = new Dictionary<string, Texture2D>();
                m_instance.m_modelTextureDic = new Dictionary<string, List<string>>();
            }
            return m_instance;
        }
        // Assignments to GetInstance are ignored.
        set { }
	}

    /// <summary>
    /// 获取纹理资源
    /// </summary>
    /// <returns>The model text ure2 d.</returns>
    /// <param name="filename">Filename.</param>
    public Texture2D GetModelTexture2D(string assetNo, string filename, byte[] bytes = null)
    {
        if (assetNo == string.Empty)
        {
            return null;
        }
        // FindEtc1Texture returns null for any suffix other than .jpg or .pkm, so e.g. "wall.png"
        // goes straight to the file lookup below. Its suffix parsing needs a '.' in filename: with
        // none, LastIndexOf gives -1 and Substring throws.
        Texture2D texture2D = FindEtc1Texture(assetNo,filename);
        if(texture2D){
            //assetNo文件下是否有>Etc1 texture
            return texture2D;
        }
        string path = Application.streamingAssetsPath + "/Model/" + assetNo + "/" + filename;
        if(!File.Exists(path)){
            path = Application.persistentDataPath + "/Model/" + assetNo + "/" + filename;
        }
        if (!File.Exists(path))
        {
            // Without bytes, a missing file gives null and nothing is cached, so a later call can
            // still find the file.
            if (bytes == null)
            {
                Debug.Log("本地找不到资源(可能正在下载...)" + path);
            }
            else
            {
                //判断Md5
                string md5Key = DES.GetMD5(Convert.ToBase64String(bytes));
                // The key is the MD5 of the bytes written as Base64 text, so equal byte arrays
                // share one texture and different ones never do.
                if (m_textureCacheDic.ContainsKey(md5Key))
                {
                    return m_textureCacheDic[md5Key];
                }
                else
                {
                    // The 1x1 size is a placeholder; LoadImage resizes the texture to the decoded
                    // image.
                    Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB4444, false);
                    texture.LoadImage(bytes);
                    texture.Compress(false);
                    m_textureCacheDic.Add(md5Key, texture);
                    if (!m_modelTextureDic.ContainsKey(assetNo))
                    {
                        m_modelTextureDic.Add(assetNo, new List<string>());
                    }
                    m_modelTextureDic[assetNo].Add(md5Key);
                    Debug.Log("以纹理数据MD5值作为key, 添加到纹理缓存 key = " + md5Key);
                    return texture;
                }
            }
            return null;
        }
        // Checked only after a file is found, so the key is the full path that was actually
        // located.
        if(m_textureCacheDic.ContainsKey(path)){
            return m_textureCacheDic[path];
        }
        FileStream fileStream = new FileStream(path,FileMode.Open,FileAccess.Read);
        byte[] textureBytes = new byte[fileStream.Length];
        fileStream.Read(textureBytes, 0, (int)fileStream.Length);
        Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB4444, false);
        tex.LoadImage(textureBytes);
        tex.Compress(false);
        fileStream.Close();
        fileStream.Dispose();
        fileStream = null;

        // The format tested is the one left after Compress. A texture still in RGB24 is repacked
        // to 16-bit RGB565; ARGB32 and any other format are kept as they are.
        if(tex.format.ToString() == "ARGB32"){
        }else if(tex.format.ToString() == "RGB24"){
            // The pixels must be read before Resize, which discards the texture's contents; the
            // 2-bytes-per-pixel data is then loaded and uploaded by Apply.
            byte[] rawDatas = ConvertRGB888ToRGB565(tex);
            tex.Resize(tex.width, tex.height, TextureFormat.RGB565, false);
            tex.LoadRawTextureData(rawDatas);
            tex.Apply();
        }
        m_textureCacheDic.Add(path,tex);
        if(!m_modelTextureDic.ContainsKey(assetNo)){
            m_modelTextureDic.Add(assetNo,new List<string>());
        }
        m_modelTextureDic[assetNo].Add(path);

        return tex;
    }

    /// <summary>
    /// 清除所有模型缓存贴图
    /// </summary>
    public void CleanAllModelTexture2D()
    {
        foreach (var item in m_textureCacheDic)
        {
            Texture2D texture = item.Value;
            // Destroys every cached texture, including ones still referenced elsewhere; both
            // dictionaries are cleared together so no key is left pointing at a destroyed texture.
            UnityEngine.Object.Destroy(texture);
        }
        m_textureCacheDic.Clear();
        m_modelTextureDic.Clear();
    }

    /// <summary>
    /// 清除指定模型的缓存贴图
    /// </summary>
    public void CleanModelTexture2D(string itemNo)
    {
        // The asset key is the string stored under itemNo, not itemNo itself.
        string assetNo = SelfPlayerPrefs.GetInstance.GetString(itemNo);
        if(m_modelTextureDic.ContainsKey(assetNo)){
            List<string> textureKey = m_modelTextureDic[assetNo];
            for(int i = textureKey.Count - 1; i >= 0; --i){
                string k = textureKey[i];
                Texture2D texture = m_textureCacheDic[k];
                m_textureCacheDic.Remove(k);
                UnityEngine.Object.Destroy(texture);                
            }
            m_modelTextureDic.Remove(assetNo);
        }
    }






    /// <summary>
    /// Loads a zlib-compressed PVRTC texture. A .jpg name becomes "&lt;name&gt;.pvr.ccz", and a
    /// .ccz name is used as given. The file is read whole, its first 16 bytes are skipped, and the
    /// rest is inflated with Ionic.Zlib. The inflated data then loses a 52-byte header before being
    /// loaded as PVRTC_RGB2 raw data in linear color space. For example, a 1000-byte file passes
    /// 984 bytes to the decompressor.
    /// </summary>
    public Texture2D FindPvrTexture(string assetNo,string filename){
        //贴图压缩为PVR, 格式转换为ccz, 加载解压
        //拿到压缩贴图地址
        string compressSuffix = filename.Substring(filename.LastIndexOf('.'));
        // Other suffixes give null without touching the disk.
        if (compressSuffix != ".jpg" && compressSuffix != ".ccz") return null;
        string compressName = string.Empty;

        if (compressSuffix == ".ccz")
            compressName = filename;
        else  compressName = filename.Substring(0, filename.LastIndexOf('.')) + ".pvr.ccz";

        string path = Application.streamingAssetsPath + "/Model/" + assetNo + "/" + compressName;
        if(!File.Exists(path)){
            path = Application.persistentDataPath + "/Model/" + assetNo + "/" + compressName;
        }
        if (File.Exists(path))
        {
            //检查缓存中是否存在
			if(m_textureCacheDic.ContainsKey(path)){
				return m_textureCacheDic[path];
			}

            //存在则读取进内存并解压
            FileStream fileStream = new FileStream(path,FileMode.Open,FileAccess.Read);

            byte[] textureBytes = new byte[fileStream.Length];

            fileStream.Read(textureBytes, 0, (int)fileStream.Length);
            fileStream.Close();
            fileStream.Dispose();
            fileStream = null;
			//解压 移除前16个byte
			int startIndex = 16;
			byte[] pvrData = new byte[textureBytes.Length - startIndex];
			Buffer.BlockCopy(textureBytes, startIndex, pvrData, 0, textureBytes.Length - startIndex);
			//解压
			byte[] pvrRawData = Ionic.Zlib.ZlibStream.UncompressBuffer(pvrData);
			//取pvr raw data
			//前52个byte 是头文件, 解析出大小
			startIndex = 52;
			byte[] rawData = new byte[pvrRawData.Length - startIndex];
			Buffer.BlockCopy(pvrRawData, startIndex, rawData, 0, pvrRawData.Length - startIndex);
            //解析pvr文件头
            int raw_w = BitConverter.ToInt32(pvrRawData, 4);
			int raw_h = BitConverter.ToInt32(pvrRawData, 8);
			Texture2D tex = new Texture2D(raw_w,raw_h,TextureFormat.PVRTC_RGB2, false, true);
			tex.LoadRawTextureData(rawData);
			tex.Apply();
			//缓存贴图
			m_textureCacheDic.Add(path,tex);
			if(!m_modelTextureDic.ContainsKey(assetNo)){
				m_modelTextureDic.Add(assetNo,new List<string>());
			}
			m_modelTextureDic[assetNo].Add(path);

            return tex;
        }         
        return null;
    }






	/// <summary>
	/// 查找是否有同jpg匹配的pkm贴图
	/// </summary>
	/// <returns>The etc1 texture.</returns>
	/// <param name="filename">Filename.</param>
	public Texture2D FindEtc1Texture(string assetNo,string filename){
        //拿到压缩贴图地址
        string compressSuffix = filename.Substring(filename.LastIndexOf('.'));
        // A .pkm name maps to itself, and a .jpg name maps to the same base name with .pkm.
        if (compressSuffix != ".jpg" && compressSuffix != ".pkm") return null;
        string compressName = filename.Substring(0, filename.LastIndexOf('.')) + ".pkm";

        string path = Application.streamingAssetsPath + "/Model/" + assetNo + "/" + compressName;
		if(!File.Exists(path)){
			path = Application.persistentDataPath + "/Model/" + assetNo + "/" + compressName;
		}
        if (File.Exists(path))
        {
			//检查缓存中是否存在
			if(m_textureCacheDic.ContainsKey(path)){
				return m_textureCacheDic[path];
			}

			//存在则读取进内存
			FileStream fileStream = new FileStream(path,FileMode.Open,FileAccess.Read);

			byte[] textureBytes = new byte[fileStream.Length];

			fileStream.Read(textureBytes, 0, (int)fileStream.Length);
			fileStream.Close();
			fileStream.Dispose();
			fileStream = null;

			//前16个byte是PKM格式专属的头文件内容, 排除头文件
			//后面是标准ETC1图片的压缩纹理数据
			//值得一提的是, PKM格式当中存储的数据很有规律，因为它是直接将libEtc1的编码结果直接写进去的。
			//压缩后的PKM纹理数据直接就是ETC1压缩过的内容，连数据格式都不用转换，直接交给OpenGL处理就行。
			int startIndex = 16;
			// Everything after the 16-byte header is handed to the texture unchanged as ETC_RGB4
			// data.
			byte[] pkmRawData = new byte[textureBytes.Length - startIndex];
			Buffer.BlockCopy(textureBytes, startIndex, pkmRawData, 0, textureBytes.Length - startIndex);

			//解析pkm文件头
			//16bit 大端 ==> 小端 反转
			byte[] w_arr = new byte[]{textureBytes[13],textureBytes[12]};
			// The header stores width and height big-endian at bytes 12–13 and 14–15, so the bytes
			// are swapped for BitConverter. For example, 0x02 0x00 becomes {0x00, 0x02}, which
			// reads as 512 on a little-endian host. ToInt16 is signed, so values above 32767 would
			// read as negative.
			byte[] h_arr = new byte[]{textureBytes[15],textureBytes[14]};
			int raw_w = BitConverter.ToInt16(w_arr,0);
			int raw_h = BitConverter.ToInt16(h_arr,0);
			// The final true makes the texture linear rather than sRGB, and mipmaps are off.
			Texture2D tex = new Texture2D(raw_w,raw_h,TextureFormat.ETC_RGB4, false, true);

			tex.LoadRawTextureData(pkmRawData);
			tex.Apply();
			//缓存贴图
			m_textureCacheDic.Add(path,tex);
			if(!m_modelTextureDic.ContainsKey(assetNo)){
				m_modelTextureDic.Add(assetNo,new List<string>());
			}
			m_modelTextureDic[assetNo].Add(path);

			return tex;
        }         
        return null;
	}
	

	/// <summary>
	/// rgba8888格式 -> rgba4444格式
	/// </summary>
	/// <param name="texture">Texture.</param>
	public static byte[] ConvertRGBA8888ToRGBA4444(Texture2D texture){
		// Expects raw data with 4 bytes per pixel in R, G, B, A order.
		byte[] raw_date = texture.GetRawTextureData();
		int pixel_length = texture.width * texture.height * 4;
		ushort[] short_array = new ushort[pixel_length / 4]; 

		int count = 0;
		for (int i = 0; i < pixel_length - 3; i += 4)
		{
			uint r = (uint)raw_date[i + 0] & 0xF0;
			uint g = (uint)raw_date[i + 1] & 0xF0;
			uint b = (uint)raw_date[i + 2] & 0xF0;
			uint a = (uint)raw_date[i + 3] & 0xF0;
			// Keeps the top 4 bits of each channel, with R in bits 12–15, G in 8–11, B in 4–7 and
			// A in 0–3. For example, R=0xFF, G=0x80, B=0x10, A=0xFF gives 0xF81F.
			uint value = (r << 8) | (g << 4) | b | (a >> 4);
			short_array[count] = (ushort)value;
			count ++;
		}

		byte[] byte_array = new byte[pixel_length / 2]; 
		// BlockCopy writes each ushort in host byte order, 2 bytes per pixel.
		Buffer.BlockCopy(short_array, 0, byte_array, 0, pixel_length / 2);

		return byte_array;
	}
	/// <summary>
	/// rgb888格式 -> rgba565格式
	/// </summary>
	/// <param name="texture">Texture.</param>
	public static byte[] ConvertRGB888ToRGB565(Texture2D texture){
		byte[] raw_date = texture.GetRawTextureData();
		// Expects tightly packed 3-byte RGB pixels in row order, so the running pixel count gives
		// the x and y used for dithering.
		int pixel_length = texture.width * texture.height * 3;
		ushort[] short_array = new ushort[pixel_length / 3]; 

		int count = 0;
		for (int i = 0; i < pixel_length - 2; i += 3)
		{
            //dithering
            /// (x,y) 为贴图上的坐标，r,g,b 为贴图上(x,y) 的像素值
            int x = count % texture.width;
            int y = count / texture.width;
            uint value = dither_xy(x, y, raw_date[i + 0], raw_date[i + 1], raw_date[i + 2]);
			short_array[count] = (ushort)value;
			count ++;
		}

		// Output is 2 bytes per pixel; a 4x2 texture gives 24 input bytes and 16 output bytes.
		byte[] byte_array = new byte[pixel_length / 3 * 2]; 
		Buffer.BlockCopy(short_array, 0, byte_array, 0, pixel_length / 3 * 2);

		return byte_array;
	}

    #region DITHER算法
    /// 8x8 有序抖动阈值矩阵
    private static byte[] dither_tresshold_r = new byte[] {
    1, 7, 3, 5, 0, 8, 2, 6 ,
    7, 1, 5, 3, 8, 0, 6, 2 ,
    3, 5, 0, 8, 2, 6, 1, 7 ,
    5, 3, 8, 0, 6, 2, 7, 1 ,
    0, 8, 2, 6, 1, 7, 3, 5 ,
    8, 0, 6, 2, 7, 1, 5, 3 ,
    2, 6, 1, 7, 3, 5, 0, 8 ,
    6, 2, 7, 1, 5, 3, 8, 0 
    	};
    /// <summary>
    /// The offsets here go up to 4 and those for R and B up to 8, matching the 4-value step of
    /// closest_g and the 8-value step of closest_rb.
    /// </summary>
    private static byte[] dither_tresshold_g = new byte[] {
    1, 3, 2, 2, 3, 1, 2, 2 ,
    2, 2, 0, 4, 2, 2, 4, 0 ,
    3, 1, 2, 2, 1, 3, 2, 2 ,
    2, 2, 4, 0, 2, 2, 0, 4 ,
    1, 3, 2, 2, 3, 1, 2, 2 , 
    2, 2, 0, 4, 2, 2, 4, 0 ,
    3, 1, 2, 2, 1, 3, 2, 2 ,
    2, 2, 4, 0, 2, 2, 0, 4 
    };
    private static byte[] dither_tresshold_b = new byte[] {
    5, 3, 8, 0, 6, 2, 7, 1 ,
    3, 5, 0, 8, 2, 6, 1, 7 ,
    8, 0, 6, 2, 7, 1, 5, 3 ,
    0, 8, 2, 6, 1, 7, 3, 5 ,
    6, 2, 7, 1, 5, 3, 8, 0 , 
    2, 6, 1, 7, 3, 5, 0, 8 ,
    7, 1, 5, 3, 8, 0, 6, 2 ,
    1, 7, 3, 5, 0, 8, 2, 6 
    };


    private static byte closest_rb(byte c)
	{
        // Clears the low 3 bits, e.g. 205 becomes 200.
        return (byte)((c >> 3) << 3);
    }


    private static byte closest_g(byte c)
	{
        // Clears the low 2 bits, e.g. 205 becomes 204.
        return (byte)((c >> 2) << 2);
    }


    private static uint RGB16BIT(byte r, byte g, byte b)
    {
        // Packs the top 5 bits of R into bits 11–15, the top 6 bits of G into 5–10 and the top 5
        // bits of B into 0–4.
        return (uint)((r >> 3 << 11) | g >> 2 << 5 | b >> 3);
    }
    private static uint dither_xy(int x, int y, byte r, byte g, byte b)
    {

        //0-63
        byte index = (byte)(((y & 0x7) << 3) + (x & 0x7));

        // The index is (y mod 8) * 8 + (x mod 8), e.g. x=10, y=3 gives 26. Clamping before the
        // byte cast keeps 250+8 at 255 instead of wrapping to 2. For example, R=100 at index 0
        // adds 1 to get 101, which rounds down to 96.
        r = closest_rb((byte)Math.Min(r + dither_tresshold_r[index], 255));
        g = closest_g((byte)Math.Min(g + dither_tresshold_g[index], 255));
        b = closest_rb((byte)Math.Min(b + dither_tresshold_b[index], 255));

        return RGB16BIT(r, g, b);
    }


    #endregion

}
