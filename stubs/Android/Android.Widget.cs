// Stand-in for the Android host: the Android.Widget types the Android parts call; toasts print.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The context and duration are ignored; Show prints the text to the console instead of
        /// putting a toast on screen as Android does.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Console.WriteLine("[toast] " + _text);
        }

        /// <summary>
        /// A printed toast stays printed; there is nothing on screen to take away.
        /// </summary>
        public void Cancel()
        {
        }
    }

    public class TextView : View
    {
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                var text = value ?? string.Empty;
                // Setting the text it already holds raises no TextChanged here, whereas Android's
                // TextView notifies its text watchers on every set.
                if (text == _text)
                {
                    return;
                }
                _text = text;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text));
            }
        }

        public GravityFlags Gravity { get; set; }

        public InputTypes InputType { get; set; }

        public ImeAction ImeOptions { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        public int MaxLines { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public void SetSingleLine(bool singleLine)
        {
            // Turning single-line off stores 0 here; Android instead lifts the line limit
            // altogether.
            MaxLines = singleLine ? 1 : 0;
        }

        internal override void Print(string indent)
        {
            Console.WriteLine(indent + Text);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        internal override void Print(string indent)
        {
            Console.WriteLine(indent + "[entry] " + Text);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
            Click += (sender, e) => Checked = !Checked;
        }

        internal override void Print(string indent)
        {
            Console.WriteLine(indent + (Checked ? "[x] " : "[ ] ") + Text);
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity)
        {
            Gravity = gravity;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height, weight)
            {
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public enum LayoutRules
    {
        CenterHorizontal = 14,
        AlignParentTop = 10
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity)
        {
            Gravity = gravity;
        }

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly List<LayoutRules> _rules = new List<LayoutRules>();

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public void AddRule(LayoutRules verb)
            {
                _rules.Add(verb);
            }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public interface ISpinnerAdapter : IJavaObject
    {
        int Count { get; }

        object GetItem(int position);
    }

    public class ArrayAdapter<T> : Java.Lang.Object, ISpinnerAdapter
    {
        private readonly List<T> _items = new List<T>();

        public ArrayAdapter(Context context, int resource)
        {
        }

        public int Count => _items.Count;

        public void SetDropDownViewResource(int resource)
        {
        }

        public void Add(T item)
        {
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public T GetItem(int position)
        {
            return _items[position];
        }

        object ISpinnerAdapter.GetItem(int position)
        {
            return GetItem(position);
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public ISpinnerAdapter Adapter { get; set; }

        /// <summary>
        /// Stays -1 until SetSelection is called, even once an adapter with items is set; Android
        /// selects the first item when the adapter is set.
        /// </summary>
        public int SelectedItemPosition { get; private set; } = -1;

        public object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Adapter.Count ? Adapter.GetItem(SelectedItemPosition) : null;

        public GravityFlags Gravity { get; private set; }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public void SetGravity(GravityFlags gravity)
        {
            Gravity = gravity;
        }

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
            {
                return;
            }
            SelectedItemPosition = position;
            // The event is raised at once, with a null view and the position as id; Android raises
            // it later, on layout, with the selected item's view.
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));
        }

        internal override void Print(string indent)
        {
            Console.WriteLine(indent + "[dropdown] " + SelectedItem);
        }
    }
}
