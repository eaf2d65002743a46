// The host's part, played on the stand-ins: BepInEx loads the plugin, then the game wakes its content,
// spawns animals beside a filled feeding trough and lets some game minutes pass.
using System;
using System.Linq;
using Jotunn.Managers;
using ObdeVex;
using UnityEngine;
using Object = UnityEngine.Object;

// As BepInEx does: the plugin's config file is BepInEx/config/<PluginGuid>.cfg in the working
// folder, written with defaults on the first run; adding the plugin to an object runs its Awake.
var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<Plugin>();

// As the game does.
Vanilla.Wake();
GameObject[] animals =
{
    Vanilla.Spawn("Boar", 0f, 0f),
    Vanilla.Spawn("Boar", 0f, 3f, tame: true, fed: true),
    Vanilla.Spawn("Bjorn", 0f, -3f),
};
GameObject trough = Object.Instantiate(PieceManager.Instance.GetPiece("piece_feedingtrough").PiecePrefab, new Vector3(5f, 0f, 0f), Quaternion.identity);
Inventory food = trough.GetComponent<Container>().GetInventory();
food.AddItem(ObjectDB.instance.GetItemPrefab("Raspberry"), 5);
food.AddItem(ObjectDB.instance.GetItemPrefab("Honey"), 5);
string Contents() => string.Join(", ", food.GetAllItems().Select(i => $"{i.m_stack} {i.m_shared.m_name}"));
Console.WriteLine("trough filled with: " + Contents());

const float Minutes = 15f;
PlayerLoop.Run(Minutes * 60f);

Console.WriteLine($"after {Minutes} game minutes:");
foreach (GameObject animal in animals)
{
    Tameable tameable = animal.GetComponent<Tameable>();
    Procreation breeding = animal.GetComponent<Procreation>();
    Console.WriteLine($"  {animal.name} at {animal.transform.position}: "
        + (tameable == null ? "wild, not tameable" : tameable.GetHoverText().Replace("\n", ", "))
        + (breeding == null ? "" : $", breeding cap {breeding.m_maxCreatures}"));
}
Console.WriteLine("  trough holds: " + Contents());
Console.WriteLine("  on the ground: " + string.Join(", ", Object.FindObjectsOfType<ItemDrop>()
    .GroupBy(i => i.m_itemData.m_shared.m_name).Select(g => $"{g.Count()} {g.Key}")));

Object.Destroy(manager);
