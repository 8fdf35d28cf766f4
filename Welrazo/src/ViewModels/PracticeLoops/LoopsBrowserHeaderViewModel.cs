/*
 * Holds the fixed display data for one loop in a browser header and lets its two price strings be
 * replaced later. Replacing them raises change notifications so bindings refresh. Only the prices
 * can change after construction; every other value is set once by the constructor.
 */
using System;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PracticeLoops
{
	public sealed class LoopsBrowserHeaderViewModel : ViewModelBase
	{
		public Guid LoopId { get; }

		public string ShareId { get; }

		public string Name { get; }

		public string Description { get; }

		public TimeSpan CalculatedLength { get; }

		public int FirstSequenceTempo { get; }

		public string TagNames { get; }

		public string LoopVendorDisplayName { get; }

		public byte PriceTier { get; }

		public string OriginalLocalizedPrice { get; private set; }

		public string ActualLocalizedPrice { get; private set; }

		public int WelrazoPointsPrice { get; }

		public int AdFreeTimeBonusSeconds { get; }

		/// <summary>
		/// True only when a non-empty actual price differs from the original one. For example,
		/// original "3.99" with actual "2.99" gives true, while a null or empty actual price gives
		/// false.
		/// </summary>
		public bool IsPriceDiscounted => 
			!string.IsNullOrEmpty(ActualLocalizedPrice) 
			&& OriginalLocalizedPrice != ActualLocalizedPrice;

		public LoopsBrowserHeaderViewModel(
			Guid loopId,
			string shareId,
			string name,
			string description,
			TimeSpan calculatedLength,
			int firstSequenceTempo,
			string tagNames,
			string loopVendorDisplayName,
			byte priceTier,
			string originalLocalizedPrice,
			string actualLocalizedPrice,
			int welrazoPointsPrice,
			int adFreeTimeBonusSeconds)
		{
			LoopId = loopId;
			ShareId = shareId;
			Name = name;
			Description = description;
			CalculatedLength = calculatedLength;
			FirstSequenceTempo = firstSequenceTempo;
			TagNames = tagNames;
			LoopVendorDisplayName = loopVendorDisplayName;
			PriceTier = priceTier;
			OriginalLocalizedPrice = originalLocalizedPrice;
			ActualLocalizedPrice = actualLocalizedPrice;
			WelrazoPointsPrice = welrazoPointsPrice;
			AdFreeTimeBonusSeconds = adFreeTimeBonusSeconds;
		}

		/// <summary>
		/// The assignments run later on the UI thread, so the properties still hold their old
		/// values when this method returns. Both prices get the same string, which makes
		/// IsPriceDiscounted false afterwards; that is why it is notified as well.
		/// </summary>
		public void UpdateLocalizedPrices(string newLocalizedPrice)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				OriginalLocalizedPrice = newLocalizedPrice;
				ActualLocalizedPrice = newLocalizedPrice;
				OnPropertyChanged(nameof(OriginalLocalizedPrice));
				OnPropertyChanged(nameof(ActualLocalizedPrice));
				OnPropertyChanged(nameof(IsPriceDiscounted));
			});
		}
	}
}
