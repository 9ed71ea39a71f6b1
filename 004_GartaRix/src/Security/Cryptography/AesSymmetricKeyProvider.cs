/*
 * Encrypts a string with AES under a base64 key and decrypts it back; Encrypt emits a 16-byte IV
 * followed by the ciphertext, and Decrypt expects exactly that layout.
 */
using System.IO;
using System.Security.Cryptography;

namespace GartaRix.Security.Cryptography
{
    public class AesSymmetricKeyProvider : IAesSymmetricKeyProvider
    {
        public string Decrypt(byte[] val, string base64Key)
        {
            // The first 16 bytes are the IV written by Encrypt and the rest is ciphertext, so a
            // 40-byte input gives 24 ciphertext bytes.
            var iv = new byte[16];
            var encrypted = new byte[val.Length - iv.Length];
            System.Array.Copy(val, iv, iv.Length);
            System.Array.Copy(val, iv.Length, encrypted, 0, encrypted.Length);

            using (Aes aesAlg = Aes.Create())
            {
                // The decoded key must be 16, 24 or 32 bytes long, or the Key setter throws.
                aesAlg.Key = System.Convert.FromBase64String(base64Key);
                aesAlg.IV = iv;

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (var msDecrypt = new MemoryStream(encrypted))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }

        public byte[] Encrypt(string val, string base64Key)
        {
            using (Aes aesAlg = Aes.Create())
            {
                var key = System.Convert.FromBase64String(base64Key);
                aesAlg.Key = key;
                
                // The IV is read from the new Aes instance, which generates a random one, so each
                // call gives different output for the same text.
                var iv = aesAlg.IV;
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    msEncrypt.Write(iv, 0, iv.Length);

                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(val);
                        }

                        // Read only after the writer is disposed, which closes the CryptoStream
                        // and writes the final padded block; MemoryStream.ToArray still works on a
                        // closed stream.
                        var encrypted = msEncrypt.ToArray();

                        return encrypted;
                    }
                }
            }
        }
    }
}
