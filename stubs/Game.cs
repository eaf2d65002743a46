// Stand-in for the game's own classes, which can't be had here, in the global namespace as the
// game's assembly has them: only the members that the plugin, Vanilla and the example call, behaving
// plainly. Animals keep their taming state on their ZDO, look for food while hungry, walk to it when
// they have a path and eat one unit within reach; one peer owns every object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class StringExtensionMethods
{
    /// <summary>The same number for the same text in every run, unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string str)
    {
        int hash = 5381;
        foreach (char c in str) hash = hash * 33 ^ c;
        return hash;
    }
}

public static class ZDOVars
{
    public static readonly int s_tameTimeLeft = "TameTimeLeft".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_tameLastFeeding = "TameLastFeeding".GetStableHashCode();
}

/// <summary>An object's networked values, by hashed key.</summary>
public class ZDO
{
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

    private T Get<T>(int hash, T defaultValue) => _values.TryGetValue(hash, out object v) ? (T)v : defaultValue;

    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
    public void Set(int hash, float value) => _values[hash] = value;
    public void Set(int hash, long value) => _values[hash] = value;
    public void Set(int hash, bool value) => _values[hash] = value;
}

public class ZNetView : MonoBehaviour
{
    private ZDO _zdo;

    private void Awake() => _zdo = new ZDO();
    private void OnDestroy() => _zdo = null;

    public bool IsValid() => _zdo != null;
    public bool IsOwner() => true;
    public ZDO GetZDO() => _zdo;
}

/// <summary>The network's clock: the world's start plus the engine's time.</summary>
public class ZNet : MonoBehaviour
{
    private static readonly DateTime s_worldStart = new DateTime(2000, 1, 1);

    public static ZNet instance { get; private set; }

    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    public DateTime GetTime() => s_worldStart.AddSeconds(Time.time);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }

    public List<GameObject> m_items = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; private set; }

    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);
}

public class Character : MonoBehaviour
{
    public string m_name;

    public bool IsTamed() => GetComponent<ZNetView>().GetZDO().GetBool(ZDOVars.s_tamed);

    /// <summary>A metre above the feet.</summary>
    public Vector3 GetEyePoint() => transform.position + Vector3.up;
}

public class Humanoid : Character { }

public class BaseAI : MonoBehaviour
{
    private static readonly int s_solid = ~LayerMask.GetMask("character", "item");

    public float m_walkSpeed = 2f;

    /// <summary>No path when a solid collider that does not hold the target stands across the straight
    /// line from the feet to it.</summary>
    public bool HavePath(Vector3 target)
        => !Physics.Colliders(s_solid).Any(c => !c.World.Contains(target) && c.World.Enter(transform.position, target) <= 1f);
}

/// <summary>While its Tameable is hungry it looks for food every few seconds, walks to what it is
/// given when it has a path, and eats one unit within its consume range.</summary>
public class MonsterAI : BaseAI
{
    private static readonly int s_itemMask = LayerMask.GetMask("item");

    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public float m_consumeRange = 2f;
    public float m_consumeSearchRange = 10f;
    private ItemDrop _food;
    private float _nextSearch;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private ItemDrop FindClosestConsumableItem(float maxRange)
        => Physics.OverlapSphere(transform.position, maxRange, s_itemMask)
            .Select(c => c.attachedRigidbody?.GetComponent<ItemDrop>())
            .Where(item => item != null && HavePath(item.transform.position)
                && m_consumeItems.Any(f => f.m_itemData.m_shared.m_name == item.m_itemData.m_shared.m_name))
            .OrderBy(item => Vector3.Distance(item.transform.position, transform.position))
            .FirstOrDefault();

    private void Update()
    {
        Tameable tameable = GetComponent<Tameable>();
        if (tameable == null || !tameable.IsHungry()) return;
        if (_food == null || _food.gameObject.m_destroyed)
        {
            _food = null;
            if (Time.time < _nextSearch) return;
            _nextSearch = Time.time + 5f;
            if ((_food = FindClosestConsumableItem(m_consumeSearchRange)) == null) return;
        }

        Vector3 to = _food.transform.position - transform.position;
        if (to.magnitude <= m_consumeRange)
        {
            if (--_food.m_itemData.m_stack <= 0) Object.Destroy(_food.gameObject);
            tameable.OnConsumedItem(_food);
            _food = null;
        }
        else if (HavePath(_food.transform.position))
            transform.position += new Vector3(to.x, 0f, to.z) * Math.Min(1f, m_walkSpeed * Time.deltaTime / to.magnitude);
        else _food = null;
    }
}

/// <summary>Hungry when the last feeding is older than the fed duration; a wild fed animal's taming
/// time left counts down, and at 0 it is tame.</summary>
public class Tameable : MonoBehaviour
{
    public float m_tamingTime;
    public float m_fedDuration;
    public ItemDrop m_saddleItem;
    public Sadle m_saddle;

    private ZDO Zdo => GetComponent<ZNetView>().GetZDO();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
        => GetComponent<Character>().m_name + (!IsTamed() ? " (wild)" : IsHungry() ? " (tame, hungry)" : " (tame, fed)");

    public bool IsTamed() => GetComponent<Character>().IsTamed();

    public bool IsHungry()
    {
        long last = Zdo.GetLong(ZDOVars.s_tameLastFeeding);
        return last == 0L || (ZNet.instance.GetTime() - new DateTime(last)).TotalSeconds > m_fedDuration;
    }

    public void OnConsumedItem(ItemDrop item) => Zdo.Set(ZDOVars.s_tameLastFeeding, ZNet.instance.GetTime().Ticks);

    private void Update()
    {
        if (IsTamed() || IsHungry()) return;
        float left = Zdo.GetFloat(ZDOVars.s_tameTimeLeft, m_tamingTime) - Time.deltaTime;
        Zdo.Set(ZDOVars.s_tameTimeLeft, left);
        if (left <= 0f) Zdo.Set(ZDOVars.s_tamed, true);
    }
}

public class Sadle : MonoBehaviour { }

/// <summary>The game's breeding itself is not rebuilt: only the settings that the plugin scales.</summary>
public class Procreation : MonoBehaviour
{
    public int m_maxCreatures = 4;
    public float m_totalCheckRange = 10f;
    public float m_partnerCheckRange = 3f;
    public GameObject m_offspring, m_seperatePartner, m_noPartnerOffspring;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class EggGrow : MonoBehaviour
{
    public GameObject m_grownPrefab, m_growingObject, m_notGrowingObject;
}

public class Growup : MonoBehaviour
{
    public GameObject m_grownPrefab;
    public float m_growTime;
    public bool m_inheritTame;
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public float m_chance = 1f;
        public int m_amountMin = 1, m_amountMax = 1;
    }

    public List<Drop> m_drops = new List<Drop>();
    public bool m_cheated;

    /// <summary>Lays each unit as an item within dropArea of the centre. The stand-in keeps no mark of
    /// cheated items.</summary>
    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos, float dropArea, bool cheated)
    {
        foreach (KeyValuePair<GameObject, int> drop in drops)
            for (int i = 0; i < drop.Value; i++)
                Object.Instantiate(drop.Key, centerPos + new Vector3(Random.Range(-dropArea, dropArea), 0f, Random.Range(-dropArea, dropArea)), Quaternion.identity);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    /// <summary>Each item in the world carries its own stack; the shared data stays shared.</summary>
    private void Awake() => m_itemData = m_itemData.Clone();

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        ItemDrop drop = Object.Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    public class ItemData
    {
        public enum ItemType { Material, Consumable, Trophy, Fish }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public float m_food;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }
}

public class Fish : MonoBehaviour
{
    /// <summary>The sea's surface is at y = 0.</summary>
    public bool IsOutOfWater() => transform.position.y >= 0f;
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> _items = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => _items;

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = amount;
        item.m_dropPrefab = prefab;
        _items.Add(item);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item.m_stack < amount) return false;
        if ((item.m_stack -= amount) == 0) _items.Remove(item);
        return true;
    }

    public int CountItems(string name) => _items.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    private Inventory _inventory;

    private void Awake() => _inventory = new Inventory();

    public Inventory GetInventory() => _inventory;
}
