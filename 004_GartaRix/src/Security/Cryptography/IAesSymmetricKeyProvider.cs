/*
 * Contract for AES encryption of strings with a key supplied as base64 text.
 */
namespace GartaRix.Security.Cryptography
{
    public interface IAesSymmetricKeyProvider
    {
        byte[] Encrypt(string val, string base64Key);

        string Decrypt(byte[] val, string base64Key);
    }
}
