using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace ObdeVex
{
    /// <summary>
    /// Taming, breeding and production are gameplay changes rather than art.
    ///
    /// A creature takes a Tameable and a Procreation, and its offspring an EggGrow
    /// or Growup where needed. They are copied from an animal that already has them,
    /// so its taming effects and egg timings match the rest of the game rather than
    /// numbers duplicated here. Foods are listed by their prefab names.
    /// </summary>
    internal static class TamePatch
    {
        /// <summary>
        /// Components are added to the prefabs themselves, so doing this once is enough for every
        /// later spawn.
        /// </summary>
        private static bool s_applied;

        private const string HatchDonor = "AsksvinEgg";

        private static void Apply(string from)
        {
            if (s_applied) return;
            ZNetScene scene = ZNetScene.instance;
            ObjectDB items = ObjectDB.instance;
            // Apply is called from both Awakes. A call made while the other is not ready returns
            // without setting the flag.
            if (scene == null || items == null || items.m_items.Count == 0)
                return; // not ready yet; the next Awake retries

            // The flag is set before the work, so a failure is logged once rather than retried on
            // every Awake.
            s_applied = true;
            if (!Plugin.MoreTameableAnimals.Value
                && string.IsNullOrWhiteSpace(Plugin.ExtraTameables.Value)
                && !Plugin.ListTameCandidates.Value
                && !Plugin.PassiveProduction.Value) return;

            try
            {
                var report = new StringBuilder("applying husbandry from " + from + "\n");
                if (Plugin.ListTameCandidates.Value) ListCandidates(scene, report);

                var wanted = new List<Species>();
                if (Plugin.MoreTameableAnimals.Value) wanted.AddRange(Species.All);
                wanted.AddRange(Species.ParseExtra(Plugin.ExtraTameables.Value, report));

                // Entries run in order. A creature listed twice, or in both settings, is set up by
                // the first and skipped as already tameable after that.
                foreach (Species species in wanted) ApplyOne(scene, items, species, report);

                // Production is attached after taming, so newly tameable creatures get a timer
                // too.
                if (Plugin.PassiveProduction.Value)
                {
                    int produces = ProductionSetup.Attach(scene);
                    report.Append($"  passive production attached to {produces} tameable creatures\n");
                }

                Plugin.Log.LogInfo(report.ToString());
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"husbandry could not be applied, creatures stay vanilla: {ex}");
            }
        }

        /// <summary>
        /// Logs every creature an extra tameable could be built from. Deer, hares and
        /// seals are left out: they lack Humanoid and so can never eat, which makes
        /// them untameable in the game rather than in this mod.
        /// </summary>
        private static void ListCandidates(ZNetScene scene, StringBuilder report)
        {
            var candidates = new List<string>();
            foreach (GameObject go in scene.m_prefabs)
            {
                if (go == null) continue;
                // This filter is stricter than ApplyOne, which checks only MonsterAI.
                if (go.GetComponent<MonsterAI>() == null || go.GetComponent<Humanoid>() == null) continue;
                if (go.GetComponent<Tameable>() != null) continue;
                candidates.Add(go.name);
            }
            candidates.Sort(StringComparer.Ordinal);
            report.Append($"  creatures that could be made tameable ({candidates.Count}): "
                + string.Join(", ", candidates) + "\n");
        }

        private static void ApplyOne(ZNetScene scene, ObjectDB items, Species species, StringBuilder report)
        {
            GameObject target = scene.GetPrefab(species.Prefab);
            GameObject donor = scene.GetPrefab(species.Donor);
            if (target == null || donor == null)
            {
                report.Append($"  {species.Prefab}: skipped - "
                    + (target == null ? "creature" : "donor " + species.Donor) + " not found\n");
                return;
            }
            // Vanilla tameables keep their own settings, and repeated entries stop here.
            if (target.GetComponent<Tameable>() != null)
            {
                report.Append($"  {species.Prefab}: skipped - already tameable\n");
                return;
            }
            var sourceTameable = donor.GetComponent<Tameable>();
            var ai = target.GetComponent<MonsterAI>();
            if (sourceTameable == null || ai == null)
            {
                report.Append($"  {species.Prefab}: skipped - "
                    + (ai == null ? "no MonsterAI, so it cannot eat" : "donor has no Tameable") + "\n");
                return;
            }

            // An independent Tameable, copied from the animal it mirrors, without
            // the donor's saddle.
            var tameable = target.AddComponent<Tameable>();
            CopyFields(sourceTameable, tameable);
            tameable.m_saddleItem = null;
            tameable.m_saddle = null;

            // m_consumeItems is the list the game picks food from.
            int resolved = SetFoods(items, ai, species, report);
            string breeding = SetBreeding(scene, donor, target, species, report);

            report.Append($"  {species.Prefab}: tameable like {species.Donor}, "
                + $"{resolved}/{species.Foods.Length} foods, {breeding}\n");
        }

        private static int SetFoods(ObjectDB items, MonsterAI ai, Species species, StringBuilder report)
        {
            var resolved = new List<ItemDrop>();
            foreach (string name in species.Foods)
            {
                GameObject prefab = items.GetItemPrefab(name);
                ItemDrop item = prefab == null ? null : prefab.GetComponent<ItemDrop>();
                if (item == null)
                {
                    report.Append($"      food {name} did not resolve - left out\n");
                    continue;
                }
                resolved.Add(item);
            }
            // Only the named foods are counted, so the log reads "found/listed" even when extra
            // fish are added.
            int named = resolved.Count;

            // When FishRaw is on the menu, every fish in the catalogue is added too,
            // so fish from other mods are eaten as well.
            if (resolved.Exists(d => d.name == "FishRaw"))
            {
                foreach (GameObject go in items.m_items)
                {
                    ItemDrop d = go == null ? null : go.GetComponent<ItemDrop>();
                    if (d != null && d.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Fish
                        && !resolved.Contains(d))
                        resolved.Add(d);
                }
            }

            // If nothing resolved, the creature keeps its existing menu.
            if (resolved.Count > 0) ai.m_consumeItems = resolved;
            return named;
        }

        private static string SetBreeding(ZNetScene scene, GameObject donor, GameObject target, Species species, StringBuilder report)
        {
            var sourceProcreation = donor.GetComponent<Procreation>();
            if (sourceProcreation == null) return "no breeding (donor has none)";

            GameObject offspring = target;
            EggGrow hatching = null;
            if (species.Rearing != Rearing.Itself)
            {
                offspring = scene.GetPrefab(species.Offspring);
                if (offspring == null) return $"no breeding ({species.Offspring} not found)";
                // The donor egg is only needed when the offspring egg has no EggGrow of its own.
                if (species.Rearing == Rearing.Egg && offspring.GetComponent<EggGrow>() == null)
                {
                    hatching = scene.GetPrefab(HatchDonor)?.GetComponent<EggGrow>();
                    if (hatching == null) return $"no breeding ({HatchDonor} has no EggGrow to hatch like)";
                }
            }

            // Breeding copied from the donor, with the species' own offspring.
            var procreation = target.AddComponent<Procreation>();
            CopyFields(sourceProcreation, procreation);
            // CopyFields shares references, so these would otherwise still point at the donor's
            // prefabs.
            procreation.m_seperatePartner = null;
            procreation.m_noPartnerOffspring = null;
            procreation.m_offspring = offspring;

            switch (species.Rearing)
            {
                case Rearing.Itself:
                    // Offspring and breeder are the same prefab, so parents and young
                    // share the cap; it is doubled to make room for both.
                    procreation.m_maxCreatures *= 2;
                    return $"breeds into more {species.Prefab} (cap {procreation.m_maxCreatures}, "
                        + $"{procreation.m_maxCreatures / 2} in practice)";
                case Rearing.Egg:
                    if (hatching != null)
                    {
                        // Hatch rules copied from the donor egg, hatching into the target.
                        EggGrow grow = offspring.AddComponent<EggGrow>();
                        CopyFields(hatching, grow);
                        grow.m_grownPrefab = target;
                        // These refer to objects belonging to the donor egg.
                        grow.m_growingObject = null;
                        grow.m_notGrowingObject = null;
                    }
                    return $"lays {species.Offspring}, which hatches near a fire";
                case Rearing.Baby:
                    // A baby without Growup gets one that grows into the target and
                    // keeps its tameness.
                    if (offspring.GetComponent<Growup>() == null)
                    {
                        var growup = offspring.AddComponent<Growup>();
                        growup.m_grownPrefab = target;
                        // 3000 seconds.
                        growup.m_growTime = 3000f;
                        growup.m_inheritTame = true;
                    }
                    return $"breeds into {species.Offspring}, which grows up";
            }
            return "no breeding";
        }

        private static void CopyFields<T>(T from, T to) where T : Component
        {
            // Only public instance fields are copied, inherited ones included. Reference fields
            // end up shared with the donor rather than cloned. Properties and private state are
            // not copied.
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
                field.SetValue(to, field.GetValue(from));
        }

        /// <summary>
        /// Applied once both ZNetScene and ObjectDB are ready, after whichever of
        /// their Awakes comes last.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        internal static class ZNetSceneReady
        {
            /// <summary>
            /// Priority.Last makes this postfix run after other postfixes on the same method.
            /// </summary>
            [HarmonyPriority(Priority.Last)]
            private static void Postfix() { Apply("ZNetScene.Awake"); }
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        internal static class ObjectDBReady
        {
            private static void Postfix() { Apply("ObjectDB.Awake"); }
        }

        /// <summary>
        /// When the game finds nothing to eat, the nearest fish lying out of water
        /// within range whose item is on the animal's menu is offered instead.
        /// </summary>
        [HarmonyPatch(typeof(MonsterAI), "FindClosestConsumableItem")]
        internal static class FindLooseFish
        {
            /// <summary>
            /// Only colliders on the layer named "character" are scanned.
            /// </summary>
            private static readonly int CharacterMask = LayerMask.GetMask("character");

            private static void Postfix(MonsterAI __instance, float maxRange, ref ItemDrop __result)
            {
                // An item the game found itself is kept. This only fills an empty result.
                if (__result != null || __instance.m_consumeItems == null) return;

                float best = float.MaxValue;
                foreach (Collider hit in Physics.OverlapSphere(
                    __instance.transform.position, maxRange, CharacterMask))
                {
                    // Colliders without an attached rigidbody yield null here and are skipped.
                    ItemDrop item = hit.attachedRigidbody?.GetComponent<ItemDrop>();
                    Fish fish = item == null ? null : item.GetComponent<Fish>();
                    if (fish == null || !fish.IsOutOfWater() || !item.GetComponent<ZNetView>().IsValid()) continue;

                    bool edible = false;
                    foreach (ItemDrop consumable in __instance.m_consumeItems)
                        edible |= consumable.m_itemData.m_shared.m_name == item.m_itemData.m_shared.m_name;
                    float distance = Vector3.Distance(item.transform.position, __instance.transform.position);
                    // The nearest edible fish wins.
                    if (edible && distance < best)
                    {
                        best = distance;
                        __result = item;
                    }
                }
            }
        }
    }
}
