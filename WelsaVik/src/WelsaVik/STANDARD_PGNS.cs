/*
 * Gives fixed unsigned 32-bit values to two named PGNs.
 */
namespace WelsaVik
{
    public enum STANDARD_PGNS : uint
    {
        PGN126992 = 0x01F01000u,
        PGN126993 = 0x01F01100u
    }
}
