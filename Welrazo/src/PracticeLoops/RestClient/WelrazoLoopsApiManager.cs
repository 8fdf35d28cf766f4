/*
 * Wraps the loops content API, which provides tags, loop headers and details, share-id lookup,
 * price tiers, binary file info and chunks, and interaction events. The JWT is kept in a shared
 * token storage provider. Every public call reads that stored JWT and sends the request. It logs
 * any non-cancellation exception, and on a 401 it runs RefreshToken, which swaps in a new token,
 * and then retries exactly once. Returned DTOs are turned into app models through the flat mapper.
 * Null response data becomes a null result, or Guid.Empty for the share-id lookup.
 * DownloadLoopBinaryFileAsync builds on GetBinaryDataChunkAsync, pulling a file into a stream in
 * fixed-size chunks.
 */
using ApiClient.Abstractions;
using ApiClient.DTO.Authentication;
using ApiClient.DTO.WelrazoLoops.Config;
using ApiClient.DTO.WelrazoLoops.Files;
using ApiClient.DTO.WelrazoLoops.Metadata;
using ApiClient.DTO.WelrazoLoops.Telemetry;
using ApiClient.Models;
using Welrazo.ExceptionsReporting;
using Welrazo.LocalServices;
using Welrazo.Mappers;
using Welrazo.PracticeLoops.Models;
using Networking.HttpServices.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Welrazo.PracticeLoops.RestClient
{
	public class WelrazoLoopsApiManager : IWelrazoLoopsApiManager
	{
		/// <summary>
		/// Every dependency is wrapped in Lazy over its injected factory, so it is resolved on
		/// first use rather than in the constructor.
		/// </summary>
		private readonly Lazy<IRestApiEncryptedJwtTokenStorageProvider> _restApiEncryptedJwtTokenStorageProvider;
		private readonly Lazy<IRestApiCredentialsProvider> _restApiCredentialsProvider;
		private readonly Lazy<IClientAuthenticator> _clientAuthenticator;
		private readonly Lazy<IWelrazoLoopsApiRequestsManager> _welrazoLoopsApiRequestsManager;
		private readonly Lazy<IFlatMapper> _flatMapper;
		#region Private Properties
		private IRestApiEncryptedJwtTokenStorageProvider RestApiEncryptedJwtTokenStorageProvider => _restApiEncryptedJwtTokenStorageProvider.Value;
		private IRestApiCredentialsProvider RestApiCredentialsProvider => _restApiCredentialsProvider.Value;
		private IClientAuthenticator ClientAuthenticator => _clientAuthenticator.Value;
		private IWelrazoLoopsApiRequestsManager WelrazoLoopsApiRequestsManager => _welrazoLoopsApiRequestsManager.Value;
		private IFlatMapper FlatMapper => _flatMapper.Value;
        #endregion

        public WelrazoLoopsApiManager(
			Func<IRestApiEncryptedJwtTokenStorageProvider> restApiEncryptedJwtTokenStorageProviderFactory,
			Func<IRestApiCredentialsProvider> restApiCredentialsProviderFactory,
			Func<IClientAuthenticator> clientAuthenticatorFactory,
			Func<IWelrazoLoopsApiRequestsManager> welrazoLoopsApiRequestsManagerFactory,
			Func<IFlatMapper> flatMapperFactory)
		{
			_restApiEncryptedJwtTokenStorageProvider = new Lazy<IRestApiEncryptedJwtTokenStorageProvider>(restApiEncryptedJwtTokenStorageProviderFactory);
			_restApiCredentialsProvider = new Lazy<IRestApiCredentialsProvider>(restApiCredentialsProviderFactory);
			_clientAuthenticator = new Lazy<IClientAuthenticator>(clientAuthenticatorFactory);
			_welrazoLoopsApiRequestsManager = new Lazy<IWelrazoLoopsApiRequestsManager>(welrazoLoopsApiRequestsManagerFactory);
			_flatMapper = new Lazy<IFlatMapper>(flatMapperFactory);
		}

		public async Task<List<LoopTag>> GetLoopTagsAsync(string lang, CancellationToken cancellationToken = default)
		{
			// The token is read from storage at call time. That is why the retry below, which
			// reads it again, picks up whatever RefreshToken stored.
			HttpResponse<List<TagDTO>> loopTagsResponse = await WelrazoLoopsApiRequestsManager.GetTagsAsync(
					lang, RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(loopTagsResponse).ConfigureAwait(false);

			// Only a 401 triggers the refresh and retry, and only once. If the new token is also
			// rejected, the second response goes on to the null check below.
			if (loopTagsResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				await RefreshToken();
				loopTagsResponse = await WelrazoLoopsApiRequestsManager.GetTagsAsync(
						lang, RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);
			}

			// A failed request is seen here only through null data. A successful but empty list
			// comes back as an empty list, not null.
			if (loopTagsResponse.ResponseData == null)
			{
				return null;
			}

			List<LoopTag> practiceLoopTags = new List<LoopTag>();
			foreach (TagDTO tagDto in loopTagsResponse.ResponseData)
			{
				// Items are mapped one by one, so the result keeps the server's order.
				practiceLoopTags.Add(FlatMapper.Map<TagDTO, LoopTag>(tagDto));
			}

			return practiceLoopTags;
		}

		public async Task<List<LoopHeader>> GetLoopHeadersAsync(GetLoopHeadersQueryParameters queryParameters, CancellationToken cancellationToken = default)
		{
			HttpResponse<List<LoopHeaderDTO>> loopHeadersResponse = await WelrazoLoopsApiRequestsManager.GetLoopHeadersAsync(queryParameters,
					RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(loopHeadersResponse).ConfigureAwait(false);

			if (loopHeadersResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				await RefreshToken();
				loopHeadersResponse = await WelrazoLoopsApiRequestsManager.GetLoopHeadersAsync(queryParameters,
						RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);
			}

			// Null here means the request failed or returned nothing usable. It is kept distinct
			// from an empty page of headers.
			if (loopHeadersResponse.ResponseData == null)
			{
				return null;
			}

			List<LoopHeader> loopHeaders = new List<LoopHeader>();
			foreach (LoopHeaderDTO loopHeaderDTO in loopHeadersResponse.ResponseData)
			{
				loopHeaders.Add(FlatMapper.Map<LoopHeaderDTO, LoopHeader>(loopHeaderDTO));
			}

			return loopHeaders;
		}

		public async Task<LoopDetails> GetLoopDetailsAsync(Guid loopId, CancellationToken cancellationToken = default)
		{
			HttpResponse<LoopDetailsDTO> loopDetailsResponse = await WelrazoLoopsApiRequestsManager.GetLoopDetailsAsync(loopId,
					RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(loopDetailsResponse).ConfigureAwait(false);

			if (loopDetailsResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				await RefreshToken();
				loopDetailsResponse = await WelrazoLoopsApiRequestsManager.GetLoopDetailsAsync(loopId,
						RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);
			}

			if (loopDetailsResponse.ResponseData == null)
			{
				return null;
			}

			return FlatMapper.Map<LoopDetailsDTO, LoopDetails>(loopDetailsResponse.ResponseData);
		}

		public async Task<Guid> GetLoopIdFromShareIdAsync(string shareId, CancellationToken cancellationToken = default)
		{
			HttpResponse<LoopIdInfoDTO> loopIdInfoResponse = await WelrazoLoopsApiRequestsManager.GetLoopIdFromShareIdAsync(shareId,
					RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(loopIdInfoResponse).ConfigureAwait(false);

			if (loopIdInfoResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				await RefreshToken();
				loopIdInfoResponse = await WelrazoLoopsApiRequestsManager.GetLoopIdFromShareIdAsync(shareId,
						RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);
			}

			if (loopIdInfoResponse.ResponseData == null)
			{
				// Guid.Empty is the not-found or failure marker for the share-id lookup, so
				// callers must compare against it rather than check for null.
				return Guid.Empty;
			}

			return loopIdInfoResponse.ResponseData.Id;
		}

		public async Task<List<PriceTierInfo>> GetPriceTiersInfoAsync(CancellationToken cancellationToken = default)
		{
			HttpResponse<List<PriceTierInfoDTO>> priceTiersInfoResponse = await WelrazoLoopsApiRequestsManager.GetPriceTiersInfoAsync(
					RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(priceTiersInfoResponse).ConfigureAwait(false);

			if (priceTiersInfoResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				await RefreshToken();
				priceTiersInfoResponse = await WelrazoLoopsApiRequestsManager.GetPriceTiersInfoAsync(
						RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);
			}

			if (priceTiersInfoResponse.ResponseData == null)
			{
				return null;
			}

			List<PriceTierInfo> priceTiersInfo = new List<PriceTierInfo>();
			foreach (PriceTierInfoDTO priceTierInfoDTO in priceTiersInfoResponse.ResponseData)
			{
				priceTiersInfo.Add(FlatMapper.Map<PriceTierInfoDTO, PriceTierInfo>(priceTierInfoDTO));
			}

			return priceTiersInfo;
		}

		public async Task<BinaryInfo> GetBinaryInfoAsync(Guid fileId, CancellationToken cancellationToken = default)
		{
			HttpResponse<BinaryInfoDTO> binaryInfoResponse = await WelrazoLoopsApiRequestsManager.GetBinaryInfoAsync(fileId,
					RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(binaryInfoResponse).ConfigureAwait(false);

			if (binaryInfoResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				await RefreshToken();
				binaryInfoResponse = await WelrazoLoopsApiRequestsManager.GetBinaryInfoAsync(fileId,
						RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);
			}

			if (binaryInfoResponse.ResponseData == null)
			{
				return null;
			}

			return FlatMapper.Map<BinaryInfoDTO, BinaryInfo>(binaryInfoResponse.ResponseData);
		}

		/// <summary>
		/// readingOffset is a byte position in the file and count is the largest number of bytes
		/// wanted. The result is the raw DataChunk bytes, or null when the request failed.
		/// </summary>
		public async Task<byte[]> GetBinaryDataChunkAsync(Guid fileId, long readingOffset, int count, CancellationToken cancellationToken = default)
		{
			HttpResponse<BinaryChunkDTO> binaryDataChunkResponse = await WelrazoLoopsApiRequestsManager.GetBinaryDataChunkAsync(fileId,
					readingOffset, count, RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(binaryDataChunkResponse).ConfigureAwait(false);

			if (binaryDataChunkResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				await RefreshToken();
				binaryDataChunkResponse = await WelrazoLoopsApiRequestsManager.GetBinaryDataChunkAsync(fileId, readingOffset,
						count, RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);
			}

			if (binaryDataChunkResponse.ResponseData == null)
			{
				return null;
			}

			return binaryDataChunkResponse.ResponseData.DataChunk;
		}

		public async Task<bool> DownloadLoopBinaryFileAsync(Stream targetStream, Guid binaryFileId,
			long maxBytesCountToDownload, Action<LoopDownloadProgress> downloadProgressCallback = null, CancellationToken cancellationToken = default)
		{
			// Chunks are 64 KiB. The requested count is not reduced near the end. For a
			// 150000-byte limit the offsets are 0, 65536 and 131072, and the third request still
			// asks for 65536 bytes.
			const int ChunkSize = 65536;
			long bytesDownloaded = 0;
			// Cancellation is checked once per chunk, so a chunk already being fetched or written
			// completes first.
			while (bytesDownloaded < maxBytesCountToDownload && !cancellationToken.IsCancellationRequested)
			{
				byte[] binaryChunkResponse = await GetBinaryDataChunkAsync(binaryFileId, bytesDownloaded, ChunkSize, cancellationToken).ConfigureAwait(false);

				// A failed chunk aborts with false. Any bytes already written stay in
				// targetStream, and the caller owns cleaning them up.
				if (binaryChunkResponse == null)
				{
					return false;
				}

				// An empty chunk is treated as end of file. The method then returns true even if
				// fewer than maxBytesCountToDownload bytes arrived.
				if (binaryChunkResponse.Length == 0)
				{
					break;
				}

				await targetStream.WriteAsync(binaryChunkResponse, 0, binaryChunkResponse.Length).ConfigureAwait(false);

				// The offset moves by the bytes actually received, so a short chunk makes the next
				// request start exactly where it left off.
				bytesDownloaded += binaryChunkResponse.Length;

				// Progress reports the running total against the requested maximum, after each
				// chunk has been written to the stream.
				downloadProgressCallback?.Invoke(new LoopDownloadProgress(bytesDownloaded, maxBytesCountToDownload));
			}

			// A cancellation seen after the loop yields false, even if the last chunk completed.
			if (cancellationToken.IsCancellationRequested)
			{
				return false;
			}

			return true;
		}

		public async Task PostLoopInteractionEventAsync(LoopInteractionEvent loopInteractionEvent, CancellationToken cancellationToken = default)
		{
			// The DTO is mapped once and reused for the retry. The retry's response is neither
			// logged nor checked, and the method reports no outcome.
			LoopInteractionEventDTO loopInteractionEventDto = FlatMapper.Map<LoopInteractionEvent, LoopInteractionEventDTO>(loopInteractionEvent);

			HttpResponse<string> loopInteractionEventResponse = await WelrazoLoopsApiRequestsManager.PostLoopInteractionEventAsync(
				loopInteractionEventDto, RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);

			await LogRequestExceptionIfPresent(loopInteractionEventResponse).ConfigureAwait(false);

			if (loopInteractionEventResponse.StatusCode == HttpStatusCode.Unauthorized)
			{
				await RefreshToken();
				await WelrazoLoopsApiRequestsManager.PostLoopInteractionEventAsync(loopInteractionEventDto,
					RestApiEncryptedJwtTokenStorageProvider.JwtToken, cancellationToken).ConfigureAwait(false);
			}
		}

		#region Private methods
		/// <summary>
		/// Asks the authenticator for a fresh token using the stored API credentials. The shared
		/// token is overwritten only when a token comes back. Otherwise the old token stays, and
		/// the caller's single retry sends it again.
		/// </summary>
		private async Task RefreshToken()
		{
			HttpResponse<AuthorizationToken> authorizationToken = await ClientAuthenticator.GetAuthorizationToken(RestApiCredentialsProvider.GetApiCredentials()).ConfigureAwait(false);

			if (authorizationToken.ResponseData != null)
			{
				RestApiEncryptedJwtTokenStorageProvider.JwtToken = authorizationToken.ResponseData.Token;
			}
		}

		/// <summary>
		/// Identical in logic to the cloud manager's helper, but logs under its own tag.
		/// Cancellation exceptions are ignored, and a completed task is returned when there is
		/// nothing to log.
		/// </summary>
		private Task LogRequestExceptionIfPresent<T>(HttpResponse<T> httpResponse) where T : class
		{
			if (httpResponse.HasNonOperationCanceledException)
			{
				return httpResponse.CallingException.LogException("WelrazoLoopsApiManagerRequests");
			}

			return Task.CompletedTask;
		}
		#endregion
	}
}
