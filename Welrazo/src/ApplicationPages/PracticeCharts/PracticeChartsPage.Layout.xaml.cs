/*
 * Builds the practice charts page in code: page resources, toolbar items, a row of
 * period-resolution buttons, a horizontal bar chart, a summary box and a details chart, all bound
 * by property name to the page's binding context.
 */
using Welrazo.Converters.PracticeCharts;
using Welrazo.CustomControls.PracticeCharts;
using Welrazo.MarkupExtensions;
using FormsHelper.Controls;
using FormsHelper.Converters;
using Shared.CustomRenderers;
using Shared.CustomRenderers.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.PracticeCharts
{
	public partial class PracticeChartsPage : ContentPage
	{
		/// <summary>
		/// Resources are filled first because later FindResource calls need these converters and
		/// this key array. The chart's height follows the dummy grid in the 0.4-star row, so the
		/// chart takes 40% of the page while the scroll view spans both rows.
		/// </summary>
		private void InitializeComponent()
		{
			Resources = new ResourceDictionary();
			Resources.Add("VerticalDetailsBarChartKeyPropertiesToDisplayStringConverter", new ModelPropertyToDisplayStringConverter());
			Resources.Add("HorizontalBarChartValueSummaryToDisplayStringConverter", new LocalizedSecondsToMinSOrHMinSStringConverter());
			Resources.Add("ReverseColorConverter", new ReverseColorConverter());
			Resources.Add("VerticalDetailsBarChartKeyPropertiesArray", new string[]
			{
				"Tempo_30_39", "Tempo_40_49", "Tempo_50_59", "Tempo_60_69", "Tempo_70_79",
				"Tempo_80_89", "Tempo_90_99", "Tempo_100_109", "Tempo_110_119", "Tempo_120_129",
				"Tempo_130_139", "Tempo_140_149", "Tempo_150_159", "Tempo_160_169", "Tempo_170_179",
				"Tempo_180_189", "Tempo_190_199", "Tempo_200_209", "Tempo_210_219", "Tempo_220_229",
				"Tempo_230_239", "Tempo_240_249", "Tempo_250_259", "Tempo_260_269", "Tempo_270_279",
				"Tempo_280_289", "Tempo_290_299", "Tempo_300_309", "Tempo_310_319", "Tempo_320_329",
				"Tempo_330_339", "Tempo_340_349", "Tempo_350_359", "Tempo_360_369", "Tempo_370_379",
				"Tempo_380_389", "Tempo_390_400", "AudioTrack"
			});

			var quickButtonStyle = new Style(typeof(QuickButton))
			{
				BasedOn = (Style)FindResource("SmallQuickButtonMenuStyle")
			};
			quickButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(3, 6, 3, 6) });
			quickButtonStyle.Setters.Add(new Setter { Property = QuickButton.AlternativeBackgroundColorProperty, Value = FindResource("PrimaryDark") });
			quickButtonStyle.Setters.Add(new Setter { Property = QuickButton.IsForceRestoreDefaultBackgroundColorEnabledProperty, Value = true });
			Resources.Add(quickButtonStyle);

			BackgroundColor = (Color)FindResource("MetronomeBackground");
			Title = Translate("PagenamePracticeCharts");

			var gridRoot = new Grid();
			var dummyGridForChartHeight = new Grid();
			var scrollViewRoot = new ScrollView();
			GridRoot = gridRoot;
			DummyGridForChartHeight = dummyGridForChartHeight;
			ScrollViewRoot = scrollViewRoot;

			var shareToolbarItem = new HideableToolbarItem { Order = ToolbarItemOrder.Primary };
			shareToolbarItem.SetValue(MenuItem.IconProperty, ImageSource.FromFile("ic_share.png"));
			shareToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("ShareChartsCommand"));
			shareToolbarItem.SetValue(MenuItem.CommandParameterProperty, scrollViewRoot);
			shareToolbarItem.SetValue(HideableToolbarItem.IsVisibleProperty, true);
			ToolbarItems.Add(shareToolbarItem);

			var cloudSyncToolbarItem = new HideableToolbarItem { Order = ToolbarItemOrder.Primary };
			cloudSyncToolbarItem.SetValue(MenuItem.IconProperty, ImageSource.FromFile("ic_cloud_sync.png"));
			cloudSyncToolbarItem.Clicked += CloudSyncToolbar_Clicked;
			cloudSyncToolbarItem.SetValue(HideableToolbarItem.IsVisibleProperty, true);
			ToolbarItems.Add(cloudSyncToolbarItem);

			gridRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) });
			gridRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star) });

			dummyGridForChartHeight.SetValue(Grid.RowProperty, 0);
			gridRoot.Children.Add(dummyGridForChartHeight);

			scrollViewRoot.SetValue(Grid.RowProperty, 0);
			scrollViewRoot.SetValue(Grid.RowSpanProperty, 2);

			var contentStack = new StackLayout();

			var periodFrame = new QuadCornersFrame
			{
				HasShadow = false,
				Padding = new Thickness(0),
				Margin = new Thickness(0, 0, 0, 6),
				BackgroundColor = (Color)FindResource("MetronomeDarkerFirst")
			};
			periodFrame.SetValue(QuadCornersFrame.CornersRadiusProperty, new CornerRadius(0, 0, 15, 15));

			var periodGrid = new Grid();
			for (int i = 0; i < 4; i++)
			{
				periodGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			}
			periodGrid.Children.Add(CreatePeriodResolutionButton(0, "IsYearPeriodResolutionSelected", "YEARS", "PracticeChartsPeriodResolutionYears"));
			periodGrid.Children.Add(CreatePeriodResolutionButton(1, "IsMonthPeriodResolutionSelected", "MONTHS", "PracticeChartsPeriodResolutionMonths"));
			periodGrid.Children.Add(CreatePeriodResolutionButton(2, "IsDayPeriodResolutionSelected", "DAYS", "PracticeChartsPeriodResolutionDays"));
			periodGrid.Children.Add(CreatePeriodResolutionButton(3, "IsHoursPeriodResolutionSelected", "HOURS", "PracticeChartsPeriodResolutionHours"));
			periodFrame.Content = periodGrid;
			contentStack.Children.Add(periodFrame);

			var barChart = new HorizontalBarChart();
			barChart.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: dummyGridForChartHeight));
			barChart.ColumnWidth = 50d;
			barChart.SetValue(HorizontalBarChart.BarWidthProperty, 15d);
			barChart.SetValue(HorizontalBarChart.KeyfieldHeightProperty, 40d);
			barChart.SetValue(HorizontalBarChart.BarCornerRadiusProperty, 8d);
			barChart.BackgroundColor = (Color)FindResource("MetronomeDarkerFirst");
			barChart.BarColor = (Color)FindResource("PrimaryDark");
			barChart.KeysfieldColor = (Color)FindResource("MetronomeDarkerSecond");
			barChart.KeyFontColor = (Color)FindResource("FontWhite");
			barChart.UnreachableKeyFontColor = (Color)FindResource("MetronomeDarkerFirst");
			barChart.SetBinding(HorizontalBarChart.DataSourceProperty, new Binding("ChartsData"));
			barChart.SetBinding(HorizontalBarChart.IsHidingViewsWhenDataSourceIsRenderingProperty, new Binding("IsLoadingNewDataSource"));
			barChart.SetBinding(HorizontalBarChart.SelectedItemProperty, new Binding("SelectedChartValue", BindingMode.TwoWay));
			barChart.SetBinding(HorizontalBarChart.ClosestScrollableItemProperty, new Binding("ClosestScrollableChartValue"));
			barChart.SetBinding(HorizontalBarChart.FurthestScrollableItemProperty, new Binding("FurthestScrollableChartValue"));
			barChart.SetBinding(HorizontalBarChart.IsAutoScrollingAnimationEnabledProperty, new Binding("IsAutoScrollingAnimationEnabled"));
			barChart.SetBinding(HorizontalBarChart.ItemTappedCommandProperty, new Binding("ChartValueTappedCommand"));
			barChart.SetBinding(HorizontalBarChart.ScrolledToLeftEndCommandProperty, new Binding("ScrolledToLeftEndCommand"));
			barChart.SetBinding(HorizontalBarChart.ScrolledToRightEndCommandProperty, new Binding("ScrolledToRightEndCommand"));
			barChart.SetBinding(HorizontalBarChart.DataSourceRenderedCommandProperty, new Binding("DataSourceRenderedCommand"));
			contentStack.Children.Add(barChart);

			var watermark = new Watermark { Margin = new Thickness(0, 6, 0, -6) };
			watermark.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWatermarkVisible"));
			contentStack.Children.Add(watermark);

			var summaryStack = new StackLayout
			{
				Spacing = 0d,
				Padding = new Thickness(3, 6, 3, 6),
				Margin = new Thickness(12, 12, 12, 0),
				BackgroundColor = (Color)FindResource("MetronomeDarkerFirst")
			};
			summaryStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDataSourceRendered"));
			summaryStack.SetValue(RoundedCornersEffect.CornerRadiusProperty, 16);

			var selectedKeyLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = (double)FindResource("LabelMediumFontSize"),
				TextColor = (Color)FindResource("FontWhite")
			};
			selectedKeyLabel.SetBinding(Label.TextProperty, new Binding("SelectedChartValue.LocalizedDisplayKey"));
			summaryStack.Children.Add(selectedKeyLabel);

			var selectedValueLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 6, 0, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = (double)FindResource("LabelVeryLargeFontSize"),
				TextColor = (Color)FindResource("FontAccentedWhite")
			};
			selectedValueLabel.SetBinding(Label.TextProperty, new Binding("SelectedChartValue.Value",
				converter: (IValueConverter)FindResource("HorizontalBarChartValueSummaryToDisplayStringConverter")));
			summaryStack.Children.Add(selectedValueLabel);

			var totalPracticeTimeLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0),
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = (double)FindResource("LabelSmallFontSize"),
				TextColor = (Color)FindResource("FontWhite"),
				Text = Translate("PracticeChartsTotalPracticeTime")
			};
			summaryStack.Children.Add(totalPracticeTimeLabel);
			contentStack.Children.Add(summaryStack);

			var detailsStack = new StackLayout
			{
				Padding = new Thickness(3, 6, 3, 6),
				Margin = new Thickness(12, 12, 12, 12),
				BackgroundColor = (Color)FindResource("MetronomeDarkerFirst")
			};
			detailsStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasDetailsData"));
			detailsStack.SetValue(RoundedCornersEffect.CornerRadiusProperty, 16);

			var practiceDetailsLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = (double)FindResource("LabelMediumFontSize"),
				TextColor = (Color)FindResource("FontWhite"),
				Text = Translate("PracticeChartsPracticeDetails")
			};
			detailsStack.Children.Add(practiceDetailsLabel);

			var detailsChart = new VerticalDetailsBarChart { Margin = new Thickness(6, 12, 6, 12) };
			detailsChart.SetValue(VerticalDetailsBarChart.BarHeightProperty, 15d);
			detailsChart.SetValue(VerticalDetailsBarChart.BarCornerRadiusProperty, 8d);
			detailsChart.BarColor = (Color)FindResource("PrimaryDark");
			detailsChart.KeyFontColor = (Color)FindResource("FontWhite");
			detailsChart.ValueFontColor = (Color)FindResource("FontAccentedWhite");
			detailsChart.SetBinding(VerticalDetailsBarChart.DataSourceProperty, new Binding("ChartsDetails"));
			detailsChart.KeyPropertiesArray = (string[])FindResource("VerticalDetailsBarChartKeyPropertiesArray");
			detailsChart.KeyPropertiesToDisplayStringConverter = (IValueConverter)FindResource("VerticalDetailsBarChartKeyPropertiesToDisplayStringConverter");
			detailsChart.SetValue(VerticalDetailsBarChart.IsRenderingEmptyPropertiesEnabledProperty, false);
			detailsStack.Children.Add(detailsChart);
			contentStack.Children.Add(detailsStack);

			scrollViewRoot.Content = contentStack;
			gridRoot.Children.Add(scrollViewRoot);
			Content = gridRoot;
		}

		private static QuickButton CreatePeriodResolutionButton(int column, string selectedPath, string parameter, string textKey)
		{
			var button = new QuickButton();
			button.SetValue(Grid.ColumnProperty, column);
			button.SetBinding(QuickButton.IsAlternativeBackgroundColorAppliedProperty, new Binding(selectedPath));
			button.SetBinding(Button.CommandProperty, new Binding("DateTimePeriodResolutionButtonTappedCommand"));
			// All four buttons share one command, and this string tells it which resolution was
			// tapped.
			button.CommandParameter = parameter;
			button.Text = Translate(textKey);
			return button;
		}

		private static string Translate(string key)
		{
			return (string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);
		}

		private object FindResource(string key)
		{
			// A page-level resource wins over an application-wide one with the same key.
			if (Resources != null && Resources.TryGetValue(key, out object value))
			{
				return value;
			}
			return Application.Current.Resources[key];
		}
	}
}
