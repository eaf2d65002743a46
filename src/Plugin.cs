/*
 * Binds the plugin's settings into static ConfigEntry fields, which the patches and components
 * read directly. It then applies every Harmony patch in the assembly and registers the trough
 * piece. Log is assigned first so that patches can log. Config binding runs outside the try, while
 * patching and registration are guarded, so a failure there is logged instead of stopping the
 * game. OnDestroy removes patches by the same id that applied them.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ObdeVex
{
    /// <summary>
    /// The GUID also names the Harmony instance, so UnpatchAll(PluginGuid) removes only this plugin's patches.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.jotunn.jotunn")]
    [BepInProcess("valheim.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "lanrorio.feedingtrough";
        public const string PluginName = "Lanrorio's Feeding Trough";
        public const string PluginVersion = "1.2.1";

        /// <summary>
        /// Assigned once at the start of Awake, before any patch is applied.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<float> ConfinedReach;
        /// <summary>
        /// BreedingCaps reads these in its Procreation.Awake prefix, so a new value only reaches
        /// creatures that wake afterwards. The cap there becomes the larger of round(vanilla ×
        /// multiplier) and the minimum. A boar limit of 5 at multiplier 4 gives 20, and a minimum
        /// of 30 lifts that to 30.
        /// </summary>
        internal static ConfigEntry<float> MaxCreaturesMultiplier;
        internal static ConfigEntry<int> MaxCreaturesMinimum;
        /// <summary>
        /// 0 means off because BreedingCaps only overrides a range above zero. It also clamps any
        /// override to MaxUsefulRange.
        /// </summary>
        internal static ConfigEntry<float> TotalCheckRangeOverride;
        /// <summary>
        /// BreedingCaps applies any value above zero, so the default 1 writes the vanilla range
        /// back unchanged and logs nothing.
        /// </summary>
        internal static ConfigEntry<float> PartnerCheckRangeMultiplier;
        /// <summary>
        /// TamePatch reads the three taming entries once, when ZNetScene and ObjectDB have both
        /// woken. Later edits need a restart.
        /// </summary>
        internal static ConfigEntry<bool> MoreTameableAnimals;
        internal static ConfigEntry<string> ExtraTameables;
        internal static ConfigEntry<bool> ListTameCandidates;
        /// <summary>
        /// TamePatch attaches Produce components only if this was on at startup. Each Produce tick
        /// reads it again, so turning it off works at once, while turning it on needs a restart.
        /// </summary>
        internal static ConfigEntry<bool> PassiveProduction;
        /// <summary>
        /// Read on every Produce tick, so a new interval applies at once. Ticks run every 10
        /// seconds, so a yield can come up to 10 seconds after the interval ends.
        /// </summary>
        internal static ConfigEntry<float> ProductionInterval;
        internal static ConfigEntry<float> ProductionPercent;
        /// <summary>
        /// Stays null if creating the Harmony instance throws, hence the null-conditional call in
        /// OnDestroy.
        /// </summary>
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            ConfinedReach = Config.Bind("Reach", "ConfinedReach", 0f,
                new ConfigDescription(
                    "For pens and towers where animals sit in a tight cell next to the trough and never eat from it. When there is no walkable path to the trough, an animal this many metres or closer, with nothing solid between it and the bowl, is still offered food. 0 turns this off and leaves behaviour as it was; 3 suits a 2x1 or 2x2 cell. Takes effect at once.",
                    new AcceptableValueRange<float>(0f, 6f)));

            MaxCreaturesMultiplier = Config.Bind("Breeding", "MaxCreaturesMultiplier", 1f,
                new ConfigDescription(
                    "Multiplies how many animals of one kind will breed in one spot. The game's own limit is 4 to 10 depending on the animal, so 4 takes a boar pen from 5 to 20. 1 leaves the game's limit alone. Restart the game after changing.",
                    new AcceptableValueRange<float>(1f, 50f)));
            MaxCreaturesMinimum = Config.Bind("Breeding", "MaxCreaturesMinimum", 0,
                new ConfigDescription(
                    "A floor under the number above, whatever the multiplier works out to. 0 means no floor. Restart the game after changing.",
                    new AcceptableValueRange<int>(0, 200)));
            // The text and the range both use BreedingCaps.MaxUsefulRange, so they show the same
            // limit.
            TotalCheckRangeOverride = Config.Bind("Breeding", "TotalCheckRangeOverride", 0f,
                new ConfigDescription(
                    $"Radius in metres the animals are counted over. 0 keeps each animal's own value (4 to 20 in the game). Capped at {Mathf.RoundToInt(BreedingCaps.MaxUsefulRange)}: past that the game only counts animals that happen to be loaded. Restart the game after changing.",
                    new AcceptableValueRange<float>(0f, BreedingCaps.MaxUsefulRange)));
            PartnerCheckRangeMultiplier = Config.Bind("Breeding", "PartnerCheckRangeMultiplier", 1f,
                new ConfigDescription(
                    "Multiplies how close two animals must be to court. Larger makes breeding easier in a crowded pen. 1 leaves the game's value alone. Restart the game after changing.",
                    new AcceptableValueRange<float>(1f, 10f)));

            MoreTameableAnimals = Config.Bind("Taming", "MoreTameableAnimals", false,
                "Makes the bear (Bjorn), Neck, Hatchling and Deathsquito tameable, and breedable into more of themselves, eating the foods listed in the mod's code (bear: berries, honey, mushrooms, fish, raw meat). Off leaves them wild. Restart the game after changing.");
            ExtraTameables = Config.Bind("Taming", "ExtraTameables", "",
                "More animals to make tameable, including ones added by other mods, written Prefab:Donor:Food,Food and separated by semicolons: for example Neck:Boar:FishRaw,RawMeat;MyModCreature:Wolf:RawMeat. Donor is a vanilla tameable (Boar, Wolf or Lox) whose taming effects and numbers are copied. Only creatures with MonsterAI and Humanoid can eat, so deer, hares and seals cannot be added. Empty adds none. Restart the game after changing.");
            ListTameCandidates = Config.Bind("Taming", "ListTameCandidates", false,
                "Writes the prefab names of every creature that could be made tameable (it has MonsterAI and Humanoid and no Tameable yet), other mods' included, to the BepInEx log at startup, to copy into ExtraTameables. Restart the game after changing.");

            PassiveProduction = Config.Bind("Production", "PassiveProduction", false,
                "Fed, tame animals periodically drop a share of what they would give if killed: hide, pelt, feathers, fangs. Meat and trophies never come this way. A few well-kept animals instead of a big farm. Restart the game after turning it on.");
            ProductionInterval = Config.Bind("Production", "ProductionInterval", 600f,
                new ConfigDescription(
                    "Seconds between an animal's yields. The animal must be fed the whole time: going hungry restarts the count.",
                    new AcceptableValueRange<float>(30f, 7200f)));
            ProductionPercent = Config.Bind("Production", "ProductionPercent", 0.25f,
                new ConfigDescription(
                    "Share of a kill's non-food drops given each time, 0 to 1. Fractions become a chance rather than rounding to nothing, so 0.25 of one hide is a one-in-four hide.",
                    new AcceptableValueRange<float>(0f, 1f)));

            // If PatchAll throws, TroughPiece.Register is skipped, and patches already applied
            // stay in place.
            try
            {
                _harmony = new Harmony(PluginGuid);
                _harmony.PatchAll(typeof(Plugin).Assembly);
                TroughPiece.Register();
                Logger.LogInfo("loaded");
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"failed to load, game continues without it: {ex}");
            }
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(PluginGuid);
        }
    }
}
