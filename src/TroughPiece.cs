using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ObdeVex
{
    /// <summary>
    /// The feeding trough: a piece on the hammer whose container holds the food a player puts in.
    /// A hungry animal that the game finds nothing for is offered a unit from the nearest trough
    /// it can reach, laid in the trough's bowl; the game then walks it there and it eats as usual.
    /// </summary>
    internal class TroughPiece : MonoBehaviour
    {
        internal const string PrefabName = "piece_feedingtrough";

        private static readonly int PieceMask = LayerMask.GetMask("piece");
        private static readonly int ItemMask = LayerMask.GetMask("item");
        /// <summary>What an animal can't see through. The trough itself is on "piece" too, so a line
        /// that first meets the trough counts as clear.</summary>
        private static readonly int SolidMask = LayerMask.GetMask("Default", "static_solid", "piece", "terrain");

        /// <summary>The middle of the trough's box, where food is laid out.</summary>
        private Vector3 Bowl => transform.position + GetComponent<BoxCollider>().center;

        internal static void Register()
        {
            GameObject prefab = PrefabManager.Instance.CreateEmptyPrefab(PrefabName, false);
            prefab.layer = LayerMask.NameToLayer("piece");
            Mesh mesh = MeshBlob.LoadMesh("trough.ctm");
            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
            prefab.AddComponent<MeshRenderer>().material.mainTexture = MeshBlob.LoadTexture("trough.png", false);
            // The collider is the mesh's box, so animals and players bump into what they see.
            var collider = prefab.AddComponent<BoxCollider>();
            collider.center = mesh.bounds.center;
            collider.size = mesh.bounds.size;
            prefab.AddComponent<Container>().m_name = "Feeding trough";
            prefab.AddComponent<TroughPiece>();

            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
            {
                Name = "Feeding trough",
                Description = "Animals nearby eat the food put in it.",
                PieceTable = "Hammer",
                Requirements = new[] { new RequirementConfig { Item = "Wood", Amount = 10, Recover = true } },
            }));
        }

        /// <summary>
        /// An animal reaches the bowl when it has a walkable path to it. Without one, ConfinedReach
        /// above 0 still lets an animal that close to the bowl eat, when nothing solid stands
        /// between its eyes and the bowl. The setting is read on every call, so a change takes
        /// effect at once.
        /// </summary>
        private bool Reaches(MonsterAI ai)
        {
            if (ai.HavePath(Bowl)) return true;
            float reach = Plugin.ConfinedReach.Value;
            if (reach <= 0f || Vector3.Distance(ai.transform.position, Bowl) > reach) return false;
            Vector3 eyes = ai.GetComponent<Character>().GetEyePoint();
            return !Physics.Linecast(eyes, Bowl, out RaycastHit hit, SolidMask) || hit.collider.gameObject == gameObject;
        }

        /// <summary>
        /// A unit on the animal's menu already lying in the bowl goes first. Otherwise one unit is
        /// taken out of the container and laid in the bowl. Null when the trough holds nothing the
        /// animal eats.
        /// </summary>
        private ItemDrop Offer(MonsterAI ai)
        {
            foreach (Collider hit in Physics.OverlapSphere(Bowl, 0.5f, ItemMask))
            {
                ItemDrop lying = hit.attachedRigidbody?.GetComponent<ItemDrop>();
                if (lying != null && OnMenu(ai, lying.m_itemData)) return lying;
            }
            Inventory inventory = GetComponent<Container>().GetInventory();
            ItemDrop.ItemData food = inventory.GetAllItems().Find(item => OnMenu(ai, item));
            if (food == null) return null;
            inventory.RemoveItem(food, 1);
            return ItemDrop.DropItem(food, 1, Bowl, Quaternion.identity);
        }

        // Matched by shared name, as FindLooseFish matches.
        private static bool OnMenu(MonsterAI ai, ItemDrop.ItemData item)
            => ai.m_consumeItems.Exists(consumable => consumable.m_itemData.m_shared.m_name == item.m_shared.m_name);

        /// <summary>
        /// When the game finds nothing to eat, the nearest trough within range that the animal
        /// reaches and that holds something on its menu offers it.
        /// </summary>
        [HarmonyPatch(typeof(MonsterAI), "FindClosestConsumableItem")]
        private static class FeedFromTrough
        {
            private static void Postfix(MonsterAI __instance, float maxRange, ref ItemDrop __result)
            {
                // An item the game found itself is kept. This only fills an empty result.
                if (__result != null || __instance.m_consumeItems == null) return;

                Vector3 position = __instance.transform.position;
                var troughs = new List<TroughPiece>();
                foreach (Collider hit in Physics.OverlapSphere(position, maxRange, PieceMask))
                {
                    TroughPiece trough = hit.GetComponent<TroughPiece>();
                    if (trough != null && trough.Reaches(__instance)) troughs.Add(trough);
                }
                troughs.Sort((a, b) => Vector3.Distance(a.Bowl, position).CompareTo(Vector3.Distance(b.Bowl, position)));
                foreach (TroughPiece trough in troughs)
                    if ((__result = trough.Offer(__instance)) != null) return;
            }
        }
    }
}
