using ApiClient.DTO.WelrazoLoops.Config;
using ApiClient.DTO.WelrazoLoops.Files;
using ApiClient.DTO.WelrazoLoops.Metadata;
using ApiClient.DTO.WelrazoLoops.Telemetry;
using ApiClient.Models;
using Networking.HttpServices.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
	/// <summary>
	/// Communicates with an Api provider handling the creation and distribution of 
	/// metronome loops, used in the Welrazo app. 
	/// </summary>
	public interface IWelrazoLoopsApiRequestsManager
	{
		/// <summary>
		/// lang picks the language of the tag names.
		/// </summary>
		Task<HttpResponse<List<TagDTO>>> GetTagsAsync(string lang, string authorizationToken, CancellationToken cancellationToken = default);

		/// <summary>
		/// Returns headers only. Call GetLoopDetailsAsync for the sequences and file ids.
		/// </summary>
		Task<HttpResponse<List<LoopHeaderDTO>>> GetLoopHeadersAsync(GetLoopHeadersQueryParameters queryParameters, string authorizationToken, CancellationToken cancellationToken = default);

		Task<HttpResponse<LoopDetailsDTO>> GetLoopDetailsAsync(Guid loopId, string authorizationToken, CancellationToken cancellationToken = default);

		/// <summary>
		/// Turns a shared ShareId into the loop Guid.
		/// </summary>
		Task<HttpResponse<LoopIdInfoDTO>> GetLoopIdFromShareIdAsync(string shareId, string authorizationToken, CancellationToken cancellationToken = default);

		Task<HttpResponse<List<PriceTierInfoDTO>>> GetPriceTiersInfoAsync(string authorizationToken, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gives the file size to use as the bound when reading chunks.
		/// </summary>
		Task<HttpResponse<BinaryInfoDTO>> GetBinaryInfoAsync(Guid fileId, string authorizationToken, CancellationToken cancellationToken = default);

		/// <summary>
		/// Retrieve a data chunk of a binary file identified by <paramref name="fileId"/>.
		/// </summary>
		/// <param name="fileId">Id of the binary file to be fetched</param>
		/// <param name="readingOffset">Starting reading position within the binary data</param>
		/// <param name="count">How many bytes to be fetched starting at <paramref name="readingOffset"/>. Hard limit on the max. num. of bytes per fetch may apply. </param>
		/// <returns>
		/// A task that returns an Http response, which holds a DataChunk DTO with 
		/// the (whole or partial) requested loop binary data in it.
		/// </returns>
		Task<HttpResponse<BinaryChunkDTO>> GetBinaryDataChunkAsync(Guid fileId, long readingOffset, int count, string authorizationToken, CancellationToken cancellationToken = default);

		/// <summary>
		/// interactionType values follow InteractionTypeDTO.
		/// </summary>
		Task<HttpResponse<string>> PostLoopInteractionEventAsync(LoopInteractionEventDTO loopInteractionEventDTO, string authorizationToken, CancellationToken cancellationToken = default);
	}
}
