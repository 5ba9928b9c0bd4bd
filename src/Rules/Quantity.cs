/*
 * How much of a stack a click or a trash request moves, and how a reserved slot treats items of
 * another kind.
 */
namespace ZIM.Rules
{
    /// <summary>
    /// The amount taken from a stack: one item, half of it, or the whole stack.
    /// </summary>
    internal enum Quantity
    {
        One,
        Half,
        Full,
    }

    /// <summary>
    /// Strict keeps other kinds out of a reserved slot; GiveWay lets them in when nothing else fits.
    /// </summary>
    internal enum ReservationMode
    {
        Strict,
        GiveWay,
    }
}
