/*
 * Describes an extra tameable creature: its prefab, the donor whose taming and breeding components
 * are copied, its foods and how it rears young. The built-in list All and the entries parsed from
 * the ExtraTameables text are both built through Simple. So every one of them breeds into itself,
 * with no separate offspring prefab.
 */
using System.Collections.Generic;

namespace ObdeVex
{
    /// <summary>
    /// One extra tameable: the creature, the tameable it copies, its foods and how
    /// it breeds.
    /// </summary>
    internal sealed class Species
    {
        internal readonly string Prefab;
        internal readonly string Donor;
        internal readonly string[] Foods;
        internal readonly Rearing Rearing;
        internal readonly string Offspring;

        private Species(string prefab, string donor, Rearing rearing, string offspring, params string[] foods)
        { Prefab = prefab; Donor = donor; Rearing = rearing; Offspring = offspring; Foods = foods; }

        private static Species Simple(string prefab, string donor, params string[] foods)
            => new Species(prefab, donor, Rearing.Itself, null, foods);

        /// <summary>Parses "Prefab:Donor:Food,Food;Prefab:Donor:Food".</summary>
        internal static List<Species> ParseExtra(string setting, System.Text.StringBuilder report)
        {
            var result = new List<Species>();
            // A null setting counts as empty. Empty pieces between semicolons are dropped, but a
            // piece of only spaces still reaches the field check and is reported as skipped.
            foreach (string part in (setting ?? "").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = part.Trim().Split(':');
                // Exactly three colon-separated fields are required, so an extra colon rejects the
                // entry. A blank food field is accepted and gives a species with no foods.
                if (fields.Length != 3 || fields[0].Trim().Length == 0 || fields[1].Trim().Length == 0)
                {
                    report.Append("  ExtraTameables entry '" + part.Trim() + "' skipped - write it Prefab:Donor:Food,Food\n");
                    continue;
                }
                var foods = new List<string>();
                foreach (string food in fields[2].Split(','))
                    if (food.Trim().Length > 0) foods.Add(food.Trim());
                // For example, "Neck : Boar : FishRaw, RawMeat" becomes Neck copying Boar, eating
                // FishRaw and RawMeat.
                result.Add(Simple(fields[0].Trim(), fields[1].Trim(), foods.ToArray()));
            }
            return result;
        }

        // Every entry copies a vanilla tameable and breeds into more of itself.
        internal static readonly Species[] All = new[]
        {
            Simple("Bjorn",      "Boar",  "Blueberries", "Raspberry", "Honey", "Mushroom", "FishRaw", "RawMeat"),
            Simple("Neck",       "Boar",  "FishRaw", "RawMeat", "Mushroom", "Raspberry"),
            Simple("Hatchling",  "Wolf",  "FishRaw", "WolfMeat", "RawMeat", "DeerMeat"),
            Simple("Deathsquito","Boar",  "Bloodbag", "Entrails", "Honey", "Cloudberry"),
        };
    }
}
