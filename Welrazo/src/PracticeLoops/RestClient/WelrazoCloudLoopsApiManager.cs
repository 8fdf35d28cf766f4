/*
 * Brings the device's locally stored loop purchases into line with the cloud's record of owned
 * loops, and asks the cloud about ownership of a single loop, ownership grants and price-tier
 * eligibility. Each call reads the decrypted user JWT from the settings provider and passes it to
 * the requests manager. Any non-cancellation exception is logged before the response is judged. A
 * request that fails, or a sync that is cancelled, never throws. Instead the caller gets the local
 * purchase list unchanged, an Unknown status or false. Only the sync touches the purchases
 * repository.
 */
using ApiClient.Abstractions;
using ApiClient.DTO.WelrazoCloudLoops;
using Welrazo.WelrazoCloud.Providers;
using Welrazo.ExceptionsReporting;
using Welrazo.PracticeLoops.Models;
using Welrazo.PracticeLoops.Repositories;
using Networking.HttpServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welrazo.PracticeLoops.RestClient
{
	public class WelrazoCloudLoopsApiManager : IWelrazoCloudLoopsApiManager
	{
		/// <summary>
		/// Dependencies are held as Lazy over the injected factories, so none is created until a
		/// method first reads its property.
		/// </summary>
		private readonly Lazy<IWelrazoCloudApiLoopsRequestsManager> _welrazoCloudApiLoopsRequestsManager;
		private readonly Lazy<IWelrazoCloudSettingsProvider> _welrazoCloudSettingsProvider;
		private readonly Lazy<IPracticeLoopsPurchasesRepository> _practiceLoopsPurchasesRepository;
		#region Private Properties
		private IWelrazoCloudApiLoopsRequestsManager WelrazoCloudApiLoopsRequestsManager => _welrazoCloudApiLoopsRequestsManager.Value;
		private IWelrazoCloudSettingsProvider WelrazoCloudSettingsProvider => _welrazoCloudSettingsProvider.Value;
		private IPracticeLoopsPurchasesRepository PracticeLoopsPurchasesRepository => _practiceLoopsPurchasesRepository.Value;
		#endregion

		public WelrazoCloudLoopsApiManager(
			Func<IWelrazoCloudApiLoopsRequestsManager> welrazoCloudApiLoopsRequestsManager,
			Func<IWelrazoCloudSettingsProvider> welrazoCloudSettingsProvider,
			Func<IPracticeLoopsPurchasesRepository> practiceLoopsPurchasesRepositoryFactory)
		{
			_welrazoCloudApiLoopsRequestsManager = new Lazy<IWelrazoCloudApiLoopsRequestsManager>(welrazoCloudApiLoopsRequestsManager);
			_welrazoCloudSettingsProvider = new Lazy<IWelrazoCloudSettingsProvider>(welrazoCloudSettingsProvider);
			_practiceLoopsPurchasesRepository = new Lazy<IPracticeLoopsPurchasesRepository>(practiceLoopsPurchasesRepositoryFactory);
		}

		public async Task<List<PracticeLoopsPurchase>> SynchronizeLocalWithWelrazoCloudOwnedLoopIds(CancellationToken cancellationToken = default)
		{
			// This first snapshot is what every early return below hands back, so a failed or
			// unauthenticated sync leaves the caller with purely local data.
			List<PracticeLoopsPurchase> practiceLoopPurchases = await PracticeLoopsPurchasesRepository.SelectPracticeLoopsPurchasesAsync().ConfigureAwait(false);

			List<Guid> ownedLoopIds =
				practiceLoopPurchases
					.Where(plp => plp.LoopOwnershipStatus == LoopOwnershipStatus.Owned)
					.Select(plp => plp.LoopId)
					.ToList();

			// Without a user token there is no cloud account to sync with. An empty or null token
			// skips both network calls.
			string decryptedJwtToken = WelrazoCloudSettingsProvider.GetDecryptedJwtUserToken();

			if (string.IsNullOrEmpty(decryptedJwtToken))
			{
				return practiceLoopPurchases;
			}

			// The local owned ids are posted before the cloud list is fetched, so the GET runs
			// only after the server has accepted them. If the post fails, the fetch is not
			// attempted.
			HttpResponse<string> postOwnedLoopsResponse = await WelrazoCloudApiLoopsRequestsManager.PostOwnedLoopIds(decryptedJwtToken, ownedLoopIds, cancellationToken).ConfigureAwait(false);
			await LogRequestExceptionIfPresent(postOwnedLoopsResponse).ConfigureAwait(false);

			if (postOwnedLoopsResponse.HasNonOperationCanceledException || !postOwnedLoopsResponse.IsSuccessStatusCode || cancellationToken.IsCancellationRequested)
			{
				return practiceLoopPurchases;
			}

			HttpResponse<List<Guid>> ownedLoopsResponse = await WelrazoCloudApiLoopsRequestsManager.GetOwnedLoopIds(decryptedJwtToken, cancellationToken).ConfigureAwait(false);
			await LogRequestExceptionIfPresent(ownedLoopsResponse).ConfigureAwait(false);

			if (ownedLoopsResponse.HasNonOperationCanceledException || !ownedLoopsResponse.IsSuccessStatusCode || cancellationToken.IsCancellationRequested)
			{
				return practiceLoopPurchases;
			}

			// Each cloud-owned id is upserted as Owned with its pending store token and ad-free
			// bonus cleared. Rows are never deleted. For example, local {A Owned, B NotOwned} and
			// cloud [A, C] leave A and C Owned and B as it was.
			foreach (Guid loopId in ownedLoopsResponse.ResponseData)
			{
				PracticeLoopsPurchase practiceLoopsPurchase = new PracticeLoopsPurchase
				{

					LoopId = loopId,
					LoopOwnershipStatus = LoopOwnershipStatus.Owned,
					PendingStorePurchaseToken = null,
					PendingAdFreeTimeBonusSeconds = 0
				};

				await PracticeLoopsPurchasesRepository.InsertOrUpdatePracticeLoopsPurchaseAsync(practiceLoopsPurchase).ConfigureAwait(false);
			}

			// The list is re-read after the upserts so the result includes both the new rows and
			// the rows that were left untouched.
			return await PracticeLoopsPurchasesRepository.SelectPracticeLoopsPurchasesAsync().ConfigureAwait(false);
		}

		public async Task<LoopOwnershipInfo> GetLoopOwnershipInfoAsync(Guid loopId, CancellationToken cancellationToken = default)
		{
			// Unlike the sync, this does not check for an empty token before sending the request.
			HttpResponse<LoopOwnershipDTO> loopOwnershipResponse = await WelrazoCloudApiLoopsRequestsManager.GetLoopOwnership(
				WelrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), loopId, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(loopOwnershipResponse).ConfigureAwait(false);

			LoopOwnershipInfo loopOwnershipInfo = new LoopOwnershipInfo();

			if (loopOwnershipResponse.HasNonOperationCanceledException || !loopOwnershipResponse.IsSuccessStatusCode)
			{
				// On failure the returned LoopId is Guid.Empty rather than the requested id, and
				// the status is Unknown, not NotOwned.
				loopOwnershipInfo.LoopId = default;
				loopOwnershipInfo.LoopOwnershipStatus = LoopOwnershipStatus.Unknown;

				return loopOwnershipInfo;
			}

			// On success the id comes from the server's reply, not from the loopId argument.
			loopOwnershipInfo.LoopId = loopOwnershipResponse.ResponseData.LoopId;
			// A null IsOwned counts as NotOwned.
			loopOwnershipInfo.LoopOwnershipStatus = loopOwnershipResponse.ResponseData.IsOwned == true ? LoopOwnershipStatus.Owned : LoopOwnershipStatus.NotOwned;

			return loopOwnershipInfo;
		}

		public async Task<bool> PostLoopOwnershipGrantedAsync(Guid loopId, CancellationToken cancellationToken = default)
		{
			HttpResponse<string> postLoopOwnershipResponse = await WelrazoCloudApiLoopsRequestsManager.PostLoopOwnershipGranted(
				WelrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), loopId, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(postLoopOwnershipResponse).ConfigureAwait(false);

			if (!postLoopOwnershipResponse.HasNonOperationCanceledException && postLoopOwnershipResponse.IsSuccessStatusCode)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public async Task<bool> GetPriceTierEligibility(byte priceTier, CancellationToken cancellationToken = default)
		{
			HttpResponse<PriceTierEligibilityDTO> priceTierEligibilityResponse = await WelrazoCloudApiLoopsRequestsManager.GetWelrazoPointsPriceTierEligibility(
					WelrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), priceTier, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(priceTierEligibilityResponse).ConfigureAwait(false);

			// The && short-circuits, so ResponseData is read only after the success checks pass.
			// The server must also echo back the same tier that was asked for: a reply of eligible
			// for tier 3 to a tier 2 query yields false.
			return !priceTierEligibilityResponse.HasNonOperationCanceledException && priceTierEligibilityResponse.IsSuccessStatusCode &&
				priceTierEligibilityResponse.ResponseData.IsUserEligible && priceTierEligibilityResponse.ResponseData.PriceTier == priceTier;
		}

		/// <summary>
		/// Only exceptions other than OperationCanceledException are logged, so a cancelled request
		/// stays silent. When nothing is logged, a completed task is returned so callers can always
		/// await.
		/// </summary>
		private Task LogRequestExceptionIfPresent<T>(HttpResponse<T> httpResponse) where T : class
		{
			if (httpResponse.HasNonOperationCanceledException)
			{
				return httpResponse.CallingException.LogException("WelrazoCloudLoopsApiManager");
			}

			return Task.CompletedTask;
		}
	}
}
