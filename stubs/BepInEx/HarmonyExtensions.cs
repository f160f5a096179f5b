// Stand-in for the Harmony.PatchAll(Type) that the loader's Harmony build offers and Lib.Harmony lacks: applies the patch methods of one class.
using System;

namespace HarmonyLib
{
	public static class HarmonyExtensions
	{
		public static void PatchAll(this Harmony harmony, Type type) { harmony.CreateClassProcessor(type).Patch(); }
	}
}
