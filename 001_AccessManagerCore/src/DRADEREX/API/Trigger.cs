/*
 * Declares Trigger in DRADEREX.API as a class with no members.
 */
namespace DRADEREX.API
{
    public class Trigger
    {
    }
}
