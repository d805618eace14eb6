/*
 * Saves, for each lure ID, how many of its steps have been discovered. An ID that was never set
 * reads as 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;

public class EquipmentData : ReflectionSerializable
{
	private Dictionary<string, int> LureStepsDiscovered = new Dictionary<string, int>();

	public EquipmentData()
	{
	}

	public int GetLureStepsDiscovered(string id)
	{
		return LureStepsDiscovered.Get(id, 0);
	}

	public void SetLureStepsDiscovered(string id, int count)
	{
		LureStepsDiscovered[id] = count;
	}
}
