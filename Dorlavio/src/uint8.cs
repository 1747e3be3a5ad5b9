/*
 * Declares an internal class uint8 that has no members.
 */
namespace Dorlavio
{
    class uint8
    {
    }
}
