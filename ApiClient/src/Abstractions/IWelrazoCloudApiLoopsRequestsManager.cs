/*
 * Tracks which loops the account owns by listing, checking and recording ownership by loop Guid.
 * It also asks whether the account qualifies for a price tier paid in points. Every call accepts
 * an optional CancellationToken that defaults to none.
 */
using ApiClient.DTO.WelrazoCloudLoops;
using Networking.HttpServices.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
	public interface IWelrazoCloudApiLoopsRequestsManager
	{
		Task<HttpResponse<List<Guid>>> GetOwnedLoopIds(string authorizationToken, CancellationToken cancellationToken = default);

		Task<HttpResponse<LoopOwnershipDTO>> GetLoopOwnership(string authorizationToken, Guid loopId, CancellationToken cancellationToken = default);

		Task<HttpResponse<string>> PostOwnedLoopIds(string authorizationToken, List<Guid> ownedLoopIds, CancellationToken cancellationToken = default);

		Task<HttpResponse<string>> PostLoopOwnershipGranted(string authorizationToken, Guid loopId, CancellationToken cancellationToken = default);

		/// <summary>
		/// priceTier is a byte, the same type as PriceTierInfoDTO.PriceTier and
		/// LoopDetailsDTO.PriceTier.
		/// </summary>
		Task<HttpResponse<PriceTierEligibilityDTO>> GetWelrazoPointsPriceTierEligibility(string authorizationToken, byte priceTier, CancellationToken cancellationToken = default);
	}
}
