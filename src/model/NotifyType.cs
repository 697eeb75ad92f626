/*
 * Kinds of notification; the values start at 1, so default(NotifyType), which is 0, matches no
 * named member.
 */
namespace IXSALIA.model
{
    public enum NotifyType
    {
        headline = 1,
        system = 2,
        alert = 3
    }
}
