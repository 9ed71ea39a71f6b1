using System;
using System.Security.Cryptography;
using System.Text;

namespace GartaRix.Security.Cryptography.Enrollment
{
    /// <summary>
    /// Derives a request id and an HMAC key from a 10-character code that both sides share.
    /// </summary>
    public class EnrollmentHasher
    {
        /// <summary>
        /// 'O' is left out to avoid confusion with '0', giving 35 characters in all, which is the
        /// base used for the iteration count.
        /// </summary>
        internal const string ALLOWED_CHARS = "0123456789ABCDEFGHIJKLMNPQRSTUVWXYZ";
        internal const int CODE_LENGTH = 10;

        public string RequestId { get; }
        public byte[] HmacSeed { get; }

        /// <summary>
        /// Instantiate a new hasher object, used for generating a requestId and computing a hash
        /// for given data.
        /// </summary>
        /// <param name="code">A code that was securely distributed to both clients</param>
        public EnrollmentHasher(string code)
        {
            if (!IsValid(code))
            {
                throw new ArgumentException("The code is not valid", nameof(code));
            }

            // The code is checked before separators are removed, so a dash inside it fails
            // validation.
            code = code.ToUpperInvariant().Replace("-", "").Replace(" ", "");
            byte[] codeBytes = Encoding.UTF8.GetBytes(code);

            // First three chars are used to increase the iteration count above the
            // base of 20,000 rounds.
            int iterations = ((ALLOWED_CHARS.IndexOf(code[0]) * 35) + ALLOWED_CHARS.IndexOf(code[1])) * 35 +
                             ALLOWED_CHARS.IndexOf(code[2]);

            // The salt is the reversed code.
            byte[] salt = new byte[codeBytes.Length];
            System.Array.Copy(codeBytes, salt, codeBytes.Length);
            System.Array.Reverse(salt);

            // The 7 bytes following the first three chars are used as password.
            byte[] password = new byte[7];
            // Characters 3 to 9 are used: seven bytes, one per ASCII character.
            System.Array.Copy(codeBytes, 3, password, 0, 7);

            byte[] derivedKey;
            // PBKDF2 here uses the default SHA-1 hash; changing the hash or the rounds changes
            // every derived id.
            using (var deriveBytes = new Rfc2898DeriveBytes(password, salt, 20000 + iterations))
            {
                derivedKey = deriveBytes.GetBytes(32);
            }

            // The 32 derived bytes are split as follows: bytes 0 to 7 form the request id and
            // bytes 8 to 31 form the HMAC seed.
            var requestIdBytes = new byte[8];
            System.Array.Copy(derivedKey, requestIdBytes, requestIdBytes.Length);
            RequestId = Convert.ToBase64String(requestIdBytes);

            HmacSeed = new byte[24];
            System.Array.Copy(derivedKey, 8, HmacSeed, 0, 24);
        }

        /// <summary>
        /// Compute a hash for a data using a key derived from the code given to
        /// the constructor.
        /// </summary>
        /// <param name="data">Data that should be encoded in utf8</param>
        /// <returns>Base64 encoded hash or null if no key is available</returns>
        public string ComputeHash(byte[] data)
        {
            if (HmacSeed?.Length == 0) return null;

            using (var hmac = new HMACSHA256(HmacSeed))
            {
                return Convert.ToBase64String(hmac.ComputeHash(data));
            }
        }

        /// <summary>
        /// Checks if given string contains a valid transfer code
        /// </summary>
        /// <param name="code">Code to be tested</param>
        /// <returns>True is string is valid transfer code</returns>
        public static bool IsValid(string code)
        {
            // Only the leading run of allowed characters is counted, and it must be exactly 10;
            // for example "ABCDEFGHJK" passes and "ABC-DEF" fails.
            if (string.IsNullOrWhiteSpace(code)) return false;
            int length = 0;
            foreach (char c in code)
            {
                if (ALLOWED_CHARS.IndexOf(char.ToUpperInvariant(c)) < 0) break;
                length++;
            }

            return length == CODE_LENGTH;
        }
    }
}
