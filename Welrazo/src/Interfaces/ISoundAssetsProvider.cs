/*
 * Reads a sound asset's bytes by key, either synchronously or as a task, from an optional offset
 * that defaults to zero.
 */
using System.Threading.Tasks;

namespace Welrazo.Interfaces
{
    public interface ISoundAssetsProvider
    {
        byte[] ReadSoundAsset(string soundKey, int readingOffset = 0);
        Task<byte[]> ReadSoundAssetAsync(string soundKey, int readingOffset = 0);
    }
}
