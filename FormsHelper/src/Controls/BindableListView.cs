/*
 * Extends ListView with bindable commands. One runs when the last item of ItemsSource comes into
 * view, with that item as its parameter, and another runs on tap with the tapped item. Both are
 * wired to ListView events in the constructor. The constructor also sets a transparent background,
 * uneven rows on non-phone idioms and an empty Label footer on iOS.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    public class BindableListView : ListView
	{
		public static BindableProperty LastItemAppearedCommandProperty = BindableProperty.Create(nameof(LastItemAppearedCommand), typeof(ICommand), typeof(BindableListView), null, BindingMode.OneWay);
		public ICommand LastItemAppearedCommand
		{
			get { return (ICommand)GetValue(LastItemAppearedCommandProperty); }
			set { SetValue(LastItemAppearedCommandProperty, value); }
		}

		public static BindableProperty ItemClickedCommandProperty = BindableProperty.Create(nameof(ItemClickedCommand), typeof(ICommand), typeof(BindableListView), null, BindingMode.OneWay);
		public ICommand ItemClickedCommand
		{
			get { return (ICommand)GetValue(ItemClickedCommandProperty); }
			set { SetValue(ItemClickedCommandProperty, value); }
		}

		public static BindableProperty IsItemSelectableProperty = BindableProperty.Create(nameof(IsItemSelectable), typeof(bool), typeof(BindableListView), false, BindingMode.OneWay);
		public bool IsItemSelectable
		{
			get { return (bool)GetValue(IsItemSelectableProperty); }
			set { SetValue(IsItemSelectableProperty, value); }
		}

		public BindableListView() : base()
		{
			ItemAppearing += BindableListView_ItemAppearing;
			ItemTapped += BindableListView_ItemTapped;
			BackgroundColor = Color.Transparent;

            if (Device.Idiom != TargetIdiom.Phone)
                HasUnevenRows = true;

			if (Device.RuntimePlatform == "iOS")
				Footer = new Label();
		}

		private void BindableListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
            if (e.Item == null) return;

            var lastItem = ItemsSource.Cast<Object>().Last();

			// Items are compared by reference, so the command fires whenever the final item
			// appears, not just the first time.
			if (e.Item != lastItem)
				return;

			LastItemAppearedCommand?.Execute(lastItem);
		}

		private void BindableListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item != null && ItemClickedCommand != null && ItemClickedCommand.CanExecute(e.Item))
			{
                // Unless IsItemSelectable is set, SelectedItem is cleared so the tapped row does
                // not stay selected. This happens only when the command is about to run.
                if (!IsItemSelectable)
                    SelectedItem = null;

				ItemClickedCommand?.Execute(e.Item);
			}
		}
	}
}
