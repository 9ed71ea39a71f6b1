/*
 * Turns a ten-symbol enrollment code into a request id and a secret seed, then signs data with
 * that seed. The constructor checks the code with IsValid, keeps only its symbols in upper case,
 * and runs PBKDF2 over them; for an invalid code, Code, RequestId and Seed stay null. ComputeHash
 * depends on that seed: it writes a Base64 HMAC-SHA256 into Signature and returns true, or returns
 * false when the constructor rejected the code.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Text;

namespace GartaRix.Enrollment
{
    public class GartaRixEnrollment
    {
        /// <summary>
        /// The 35 symbols of the code alphabet, digits first and then letters without 'O'; a
        /// symbol's index is its digit value in base 35.
        /// </summary>
        const string EnrollmentDigits = "0123456789ABCDEFGHIJKLMNPQRSTUVWXYZ";
        public const int EnrollmentDigitLength = 10;

        public string Code { get; private set; }
        public string RequestId { get; private set; }
        public string Signature { get; private set; }
        public byte[] Seed { get; private set; }

        public GartaRixEnrollment(string code)
        {
            Seed = null;

            if (IsValid(code))
            {
                // Separators are dropped before derivation.
                Code = new string(code.ToUpperInvariant().Where(ch => EnrollmentDigits.IndexOf(ch) >= 0).ToArray());
                // After filtering, Code holds exactly ten ASCII symbols, so the salt is ten bytes
                // and copying bytes 3 to 9 below stays in range.
                byte[] salt = Encoding.UTF8.GetBytes(Code);
                // Reads the first three symbols as a base-35 number from 0 to 42874; for a code
                // starting with "1A2" this is (1*35+10)*35+2 = 1577, which gives 21577 PBKDF2
                // rounds below.
                int iterations = ((EnrollmentDigits.IndexOf(Code[0]) * 35 + EnrollmentDigits.IndexOf(Code[1])) * 35) + EnrollmentDigits.IndexOf(Code[2]);
                byte[] reverseSalt = new byte[salt.Length];
                Array.Copy(salt, reverseSalt, salt.Length);
                Array.Reverse(reverseSalt);

                byte[] sourceBytes = new byte[7];
                // The password is the last seven symbols, while the first three only set the round
                // count.
                Array.Copy(salt, 3, sourceBytes, 0, 7);

                byte[] deriveBytes;
                using (Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(sourceBytes, reverseSalt, 20000 + iterations))
                {
                    deriveBytes = rfc.GetBytes(32);
                }

                // The 32 derived bytes are split in two: bytes 0 to 7 become RequestId as 12
                // Base64 characters, and bytes 8 to 31 become the 24-byte HMAC key.
                byte[] requestIdBytes = new byte[8];
                Array.Copy(deriveBytes, requestIdBytes, requestIdBytes.Length);
                RequestId = Convert.ToBase64String(requestIdBytes);
                Seed = new byte[24];
                Array.Copy(deriveBytes, 8, Seed, 0, 24);
            }
        }

        /// <summary>
        /// Each successful call overwrites Signature with a 44-character Base64 MAC of data; when
        /// Seed is null, Signature is never set and stays null.
        /// </summary>
        public bool ComputeHash(byte[] data)
        {
            if(Seed != null)
            {
                using (var hmac = new HMACSHA256(Seed))
                {
                    Signature = Convert.ToBase64String(hmac.ComputeHash(data));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts the code's letters and digits and ignores separators; exactly ten are needed, and
        /// any other letter or digit (such as 'O') fails the code.
        /// </summary>
        public static bool IsValid(string code)
        {
            if (!string.IsNullOrEmpty(code))
            {
                int count = 0;

                // For "ab12-cd34-ef", upper-casing and skipping '-' counts ten symbols, so it
                // passes; "ab12-cd34" counts eight and fails.
                foreach (char c in code)
                {
                    if (EnrollmentDigits.IndexOf(char.ToUpperInvariant(c)) >= 0)
                    {
                        count += 1;
                    }
                    else if (char.IsLetterOrDigit(c))
                    {
                        return false;
                    }
                }

                return count == EnrollmentDigitLength;
            }

            // A null or empty code is rejected.
            return false;
        }
    }
}
