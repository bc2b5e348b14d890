/*
 * Defines an equipment item asset with a slot, a kind, a spawn weight and a minimum floor, and
 * picks a random kind for spawning. Weights per kind are read once from the collected assets and
 * cached in a static dictionary. RandomKind draws from those weights and keeps drawing until the
 * drawn kind's minimum floor is reached.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Equipment", menuName = "poni/Equipment", order = 9)]
public class Equipment : ItemScriptableObject
{
	public enum Slot
	{
		Charm,
		Boots,
		Teapot
	}
	public enum Kind
	{
		FireImmuneCharm,
		BootsOfProtection,
		BootsOfSpeed,
		FireMareCharm,
		BootsOfTravel,
		UrsaCharm,
		ShadowCharm,
		TeapotOfPlenty,
		HeatedTeapot,
		TeapotWithCrumpets,
		GrowthCharm
	}

	public string uiName;
	public Slot slot;
	public Kind kind;
	[SerializeField] private int spawnWeight, minFloor;

	static Dictionary<Kind, float> weights;
	/// <summary>
	/// Built on first access by looking up each Kind's asset, so later changes to spawnWeight are
	/// not picked up.
	/// </summary>
	static Dictionary<Kind, float> Weights
	{
		get
		{
			if (weights == null)
			{
				Dictionary<Kind, float> dict = new Dictionary<Kind, float>();
				foreach (Kind k in System.Enum.GetValues(typeof(Kind)))
				{
					dict.Add(k, SOCollector.GetEquipment(k).spawnWeight);
				}
				weights = dict;
			}
			return weights;
		}
	}

	public static Kind RandomKind(bool inVault = false)
	{
		Kind kind = Kind.BootsOfProtection; // arbitrary
		int floorBonus = inVault ? 2 : 0;
		// The vault adds two floors; below an effective floor of 2 no draw happens. For example,
		// floor 0 inside a vault gives 2, so drawing starts.
		if (GameController.floor + floorBonus < 2)
		{
			return kind;
		}
		else
		{
			do {
				kind = Auxiliary.RandomByWeights(Weights);
			}
			while (SOCollector.GetEquipment(kind).minFloor > GameController.floor + floorBonus);
			return kind;
		}
	}
}
