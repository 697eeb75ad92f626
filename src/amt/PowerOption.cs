/*
 * Names the power actions that can be requested for a managed machine.
 */
namespace IXSALIA.amt
{
    public enum PowerOption
    {
        PowerUp,
        PowerCycle,
        PowerDown,
        Reset
    }
}
