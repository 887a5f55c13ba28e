// Stand-in for UnityEngine's Sprite (the Unity engine cannot run here).
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
		}

		// Local bounds at Unity's default 100 pixels per unit.
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / 100f, rect.height / 100f, 0f);
				Vector3 center = new Vector3((rect.width / 2 - pivot.x) / 100f, (rect.height / 2 - pivot.y) / 100f, 0f);
				return new Bounds(center, size);
			}
		}
	}
}
