/*
 * Declares an empty Notifier class with no members.
 */
namespace Abstraction.Core.Notifiers
{
    public class Notifier
    {
    }
}
