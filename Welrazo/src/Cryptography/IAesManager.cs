/*
 * Declares encryption of a string into bytes and decryption of those bytes back into a string.
 */
namespace Welrazo.Cryptography
{
    public interface IAesManager
    {
        byte[] Encrypt(string toEncrypt);

        string Decrypt(byte[] toDecrypt);
    }
}
