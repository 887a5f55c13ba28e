// Stand-in for UnityEngine's Resources (the Unity engine cannot run here): assets read from Assets/Resources/ under the current folder.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources", path + ".png");
			if (!File.Exists(file))
				return null;
			Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			texture.LoadImage(File.ReadAllBytes(file));
			texture.name = Path.GetFileName(path);
			if (systemTypeInstance != typeof(Sprite))
				return texture;
			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			sprite.name = texture.name;
			return sprite;
		}

		public static void UnloadUnusedAssets() { }
	}
}
