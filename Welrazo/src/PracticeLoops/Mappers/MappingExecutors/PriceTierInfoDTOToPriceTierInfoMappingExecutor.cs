/*
 * Turns a price tier DTO into a PriceTierInfo for the running platform, choosing the store product
 * id that belongs to Android or iOS. A null source throws ArgumentException, and any other
 * platform throws NotImplementedException, so this mapper only works on those two platforms.
 */
using Welrazo.Mappers;
using Welrazo.PracticeLoops.Models;
using ApiClient.DTO.WelrazoLoops.Config;
using Xamarin.Forms;
using System;

namespace Welrazo.PracticeLoops.Mappers.MappingExecutors
{
    public class PriceTierInfoDTOToPriceTierInfoMappingExecutor : IMappingExecutor<PriceTierInfoDTO, PriceTierInfo>
    {
        public PriceTierInfo Map(PriceTierInfoDTO source)
        {
            if (source == default(PriceTierInfoDTO)) throw new ArgumentException(nameof(source));

            // Apart from StoreProductId, the Android and iOS branches copy the same fields, so a
            // field added to one branch must also be added to the other.
            if (Device.RuntimePlatform == Device.Android)
                return new PriceTierInfo
                {
                    PriceTier = source.PriceTier,
                    StoreProductId = source.AndroidProductId,
                    WelrazoPointsPrice = source.WelrazoPointsPrice,
                    AdFreeTimeBonusSeconds = source.AdFreeTimeBonusSeconds
                };

            if (Device.RuntimePlatform == Device.iOS)
                return new PriceTierInfo
                {
                    PriceTier = source.PriceTier,
                    StoreProductId = source.IosProductId,
                    WelrazoPointsPrice = source.WelrazoPointsPrice,
                    AdFreeTimeBonusSeconds = source.AdFreeTimeBonusSeconds
                };

			throw new NotImplementedException("PriceTierInfo mapping is not supported outside iOS and Android.");
        }
    }
}
