/*
 * Runs each job of the plugin end to end: every test opens a Loaded game, sometimes with config
 * text in the "[Section]" and "Key = value" form that ConfigFile reads. It then spawns vanilla
 * prefabs through Vanilla.Spawn, advances the clock with PlayerLoop.Run and checks hover text,
 * component fields, items on the ground and lines of game.Log. Tests that compare against the
 * unconfigured game open a plain Loaded in its own using block, so it is disposed before the
 * configured one is opened. Hover and OnGround are the probes the tests share.
 */
using System.Linq;
using System.Text;
using HarmonyLib;
using ObdeVex;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Each job of the plugin through the loaded plugin and the running game.</summary>
public class JobTests
{
    /// <summary>
    /// A null left leaves the ZDO as spawned. A number is first written as the seconds of taming
    /// left, and the hover text is read afterwards.
    /// </summary>
    private static string Hover(GameObject animal, float? left)
    {
        if (left != null) animal.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_tameTimeLeft, left.Value);
        return animal.GetComponent<Tameable>().GetHoverText();
    }

    /// <summary>
    /// Counts every live ItemDrop, including items a test spawned itself, by the shared name that
    /// Vanilla.Item builds, such as "$item_leatherscraps" for LeatherScraps.
    /// </summary>
    private static int OnGround(string item) => Object.FindObjectsOfType<ItemDrop>().Count(i => i.m_itemData.m_shared.m_name == item);

    [Fact]
    public void Taming_timer_shows_time_left_only_while_taming_is_under_way()
    {
        using var game = new Loaded();
        // 125.3 s is rounded up to 126 s before it is split, giving 2m 6s.
        Assert.Equal("Boar (wild)\n2m 6s left", Hover(Vanilla.Spawn("Boar", 0f, 0f), 125.3f));
        // A tame boar shows no timer even with time left in its ZDO, and reads hungry because it
        // was spawned without a feeding.
        Assert.Equal("Boar (tame, hungry)", Hover(Vanilla.Spawn("Boar", 0f, 0f, tame: true), 125.3f));
        // No value and zero both mean no taming under way, so neither shows a timer.
        Assert.Equal("Boar (wild)", Hover(Vanilla.Spawn("Boar", 0f, 0f), null));
        Assert.Equal("Boar (wild)", Hover(Vanilla.Spawn("Boar", 0f, 0f), 0f));
    }

    /// <summary>
    /// 0.2 s rounds up to 1s. 59.5 s rounds up to 60 s and only then becomes minutes, so it shows
    /// "1m 0s" rather than "60s".
    /// </summary>
    [Theory]
    [InlineData(0.2f, "1s")]
    [InlineData(59.5f, "1m 0s")]
    public void Taming_timer_rounds_up_to_whole_seconds(float left, string shown)
    {
        using var game = new Loaded();
        Assert.EndsWith("\n" + shown + " left", Hover(Vanilla.Spawn("Boar", 0f, 0f), left));
    }

    [Theory]
    [InlineData("", 5, 10f, 3f)]
    [InlineData("MaxCreaturesMultiplier = 4\nTotalCheckRangeOverride = 30\nPartnerCheckRangeMultiplier = 2", 20, 30f, 6f)]
    [InlineData("MaxCreaturesMultiplier = 4\nMaxCreaturesMinimum = 25", 25, 10f, 3f)]
    public void Breeding_caps_scale_each_spawned_animal_and_log_once_per_kind(string settings, int max, float total, float partner)
    {
        // MoreTameableAnimals is on so that Bjorn also gets a Procreation to scale.
        using var game = new Loaded("[Breeding]\n" + settings + "\n[Taming]\nMoreTameableAnimals = true\n");
        Procreation boar = Vanilla.Spawn("Boar", 0f, 0f).GetComponent<Procreation>();
        Vanilla.Spawn("Boar", 3f, 0f);
        Procreation bjorn = Vanilla.Spawn("Bjorn", 0f, 3f).GetComponent<Procreation>();

        // The boar's unscaled values are 5, 10 and 3. Row two gives 5 × 4 = 20, the range override
        // 30 and 3 × 2 = 6. In row three, 5 × 4 = 20 falls below the minimum of 25, so 25 is used.
        Assert.Equal((max, total, partner), (boar.m_maxCreatures, boar.m_totalCheckRange, boar.m_partnerCheckRange));
        string[] reports = game.Log.Split('\n').Where(l => l.Contains("] breeding ")).ToArray();
        // With no breeding settings nothing is scaled and no report is logged, even though Bjorn
        // is tameable.
        if (settings == "")
            Assert.Empty(reports);
        else
        {
            // Two boars were spawned, but only one line appears per kind, so the count is two:
            // Boar then Bjorn.
            Assert.Equal(2, reports.Length);
            Assert.EndsWith($"breeding Boar: max 5 -> {max}, range 10 -> {total}, partner 3 -> {partner}", reports[0]);
            // Bjorn breeds into itself, so half its cap is reported, using integer division: a cap
            // of 10 gives 5.
            Assert.Contains($"breeding Bjorn: max 10 -> {bjorn.m_maxCreatures} (offspring is itself, so {bjorn.m_maxCreatures / 2} animals in practice)", reports[1]);
        }
    }

    [Fact]
    public void More_tameable_animals_tame_eat_and_breed_like_their_donor()
    {
        // The baseline proves Bjorn is not tameable without the option.
        using (var off = new Loaded())
            Assert.Null(ZNetScene.instance.GetPrefab("Bjorn").GetComponent<Tameable>());

        using var game = new Loaded("[Taming]\nMoreTameableAnimals = true\n");
        foreach (string creature in new[] { "Neck", "Hatchling", "Deathsquito" })
            Assert.NotNull(ZNetScene.instance.GetPrefab(creature).GetComponent<Tameable>());
        GameObject bjorn = Vanilla.Spawn("Bjorn", 0f, 0f);
        // Honey is not among the boar's foods in Vanilla, yet Bjorn is no longer hungry after 10 s
        // with it 3 units away. Bjorn's food list is therefore not just a copy of its donor's.
        Vanilla.Spawn("Honey", 3f, 0f);
        PlayerLoop.Run(10f);

        Tameable tameable = bjorn.GetComponent<Tameable>();
        // Bjorn takes the boar's taming and fed times but no saddle.
        Assert.Equal((1800f, 600f, null), (tameable.m_tamingTime, tameable.m_fedDuration, tameable.m_saddle));
        Assert.False(tameable.IsHungry());
        // Fed but still wild, Bjorn shows the taming timer.
        Assert.EndsWith("left", tameable.GetHoverText());
        // Fish1 is in the list although the boar's foods lack it.
        Assert.Contains("Fish1", bjorn.GetComponent<MonsterAI>().m_consumeItems.Select(i => i.name));
        Procreation breeding = bjorn.GetComponent<Procreation>();
        Assert.Equal((10, "Bjorn"), (breeding.m_maxCreatures, breeding.m_offspring.name));
        Assert.Contains("Bjorn: tameable like Boar, 6/6 foods, breeds into more Bjorn (cap 10, 5 in practice)", game.Log);
    }

    [Fact]
    public void Extra_tameables_apply_good_entries_and_report_the_rest()
    {
        // Entries are split on ';', fields on ':' and foods on ','. Each bad entry below is
        // reported on its own while the good ones still apply.
        using var game = new Loaded("[Taming]\nExtraTameables = Neck:Boar:FishRaw,Pebble;Bad;Nobody:Wolf:RawMeat;Boar:Wolf:RawMeat;Deer:Boar:RawMeat;Hatchling:Lox:RawMeat\n");

        GameObject neck = ZNetScene.instance.GetPrefab("Neck");
        Assert.NotNull(neck.GetComponent<Tameable>());
        // FishRaw resolves and Pebble does not, hence "1/2 foods". Fish1 is then added after the
        // named foods.
        Assert.Equal(new[] { "FishRaw", "Fish1" }, neck.GetComponent<MonsterAI>().m_consumeItems.Select(i => i.name));
        Assert.Contains("Neck: tameable like Boar, 1/2 foods", game.Log);
        Tameable hatchling = ZNetScene.instance.GetPrefab("Hatchling").GetComponent<Tameable>();
        // Hatchling takes the taming time of its donor Lox, but not Lox's saddle item or saddle.
        Assert.Equal((3000f, null, null), (hatchling.m_tamingTime, hatchling.m_saddleItem, hatchling.m_saddle));
        Assert.Contains("food Pebble did not resolve - left out", game.Log);
        Assert.Contains("entry 'Bad' skipped", game.Log);
        Assert.Contains("Nobody: skipped - creature not found", game.Log);
        Assert.Contains("Boar: skipped - already tameable", game.Log);
        Assert.Contains("Deer: skipped - no MonsterAI, so it cannot eat", game.Log);
        // The skipped Boar:Wolf entry leaves the boar's cap at 5; the wolf's is 4.
        Assert.Equal(5, ZNetScene.instance.GetPrefab("Boar").GetComponent<Procreation>().m_maxCreatures);
    }

    [Fact]
    public void Tame_candidates_are_listed_sorted()
    {
        using var game = new Loaded("[Taming]\nListTameCandidates = true\n");
        // The four are the humanoid creatures without a Tameable, in alphabetical order. Deer has
        // no MonsterAI and is left out.
        Assert.Contains("creatures that could be made tameable (4): Bjorn, Deathsquito, Hatchling, Neck\n", game.Log);
    }

    [Fact]
    public void Fed_tame_animal_yields_its_non_food_loot_at_its_feet()
    {
        // Without the option, no Produce is added to the prefab.
        using (var off = new Loaded())
            Assert.Null(ZNetScene.instance.GetPrefab("Boar").GetComponent<Produce>());

        // A ProductionPercent of 1 means one whole item per 30 s interval, so a 75 s run spans two
        // intervals.
        using var game = new Loaded("[Production]\nPassiveProduction = true\nProductionInterval = 30\nProductionPercent = 1\n");
        GameObject boar = Vanilla.Spawn("Boar", 0f, 0f, tame: true, fed: true);
        PlayerLoop.Run(75f);

        ItemDrop[] ground = Object.FindObjectsOfType<ItemDrop>();
        Assert.NotEmpty(ground);
        // The boar's raw meat (a food) and its trophy are both left out; only leather scraps come.
        Assert.All(ground, i => Assert.Equal("$item_leatherscraps", i.m_itemData.m_shared.m_name));
        Assert.All(ground, i => Assert.True(Vector3.Distance(i.transform.position, boar.transform.position) < 1f));
    }

    [Fact]
    public void Hungry_spell_restarts_the_production_count()
    {
        using var game = new Loaded("[Production]\nPassiveProduction = true\nProductionInterval = 30\nProductionPercent = 1\n");
        ZDO zdo = Vanilla.Spawn("Boar", 0f, 0f, tame: true, fed: true).GetComponent<ZNetView>().GetZDO();
        PlayerLoop.Run(35f);
        // A feeding at tick 0 lies far before the 600 s fed duration, so the boar turns hungry.
        zdo.Set(ZDOVars.s_tameLastFeeding, 0L);
        PlayerLoop.Run(20f);
        zdo.Set(ZDOVars.s_tameLastFeeding, ZNet.instance.GetTime().Ticks);

        // Nothing lies on the ground 25 s after the new feeding and one hide does at 55 s. The 30
        // s interval is therefore counted from the new feeding, not carried over from before the
        // hungry spell.
        PlayerLoop.Run(25f);
        Assert.Equal(0, OnGround("$item_leatherscraps"));
        PlayerLoop.Run(30f);
        Assert.Equal(1, OnGround("$item_leatherscraps"));
    }

    /// <summary>A share of one hide is that chance of a hide: never more, never a sure one.</summary>
    [Theory]
    [InlineData("0", 0, 0)]
    [InlineData("0.25", 70, 130)]
    public void Production_share_of_one_item_is_a_chance(string percent, int fewest, int most)
    {
        using var game = new Loaded($"[Production]\nPassiveProduction = true\nProductionPercent = {percent}\n");
        Produce produce = Vanilla.Spawn("Boar", 0f, 0f, tame: true, fed: true).GetComponent<Produce>();
        // Traverse calls the private DropShare directly, 400 times, without advancing the clock.
        for (int i = 0; i < 400; i++) Traverse.Create(produce).Method("DropShare").GetValue();

        // A 0.25 share expects 100 hides out of 400, and 70 to 130 allows for random spread; a 0
        // share must give none.
        Assert.InRange(OnGround("$item_leatherscraps"), fewest, most);
        Assert.Equal(0, OnGround("$item_rawmeat") + OnGround("$item_trophyboar"));
    }

    [Fact]
    public void Hungry_animal_eats_a_loose_fish_out_of_water_only()
    {
        using var game = new Loaded("[Taming]\nMoreTameableAnimals = true\n");
        Tameable bjorn = Vanilla.Spawn("Bjorn", 0f, 0f, tame: true).GetComponent<Tameable>();
        // This fish is moved below the ground line to y = -1, one unit from Bjorn.
        Vanilla.Spawn("Fish1", 1f, 0f).transform.position = new Vector3(1f, -1f, 0f);
        PlayerLoop.Run(10f);
        Assert.True(bjorn.IsHungry());

        // The second fish lies on the ground, farther away than the first, so distance is not what
        // spared the first one.
        Vanilla.Spawn("Fish1", 4f, 0f);
        PlayerLoop.Run(10f);
        Assert.False(bjorn.IsHungry());
        // The eaten fish is gone and only the one below the ground line remains.
        Assert.Equal(-1f, Assert.Single(Object.FindObjectsOfType<Fish>()).transform.position.y);
    }

    [Fact]
    public void Unloading_removes_the_patches()
    {
        // No using here, because the test disposes midway and then reads the same boar again.
        var game = new Loaded();
        GameObject boar = Vanilla.Spawn("Boar", 0f, 0f);
        Assert.EndsWith("left", Hover(boar, 100f));
        game.Dispose();
        // Once disposed, the same time left no longer shows a timer.
        Assert.Equal("Boar (wild)", Hover(boar, 100f));
    }

    [Fact]
    public void Extra_entries_need_three_fields_and_drop_empty_parts()
    {
        var report = new StringBuilder();
        // Holds a two-field entry, one with an empty food field, an empty entry, padded and blank
        // foods, and a trailing ';'.
        var parsed = Species.ParseExtra("Neck:Boar;Neck:Boar:;;Bjorn:Wolf: RawMeat , ,Honey;", report);

        Assert.Equal(new[] { "Neck", "Bjorn" }, parsed.Select(s => s.Prefab));
        // "Neck:Boar:" has three fields, so it is kept with no foods. The two-field "Neck:Boar" is
        // the one skipped.
        Assert.Empty(parsed[0].Foods);
        Assert.Equal(new[] { "RawMeat", "Honey" }, parsed[1].Foods);
        // Empty entries are dropped without a report, so only the two-field entry is reported.
        Assert.Equal("  ExtraTameables entry 'Neck:Boar' skipped - write it Prefab:Donor:Food,Food\n", report.ToString());
    }
}
