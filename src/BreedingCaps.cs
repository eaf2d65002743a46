using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ObdeVex
{
    /// <summary>
    /// Procreation stops after this many animals of its own kind stand within
    /// TotalCheckRange. The settings scale that cap and the check ranges as each
    /// creature wakes, and the change is logged once per prefab.
    /// </summary>
    [HarmonyPatch(typeof(Procreation), "Awake")]
    internal static class BreedingCaps
    {
        /// <summary>
        /// Awake runs for every spawned instance, so this keeps the log to one line per prefab.
        /// Names are stripped of "(Clone)" so that instances share one key.
        /// </summary>
        private static readonly HashSet<string> s_reported = new HashSet<string>();

        // Past this radius the game only counts animals that happen to be loaded.
        internal const float MaxUsefulRange = 64f;

        private static void Prefix(Procreation __instance)
        {
            // A patch that throws propagates out of the game's Awake, which fails
            // the object's whole setup. Creatures must not lose their breeding
            // behaviour because of a setting, so failure leaves the vanilla value.
            try
            {
                int wasMax = __instance.m_maxCreatures;
                float wasTotal = __instance.m_totalCheckRange;
                float wasPartner = __instance.m_partnerCheckRange;

                // For example, a vanilla 5 times a multiplier of 4 gives 20, and a minimum of 25
                // lifts that to 25. With a multiplier of 1 and a minimum of 0 the game's value is
                // kept.
                int max = Mathf.Max(
                    Mathf.RoundToInt(wasMax * Plugin.MaxCreaturesMultiplier.Value),
                    Plugin.MaxCreaturesMinimum.Value);
                // A result of 0 leaves the field as it was.
                if (max > 0) __instance.m_maxCreatures = max;

                float total = Plugin.TotalCheckRangeOverride.Value;
                // 0 keeps the animal's own radius. Anything larger is clamped to 64 even if the
                // config allows more.
                if (total > 0f) __instance.m_totalCheckRange = Mathf.Min(total, MaxUsefulRange);

                float partner = Plugin.PartnerCheckRangeMultiplier.Value;
                if (partner > 0f) __instance.m_partnerCheckRange = wasPartner * partner;

                if (__instance.m_maxCreatures != wasMax || __instance.m_totalCheckRange != wasTotal
                    || __instance.m_partnerCheckRange != wasPartner)
                    Report(__instance, wasMax, wasTotal, wasPartner);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning($"breeding caps not applied, vanilla limits stand: {ex}");
            }
        }

        private static void Report(Procreation p, int wasMax, float wasTotal, float wasPartner)
        {
            string prefab = PrefabName(p.gameObject);
            if (!s_reported.Add(prefab)) return;

            // An animal whose offspring is itself shares the cap between parents and
            // young, so half of it is what breeds in practice.
            bool recursive = p.m_offspring != null && PrefabName(p.m_offspring) == prefab;
            // For example, a cap of 20 gives 10.
            int inPractice = recursive ? p.m_maxCreatures / 2 : p.m_maxCreatures;
            Plugin.Log.LogInfo($"breeding {prefab}: max {wasMax} -> {p.m_maxCreatures}"
                + (recursive ? $" (offspring is itself, so {inPractice} animals in practice)" : "")
                + $", range {wasTotal} -> {p.m_totalCheckRange}, partner {wasPartner} -> {p.m_partnerCheckRange}");
        }

        private static string PrefabName(GameObject go)
        {
            if (go == null) return "<null>";
            string name = go.name;
            // Unity names spawned instances "Name(Clone)". Cutting there yields the prefab name.
            // The comparison is ordinal, so culture rules can't shift the match.
            int c = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
            return c >= 0 ? name.Substring(0, c) : name;
        }
    }
}
