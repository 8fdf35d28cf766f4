/*
 * Shows choices in the support action bar of the Forms activity and returns the user's pick as a
 * task. Callers add items and then call ShowContextMenu, which starts an ActionMode with this
 * object as callback. OnCreateActionMode fills the menu, and OnActionItemClicked resolves the task
 * with the item id and argument. OnDestroyActionMode resolves the task with null if it is still
 * pending and drops the items. The item dictionary and TaskCompletionSource are shared by these
 * callbacks, so items must be added again before each showing.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.View;
using AndroidX.AppCompat.View.Menu;
using DroidContextHolder;
using Java.Lang;
using Shared.PlatformComponents.Droid.SystemContextMenuManager.InternalModels;
using Shared.PlatformComponents.SystemContextMenuManager.Interfaces;
using Shared.PlatformComponents.SystemContextMenuManager.Models;
using Xamarin.Forms;
using Android.Views;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Bitmap = Android.Graphics.Bitmap;
using Color = Android.Graphics.Color;
using Math = System.Math;
using ActionMode = AndroidX.AppCompat.View.ActionMode;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;
using Exception = System.Exception;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.SystemContextMenuManager.SystemContextMenuBuilder))]

namespace Shared.PlatformComponents.Droid.SystemContextMenuManager
{
    public class SystemContextMenuBuilder: Java.Lang.Object, ISystemContextMenuBuilder, ActionMode.ICallback
    {
        #region Instance fields

        private Activity _context;
        private TaskCompletionSource<SystemContextMenuActionResult> _taskCompletionSource;
        /// <summary>
        /// Keyed by item id, so adding the same id twice throws from Dictionary.Add. The field is
        /// null until the first item is added, and again after the action mode is destroyed.
        /// </summary>
        private Dictionary<int, MenuItemToCreate> _menuItemsToCreate;
        private ActionMode _supportActionMode;
        public string CancelCaption { get; set; }

        #endregion

        #region Constructors

        public SystemContextMenuBuilder()
        {
            _context = ContextHolder.FormsContext;
        }

        #endregion

        #region ISystemContextMenuBuilder implementation

        public ISystemContextMenuBuilder AddContextMenuItem(int itemId, string caption, object argument = null)
        {
            if (_menuItemsToCreate == null)
            {
                _menuItemsToCreate = new Dictionary<int, MenuItemToCreate>();
            }

            _menuItemsToCreate.Add(itemId, new MenuItemToCreate(caption, null, argument));
            return this;
        }

        public ISystemContextMenuBuilder AddContextMenuItem(int itemId, string caption, string iconFileName, object argument = null)
        {
            if (_menuItemsToCreate == null)
            {
                _menuItemsToCreate = new Dictionary<int, MenuItemToCreate>();
            }

            _menuItemsToCreate.Add(itemId, new MenuItemToCreate(caption, iconFileName, argument));
            return this;
        }

        /// <summary>
        /// Items are added in the dictionary's enumeration order, all in group 0 with order 0.
        /// Icons load asynchronously and are set on the item when loading finishes, which may be
        /// after the menu is visible.
        /// </summary>
        private void CreateContextMenu(IMenu menu)
        {
            foreach (var item in _menuItemsToCreate)
            {
                var itemId = item.Key;
                var itemConfiguration = item.Value;

                var androidMenuItem = menu.Add(0, itemId, 0, itemConfiguration.Caption);
                if (!string.IsNullOrEmpty(itemConfiguration.IconFileName))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // itemConfiguration and androidMenuItem are per-iteration locals, so each
                        // queued callback sets the icon of its own item.
                        var bitmap = await ResourceManager.GetBitmapAsync(_context.Resources, itemConfiguration.IconFileName);
                        BitmapDrawable  bitmapDrawable = new BitmapDrawable(_context.Resources, bitmap);
                        androidMenuItem.SetIcon(bitmapDrawable);
                    });
                }
            }
        }

        /// <summary>
        /// A known id resolves the task with its id and argument, and the IsCompleted check leaves
        /// an already resolved task as it is. An unknown id resolves the task with null.
        /// </summary>
        private void HandleActionItemClicked(IMenuItem item)
        {
            if (_menuItemsToCreate.ContainsKey(item.ItemId))
            {
                var customData = _menuItemsToCreate[item.ItemId];

                if (!_taskCompletionSource.Task.IsCompleted)
                {
                    _taskCompletionSource.SetResult(new SystemContextMenuActionResult(item.ItemId, customData.Argument));
                }
            }
            else
            {
                _taskCompletionSource?.SetResult(null);
            }
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            // Returning false reports that the menu was not changed during prepare.
            return false;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            CreateContextMenu(menu);
            // Returning true lets the action mode start; false would cancel it.
            return true;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            // Clearing first stops further picks while the mode closes. Finish then leads to
            // OnDestroyActionMode, which finds the task already completed.
            mode?.Menu?.Clear();
            
            HandleActionItemClicked(item);

            _supportActionMode?.Finish();
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            // This covers dismissal without a pick, such as the close button. Because the items
            // are reset here, the next ShowContextMenu needs fresh items.
            if (_taskCompletionSource != null && !_taskCompletionSource.Task.IsCompleted)
            {
                _taskCompletionSource.SetResult(null);
            }
            _supportActionMode?.Dispose();
            _supportActionMode = null;
            _menuItemsToCreate?.Clear();
            _menuItemsToCreate = null;
        }

        public Task<SystemContextMenuActionResult> ShowContextMenu()
        {
            // An earlier menu still open is closed first, resolving its result as null, while the
            // items for the new menu are kept.
            var menuItemsToCreate = _menuItemsToCreate;
            _menuItemsToCreate = null;
            _supportActionMode?.Finish();
            _menuItemsToCreate = menuItemsToCreate;

            // Each showing gets a new source. Any earlier pending one was resolved with null when
            // Finish above destroyed its mode.
            _taskCompletionSource = new TaskCompletionSource<SystemContextMenuActionResult>();

            // StartSupportActionMode exists only on AppCompatActivity, so any other activity type
            // gets an exception here.
            if (!(_context is AppCompatActivity))
            {
                throw new System.Exception("Menu items on non-support Activity is not supported.");
            }

            // The returned task completes later from a callback: a click, a dismissal, another
            // ShowContextMenu, or CancelAwaitingResult.
            _supportActionMode = ((AppCompatActivity)_context).StartSupportActionMode(this);

            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Resolves any pending result with null and closes the menu. Clearing the menu first means
        /// no item can still be clicked. With no menu shown, it only resolves the pending source.
        /// </summary>
        public void CancelAwaitingResult()
        {
            _supportActionMode?.Menu?.Clear();

            if (_taskCompletionSource != null && !_taskCompletionSource.Task.IsCompleted)
            {
                _taskCompletionSource.SetResult(null);
            }
            _supportActionMode?.Finish();
        }

        #endregion
    }
}
