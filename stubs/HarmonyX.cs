// Stand-in for the PatchAll(Type) that HarmonyX adds to Harmony; Lib.Harmony does the patching.
using System;

namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
