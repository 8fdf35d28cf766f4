/*
 * Immutable result of a context-menu choice, holding the tapped item's integer id and its
 * argument, both set only through the constructor.
 */
namespace Shared.PlatformComponents.SystemContextMenuManager.Models
{
    public class SystemContextMenuActionResult
    {
        public int TappedMenuId { get; }

        public object Argument { get; }

        public SystemContextMenuActionResult(int tappedMenuId, object argument)
        {
            TappedMenuId = tappedMenuId;
            Argument = argument;
        }
    }
}
