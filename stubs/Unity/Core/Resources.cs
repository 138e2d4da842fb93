// Stand-in for the Unity engine (UnityEngine.Resources): assets the host registers by path (Host.RegisterResource).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Resources
	{
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			Object asset;
			return assets.TryGetValue(path, out asset) ? asset : null;
		}

		public static T Load<T>(string path) where T : Object
		{
			Object asset = Load(path);
			if (asset is GameObject && typeof(Component).IsAssignableFrom(typeof(T))) return ((GameObject)asset).GetComponent<T>();
			return asset as T;
		}

		/// <summary>
		/// Finished at once here, while in Unity the unload runs asynchronously.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_isDone = true;
			return op;
		}
	}
}
