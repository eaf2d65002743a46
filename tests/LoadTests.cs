/*
 * Loads the plugin from a given config text, then checks its log line, its config values, and that
 * the trough piece gets a fresh prefab on the Hammer table with a container and collider.
 */
using Jotunn.Managers;
using ObdeVex;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void Plugin_loads_as_its_host_loads_it()
    {
        // The null-conditional yields null if no piece is registered yet; the NotSame check
        // compares against this.
        GameObject before = PieceManager.Instance.GetPiece(TroughPiece.PrefabName)?.PiecePrefab;
        // The `using` disposes the loaded game when the test ends.
        using var game = new Loaded("[Reach]\nConfinedReach = 9\n\n[Taming]\nExtraTameables = Neck:Boar:FishRaw\n");

        Assert.Contains($"[Info   :{Plugin.PluginName}] loaded", game.Log);
        Assert.Equal(6f, Plugin.ConfinedReach.Value);
        Assert.Equal("Neck:Boar:FishRaw", Plugin.ExtraTameables.Value);
        // ProductionInterval is absent from the config text.
        Assert.Equal(600f, Plugin.ProductionInterval.Value);

        var piece = PieceManager.Instance.GetPiece(TroughPiece.PrefabName);
        Assert.NotSame(before, piece.PiecePrefab);
        Assert.Equal("Hammer", piece.PieceConfig.PieceTable);
        Assert.NotNull(piece.PiecePrefab.GetComponent<Container>());
        Assert.Equal(2f, piece.PiecePrefab.GetComponent<BoxCollider>().size.x);
    }
}
