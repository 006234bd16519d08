// Stand-in for I2 Localization (Inter Illusion): the game only imports the I2.Loc namespace; none of its types are used.
namespace I2.Loc
{
    internal static class I2LocNamespace { }
}
