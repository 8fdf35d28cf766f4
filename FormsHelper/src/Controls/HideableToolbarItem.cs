/*
 * Adds a bindable IsVisible flag to a toolbar item and makes the item insert or remove itself from
 * its parent page's toolbar collection to match. OnIsVisibleChanged runs on each change of the
 * flag and once 100 ms after construction. It looks up the toolbar list of a ContentPage,
 * TabbedPage or MasterDetailPage parent and adds or removes the item. Parent is still null in the
 * constructor, so the delayed call is the one that can act on the initial value.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    /// <summary>
    /// Implements <see cref="ToolbarItem"/> to add <see cref="IsVisible"/> bindable property to remove/add a toolbaritem from the page.
    /// </summary>
    public class HideableToolbarItem : ToolbarItem
    {
        /// <summary>
        /// Defaults to false, so an item that never sets IsVisible is removed from its page on the
        /// delayed check once it has a parent.
        /// </summary>
        public static BindableProperty IsVisibleProperty =
            BindableProperty.Create("IsVisible", typeof(bool), typeof(HideableToolbarItem), false, BindingMode.TwoWay);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }


        public HideableToolbarItem()
        {
            InitVisibility();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "IsVisible")
                OnIsVisibleChanged(this, this.IsVisible);
        }

        /// <summary>
        /// async void makes this fire-and-forget: the constructor can't await it.
        /// </summary>
        private async void InitVisibility()
        {
            await Task.Delay(100);

            OnIsVisibleChanged(this, this.IsVisible);
        }

        private void OnIsVisibleChanged(BindableObject bindable, bool newValue)
        {
            HideableToolbarItem toolbarItem = bindable as HideableToolbarItem;

            // Without a parent there is no toolbar list to change, so the call does nothing.
            if (toolbarItem.Parent == null)
            {
                return;
            }

            // The first parent type that matches supplies the list; any other parent type yields
            // null and nothing happens.
            IList<ToolbarItem> toolbarItems = (toolbarItem.Parent as ContentPage)?.ToolbarItems ??
                (toolbarItem.Parent as TabbedPage)?.ToolbarItems ??
                    (toolbarItem.Parent as MasterDetailPage)?.ToolbarItems;

            if (toolbarItems != null)
            {
                // The Contains checks keep adding from creating duplicates and make removing an
                // absent item a no-op.
                if (newValue && !toolbarItems.Contains(toolbarItem))
                {
                    toolbarItems.Add(toolbarItem);
                }
                else if (!newValue && toolbarItems.Contains(toolbarItem))
                {
                    toolbarItems.Remove(toolbarItem);
                }
            }
        }
    }
}
