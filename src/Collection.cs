/*
 * Holds a list of Unity objects as an asset; Init replaces that list with the given typed objects
 * and records the type's short name in typeName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Collection", menuName = "poni/Collection", order = 10)]
public class Collection: ScriptableObject
{
	public List<UnityEngine.Object> ts;
	public string typeName;

	public void Init<U>(List<U> objs) where U : UnityEngine.Object
	{
		typeName = typeof(U).Name;
		this.ts = new List<UnityEngine.Object>();
		foreach(U u in objs)
		{
			this.ts.Add(u);
		}
	}
}
