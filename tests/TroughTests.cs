using System.Linq;
using Jotunn.Managers;
using ObdeVex;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TroughTests
{
    /// <summary>Builds the registered trough at x, with food in it, as a player would.</summary>
    private static Inventory Trough(float x, string food, int amount)
    {
        GameObject prefab = PieceManager.Instance.GetPiece(TroughPiece.PrefabName).PiecePrefab;
        Inventory inventory = Object.Instantiate(prefab, new Vector3(x, 0f, 0f), Quaternion.identity).GetComponent<Container>().GetInventory();
        inventory.AddItem(ObjectDB.instance.GetItemPrefab(food), amount);
        return inventory;
    }

    [Fact]
    public void Hungry_animal_with_a_path_eats_from_the_trough()
    {
        using var game = new Loaded();
        Inventory trough = Trough(6f, "Raspberry", 5);
        Tameable boar = Vanilla.Spawn("Boar", 0f, 0f, tame: true).GetComponent<Tameable>();

        PlayerLoop.Run(10f);

        Assert.False(boar.IsHungry());
        Assert.Equal(4, trough.CountItems("$item_raspberry"));
    }

    /// <summary>The boar stands 1.5 m from the bowl, a barrier of the given height between them: a
    /// low fence takes its path and leaves its view, a wall takes both. A unit already lying in the
    /// bowl is offered before the trough's own.</summary>
    [Theory]
    [InlineData(0f, 0.5f, "Raspberry", false, false)]
    [InlineData(3f, 0.5f, "Raspberry", false, true)]
    [InlineData(3f, 0.5f, "Raspberry", true, true)]
    [InlineData(3f, 2f, "Raspberry", false, false)]
    [InlineData(3f, 0f, "RawMeat", false, false)]
    public void Confined_reach_feeds_an_animal_without_a_path_only_within_reach_and_sight(float reach, float barrier, string food, bool inBowl, bool fed)
    {
        using var game = new Loaded($"[Reach]\nConfinedReach = {reach}\n");
        Inventory trough = Trough(2f, food, 5);
        if (inBowl) Vanilla.Spawn(food, 2f, 0f);
        var fence = new GameObject("fence") { layer = LayerMask.NameToLayer("piece") };
        fence.transform.position = new Vector3(0.75f, 0f, 0f);
        fence.AddComponent<BoxCollider>().size = new Vector3(0.1f, barrier * 2f, 2f);
        Tameable boar = Vanilla.Spawn("Boar", 0.5f, 0f, tame: true).GetComponent<Tameable>();

        PlayerLoop.Run(10f);

        Assert.Equal(fed, !boar.IsHungry());
        Assert.Equal(fed && !inBowl ? 4 : 5, trough.GetAllItems().Sum(i => i.m_stack));
    }
}
