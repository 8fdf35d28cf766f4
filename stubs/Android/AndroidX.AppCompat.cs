// Stand-in for the Android host: the AndroidX.AppCompat types the Android parts call; an action
// mode prints its menu items.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.AppCompat.View.Menu;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        /// <summary>
        /// Shows the callback's menu in the action bar; the host taps an item with
        /// IMenu.PerformIdentifierAction.
        /// </summary>
        public AndroidX.AppCompat.View.ActionMode StartSupportActionMode(AndroidX.AppCompat.View.ActionMode.ICallback callback)
        {
            var mode = new AndroidX.AppCompat.View.ActionMode(callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu))
            {
                return null;
            }
            callback.OnPrepareActionMode(mode, mode.Menu);
            ((MenuBuilder)mode.Menu).Print();
            return mode;
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class ContentFrameLayout : Android.Widget.FrameLayout
    {
        public ContentFrameLayout(Android.Content.Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.AppCompat.View
{
    public class ActionMode : Java.Lang.Object
    {
        private readonly ICallback _callback;
        private bool _isFinished;

        internal ActionMode(ICallback callback)
        {
            _callback = callback;
            Menu = new MenuBuilder(item => _callback.OnActionItemClicked(this, item));
        }

        public IMenu Menu { get; }

        public void Finish()
        {
            if (_isFinished)
            {
                return;
            }
            _isFinished = true;
            _callback.OnDestroyActionMode(this);
        }

        public interface ICallback : Android.Runtime.IJavaObject
        {
            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);

            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            void OnDestroyActionMode(ActionMode mode);
        }
    }
}

namespace AndroidX.AppCompat.View.Menu
{
    public class MenuBuilder : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();
        private readonly Func<IMenuItem, bool> _onItemClicked;

        internal MenuBuilder(Func<IMenuItem, bool> onItemClicked)
        {
            _onItemClicked = onItemClicked;
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The group and order are ignored, so items stay in the order added; Android's menu
            // sorts them by order.
            var item = new MenuItem(itemId, title);
            _items.Add(item);
            return item;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool PerformIdentifierAction(int id, int flags)
        {
            var item = _items.Find(i => i.ItemId == id);
            return item != null && _onItemClicked(item);
        }

        internal void Print()
        {
            Console.WriteLine("[menu]");
            foreach (var item in _items)
            {
                Console.WriteLine("  [item " + item.ItemId + "] " + item.Title);
            }
        }

        private sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int itemId, string title)
            {
                ItemId = itemId;
                Title = title;
            }

            public int ItemId { get; }

            public string Title { get; }

            public Drawable Icon { get; private set; }

            public IMenuItem SetIcon(Drawable icon)
            {
                Icon = icon;
                return this;
            }
        }
    }
}
