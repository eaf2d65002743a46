using System.Collections.Generic;
using UnityEngine;

namespace ObdeVex
{
    /// <summary>
    /// Passive domestic production. A fed, tame animal occasionally drops a share of
    /// what it would give if killed: hide, pelt, feathers, fangs and so on. Meat and
    /// trophy drops are excluded, so keeping animals still costs a kill now and then.
    /// It arrives on the ground at the animal's feet, from where it can be picked up.
    ///
    /// The time of the last yield is kept on the animal's own ZDO, so the count
    /// resumes where it left off, and a hungry spell restarts it.
    /// </summary>
    internal class Produce : MonoBehaviour
    {
        /// <summary>
        /// A stable hash, so the same ZDO key is found after a restart and on other peers.
        /// </summary>
        private static readonly int LastProduced = "LanrorioLastProduce".GetStableHashCode();

        private bool _wasHungry;
        private ZNetView _nview;
        private Character _character;
        private Tameable _tameable;
        private CharacterDrop _drops;

        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _character = GetComponent<Character>();
            _tameable = GetComponent<Tameable>();
            _drops = GetComponent<CharacterDrop>();
            if (_nview == null || _character == null || _tameable == null || _drops == null) return;
            // A random first delay of 10 to 30 s spreads out animals loaded together. After that
            // the check runs every 10 s, so a yield can land up to 10 s past the interval.
            InvokeRepeating(nameof(Tick), Random.Range(10f, 30f), 10f);
        }

        private void Tick()
        {
            if (!Plugin.PassiveProduction.Value) return;
            // Only the ZDO owner writes the timestamp and drops items, so one peer produces per
            // animal.
            if (_nview == null || !_nview.IsValid() || !_nview.IsOwner()) return;
            if (!_character.IsTamed()) return;

            ZDO zdo = _nview.GetZDO();
            if (_tameable.IsHungry()) { _wasHungry = true; return; }

            // After a hungry spell the clock restarts from the next fed tick.
            if (_wasHungry)
            {
                _wasHungry = false;
                zdo.Set(LastProduced, ZNet.instance.GetTime().Ticks);
                return;
            }

            long ticks = zdo.GetLong(LastProduced, 0L);
            double elapsed = (ZNet.instance.GetTime() - new System.DateTime(ticks)).TotalSeconds;
            // 0 means the animal has never produced. The first fed tick only starts the clock, so
            // a new animal waits a full interval.
            if (ticks == 0L) { zdo.Set(LastProduced, ZNet.instance.GetTime().Ticks); return; }
            if (elapsed < Plugin.ProductionInterval.Value) return;

            // The timestamp is set before dropping, so a yield is counted even if dropping fails.
            zdo.Set(LastProduced, ZNet.instance.GetTime().Ticks);
            DropShare();
        }

        private void DropShare()
        {
            float percent = Mathf.Clamp01(Plugin.ProductionPercent.Value);
            if (percent <= 0f || _drops.m_drops == null) return;

            var drops = new List<KeyValuePair<GameObject, int>>();
            foreach (CharacterDrop.Drop drop in _drops.m_drops)
            {
                if (drop == null || drop.m_prefab == null) continue;
                ItemDrop item = drop.m_prefab.GetComponent<ItemDrop>();
                if (item == null || !Producible(item.m_itemData.m_shared)) continue;

                // A share of what a kill gives, scaled by the drop's own chance.
                // Fractions become a chance rather than rounding to nothing, so
                // 25% of one hide is a one-in-four hide, not always zero.
                float expected = drop.m_chance * Random.Range(drop.m_amountMin, drop.m_amountMax + 1) * percent;
                // Random.Range on ints excludes its maximum, hence the +1 above. For example,
                // chance 1, amounts 1 to 2, 25%: a roll of 2 gives 0.5, so 0 items plus a 50%
                // chance of one.
                int amount = Mathf.FloorToInt(expected);
                if (Random.value < expected - amount) amount++;
                if (amount > 0) drops.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
            }

            if (drops.Count > 0)
                CharacterDrop.DropItems(drops, transform.position, 0.5f, _drops.m_cheated);
        }

        /// <summary>
        /// What an animal contributes without dying: food is excluded (an animal
        /// must not be farmed for meat), and so are trophies.
        /// </summary>
        private static bool Producible(ItemDrop.ItemData.SharedData shared)
        {
            // Anything with a food value counts as food, and that covers meat.
            if (shared == null || shared.m_food > 0f) return false;
            return shared.m_itemType != ItemDrop.ItemData.ItemType.Trophy;
        }
    }

    /// <summary>
    /// Adds <see cref="Produce"/> to every tameable prefab that has a CharacterDrop;
    /// one without drops gets no timer.
    /// </summary>
    internal static class ProductionSetup
    {
        internal static int Attach(ZNetScene scene)
        {
            int count = 0;
            foreach (GameObject go in scene.m_prefabs)
            {
                if (go == null || go.GetComponent<Tameable>() == null) continue;
                if (go.GetComponent<CharacterDrop>() == null) continue;
                // A prefab that already carries Produce is skipped, so it never gets a second
                // timer.
                if (go.GetComponent<Produce>() != null) continue;
                go.AddComponent<Produce>();
                count++;
            }
            return count;
        }
    }
}
