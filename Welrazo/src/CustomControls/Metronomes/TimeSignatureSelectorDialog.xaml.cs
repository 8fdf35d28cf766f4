/*
 * A selector dialog that holds a beats-per-bar count and a bar base (note value), offers a fixed
 * list of bar bases, and maps the chosen base to an icon. The constructor fills the list and binds
 * GridRoot to the dialog itself, so the XAML bindings read these properties directly. Any change
 * to BarBase raises a change notice for BarBaseIcon, which makes the shown icon refresh.
 */
using System;
using System.Collections.Generic;
using FormsHelper.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.Metronomes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimeSignatureSelectorDialog : AnimatedDialogBase
	{
		#region Bindable Properties
		public static readonly BindableProperty BeatsPerBarProperty = BindableProperty.Create(nameof(BeatsPerBar), typeof(int), typeof(TimeSignatureSelectorDialog), 8);

		public int BeatsPerBar
		{
			get { return (int)GetValue(BeatsPerBarProperty); }
			set { SetValue(BeatsPerBarProperty, value); }
		}

		/// <summary>
		/// The callback also covers changes made through a binding, which do not pass through the
		/// property setter below.
		/// </summary>
		public static readonly BindableProperty BarBaseProperty = BindableProperty.Create(nameof(BarBase), typeof(int), typeof(TimeSignatureSelectorDialog), 8,
			propertyChanged: (bindable, oldValue, newValue) => ((TimeSignatureSelectorDialog)bindable).OnPropertyChanged(nameof(BarBaseIcon)));

		public int BarBase
		{
			get { return (int)GetValue(BarBaseProperty); }
			set
			{
				SetValue(BarBaseProperty, value);
				OnPropertyChanged(nameof(BarBaseIcon));
			}
		}

		private readonly List<int> _barBases;
		public List<int> BarBases => _barBases;

		public ImageSource BarBaseIcon
		{
			get
			{
				// A new ImageSource is built on each read; for example, BarBase 12 gives the
				// triplet icon, while a value outside the list, such as 3, gives the fallback
				// icon.
				switch (BarBase)
				{
					case 4:
						return ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_quarter.png"));
					case 8:
						return ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_eight.png"));
					case 12:
						return ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_triplet.png"));
					case 16:
						return ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_sixteen.png"));
					case 20:
						return ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_quintuplets.png"));
					case 24:
						return ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_sixtuplets.png"));
					default:
						return ImageSource.FromFile(Helpers.StaticHelpers.GetIconFileNameForTheme("ic_hamburger.png"));
				}
			}
		}
		#endregion

		public TimeSignatureSelectorDialog() : base(HideDirection.Right)
		{
			InitializeComponent();
			_barBases = new List<int> { 4, 8, 12, 16, 20, 24 };
			// This runs after _barBases is filled, so bindings to BarBases find the list when they
			// first resolve.
			GridRoot.BindingContext = this;
		}

		private async void OnDialogCloseTapped(object sender, EventArgs e) { await CloseDialog(); }
	}
}
