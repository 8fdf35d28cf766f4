/*
 * Holds one context-menu entry until the menu is built: its caption, an optional icon file name,
 * and the argument returned when the entry is picked.
 */
namespace Shared.PlatformComponents.Droid.SystemContextMenuManager.InternalModels
{
    internal class MenuItemToCreate
    {
        public string Caption { get; }
        public string IconFileName { get; }
        public object Argument { get; }

        public MenuItemToCreate(string caption, string iconFileName, object argument)
        {
            Caption = caption;
            IconFileName = iconFileName;
            Argument = argument;
        }
    }
}
