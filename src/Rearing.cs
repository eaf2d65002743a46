namespace ObdeVex
{
    /// <summary>
    /// How a species' young come: as more of the creature itself, from an egg that hatches into
    /// it, or as a baby that grows up into it.
    /// </summary>
    internal enum Rearing
    {
        Itself,
        Egg,
        Baby,
    }
}
