// Stand-in for the Android host's com.unity3d.player.UnityPlayer (the Android app is not here).
namespace com.unity3d.player
{
	public class UnityPlayer
	{
		public static Context currentActivity = new Context();

		public class Context
		{
			public Context getApplicationContext()
			{
				return this;
			}

			public string getPackageName()
			{
				return "com.example.app";
			}
		}
	}
}
