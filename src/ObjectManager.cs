/*
 * Creates one shared instance on first use; clearAll unloads unused assets, then forces a full
 * garbage collection.
 */
using UnityEngine;

// Frees memory before a level load.
public class ObjectManager
{
	static ObjectManager instance;

	public static ObjectManager Instance {
		get {
			if (instance == null) {
				instance = new ObjectManager();
			}
			return instance;
		}
	}

	public void clearAll()
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
}
