// Stand-in for UnityEngine's AndroidJavaObject and AndroidJavaClass (no Java VM here; they reach the C# class named like the Java class).
using System;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly Type type;
		readonly object target;

		internal AndroidJavaObject(Type type, object target)
		{
			this.type = type;
			this.target = target;
		}

		public T GetStatic<T>(string fieldName)
		{
			return Wrap<T>(type.GetField(fieldName).GetValue(null));
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Wrap<T>(type.GetMethod(methodName).Invoke(target, args));
		}

		public void Call(string methodName, params object[] args)
		{
			type.GetMethod(methodName).Invoke(target, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Wrap<T>(type.GetMethod(methodName).Invoke(null, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			type.GetMethod(methodName).Invoke(null, args);
		}

		/// <summary>
		/// Empty here, while Unity's Dispose releases the Java reference.
		/// </summary>
		public void Dispose()
		{
		}

		static T Wrap<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject) && value != null)
				return (T)(object)new AndroidJavaObject(value.GetType(), value);
			return (T)value;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(Find(className), null)
		{
		}

		/// <summary>
		/// Looks for a loaded .NET type of that full name, where Unity finds the Java class.
		/// </summary>
		static Type Find(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className);
				if (t != null)
					return t;
			}
			throw new TypeLoadException(className);
		}
	}
}
