// Stand-in for UnityEngine's Texture, Texture2D and TextureFormat (the Unity engine cannot run here).
using System;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat { ARGB4444, RGB24, RGBA32, RGB565, PVRTC_RGB2, ETC_RGB4 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public TextureFormat format { get; private set; }
		private byte[] m_data;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear = false)
		{
			Resize(width, height, format, mipmap);
		}

		public bool LoadImage(byte[] data)
		{
			bool png = data.Length > 3 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, png ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue);
			}
			catch (Exception)
			{
				return false;
			}
			width = image.Width;
			height = image.Height;
			// PNG data becomes RGBA32 here, where Unity loads PNG as ARGB32; other data becomes
			// RGB24, as Unity does for JPG.
			format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
			int row = image.Data.Length / height;
			m_data = new byte[image.Data.Length];
			for (int y = 0; y < height; y++)
				Buffer.BlockCopy(image.Data, (height - 1 - y) * row, m_data, y * row, row);
			return true;
		}

		public byte[] GetRawTextureData()
		{
			return m_data;
		}

		public void LoadRawTextureData(byte[] data)
		{
			m_data = (byte[])data.Clone();
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			m_data = new byte[width * height * BitsPerPixel(format) / 8];
			return true;
		}

		public void Apply() { }

		public void Compress(bool highQuality) { }

		private static int BitsPerPixel(TextureFormat format)
		{
			switch (format)
			{
				case TextureFormat.RGBA32: return 32;
				case TextureFormat.RGB24: return 24;
				case TextureFormat.ETC_RGB4: return 4;
				case TextureFormat.PVRTC_RGB2: return 2;
				default: return 16;
			}
		}
	}
}
