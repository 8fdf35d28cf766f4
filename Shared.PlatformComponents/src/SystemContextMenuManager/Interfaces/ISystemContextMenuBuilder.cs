/*
 * Declares a fluent context-menu builder where both AddContextMenuItem overloads return the
 * builder so calls can be chained. Awaiting ShowContextMenu yields a result holding a menu id and
 * an argument.
 */
using System.Threading.Tasks;
using Shared.PlatformComponents.SystemContextMenuManager.Models;

namespace Shared.PlatformComponents.SystemContextMenuManager.Interfaces
{
    public interface ISystemContextMenuBuilder
    {
        string CancelCaption { get; set; }

        ISystemContextMenuBuilder AddContextMenuItem(int itemId, string caption, object argument = null);

        ISystemContextMenuBuilder AddContextMenuItem(int itemId, string caption, string iconFileName, object argument = null);

        Task<SystemContextMenuActionResult> ShowContextMenu();

        void CancelAwaitingResult();
   }
}
