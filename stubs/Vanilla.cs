// Stand-in for the game's vanilla content, only the prefabs that the plugin names, built in this one
// place for the example and the tests, and woken the way the game wakes it. Not the game's data.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

/// <summary>
/// Builds a small set of food, fish, material, trophy and saddle items, plus creature prefabs (some
/// with MonsterAI, Tameable and Procreation), then wakes ZNet, ObjectDB with the items, and
/// ZNetScene with the creatures and items together, in that order. Spawn takes a prefab from
/// ZNetScene.instance, places it at ground height and can mark it tame or fed on its ZDO.
/// </summary>
public static class Vanilla
{
    private static readonly string[] Foods =
        { "Blueberries", "Raspberry", "Honey", "Mushroom", "FishRaw", "RawMeat", "WolfMeat", "DeerMeat", "Bloodbag", "Entrails", "Cloudberry" };

    /// <summary>Wakes ZNet, then ObjectDB and ZNetScene with new prefabs, their lists filled first.</summary>
    public static void Wake()
    {
        new GameObject("ZNet").AddComponent<ZNet>();
        var items = Foods.Select(f => Item(f, ItemType.Consumable, 10f)).ToList();
        items.Add(Item("Fish1", ItemType.Fish, 0f, "character"));
        items.Last().AddComponent<Fish>();
        items.Add(Item("LeatherScraps", ItemType.Material, 0f));
        items.Add(Item("TrophyBoar", ItemType.Trophy, 0f));
        items.Add(Item("SaddleLox", ItemType.Material, 0f));
        Awaken<ObjectDB>(db => db.m_items = items);

        GameObject Named(string name) => items.First(i => i.name == name);
        var boar = Tameable(Creature("Boar"), 5, 1800f, Named("Raspberry"), Named("Blueberries"), Named("Mushroom"));
        boar.AddComponent<CharacterDrop>().m_drops = new List<CharacterDrop.Drop>
        {
            new CharacterDrop.Drop { m_prefab = Named("RawMeat"), m_amountMax = 2 },
            new CharacterDrop.Drop { m_prefab = Named("LeatherScraps") },
            new CharacterDrop.Drop { m_prefab = Named("TrophyBoar") },
        };
        var lox = Tameable(Creature("Lox"), 4, 3000f, Named("Cloudberry"));
        lox.GetComponent<Tameable>().m_saddleItem = Named("SaddleLox").GetComponent<ItemDrop>();
        lox.GetComponent<Tameable>().m_saddle = lox.AddComponent<Sadle>();
        var prefabs = new List<GameObject>
        {
            boar,
            Tameable(Creature("Wolf"), 4, 2000f, Named("RawMeat"), Named("DeerMeat")),
            lox,
            Creature("Bjorn"), Creature("Neck"), Creature("Hatchling"), Creature("Deathsquito"),
            Creature("Deer", humanoid: false),
        };
        Awaken<ZNetScene>(scene => scene.m_prefabs = prefabs.Concat(items).ToList());
    }

    /// <summary>Spawns a prefab on the ground; an animal may start tame, fed, or both.</summary>
    public static GameObject Spawn(string prefab, float x, float z, bool tame = false, bool fed = false)
    {
        GameObject go = Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(x, 0f, z), Quaternion.identity);
        ZDO zdo = go.GetComponent<ZNetView>().GetZDO();
        if (tame) zdo.Set(ZDOVars.s_tamed, true);
        if (fed) zdo.Set(ZDOVars.s_tameLastFeeding, ZNet.instance.GetTime().Ticks);
        return go;
    }

    /// <summary>As the engine does, the serialized fields are filled before the object wakes.</summary>
    private static void Awaken<T>(System.Action<T> fill) where T : MonoBehaviour, new()
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        fill(go.AddComponent<T>());
        go.SetActive(true);
    }

    private static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<ZNetView>();
        return go;
    }

    private static GameObject Item(string name, ItemType type, float food, string layer = "item")
    {
        GameObject go = Prefab(name);
        go.layer = LayerMask.NameToLayer(layer);
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        ItemDrop.ItemData.SharedData shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_itemType = type;
        shared.m_food = food;
        return go;
    }

    private static GameObject Creature(string name, bool humanoid = true)
    {
        GameObject go = Prefab(name);
        go.layer = LayerMask.NameToLayer("character");
        (humanoid ? go.AddComponent<Humanoid>() : go.AddComponent<Character>()).m_name = name;
        if (humanoid) go.AddComponent<MonsterAI>();
        return go;
    }

    private static GameObject Tameable(GameObject creature, int maxCreatures, float tamingTime, params GameObject[] foods)
    {
        creature.GetComponent<MonsterAI>().m_consumeItems = foods.Select(f => f.GetComponent<ItemDrop>()).ToList();
        Tameable tameable = creature.AddComponent<Tameable>();
        tameable.m_tamingTime = tamingTime;
        tameable.m_fedDuration = 600f;
        creature.AddComponent<Procreation>().m_maxCreatures = maxCreatures;
        return creature;
    }
}
