/*
 * Creates a fresh enrollment: a random code drawn from a new GUID and the configured salt, then
 * the request id and HMAC seed that EnrollmentHasher derives from that code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace GartaRix.Security.Cryptography.Enrollment
{
    public class EnrollmentGenerator
    {
        private readonly string _salt;
        public EnrollmentGenerator(string salt)
        {
            _salt = salt;
        }

        public EnrollmentInfo Generate()
        {
            var code = GenerateCode(_salt);
            var hasher = new EnrollmentHasher(code);
            return new EnrollmentInfo(code, hasher.RequestId, hasher.HmacSeed);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string GenerateCode(string salt) 	
        {
            string sessionCode = string.Empty;
            int symbolsLength = EnrollmentHasher.ALLOWED_CHARS.Length;

            using (var hash = SHA256.Create()) 	
            {
                var computedHash = hash.ComputeHash(System.Text.Encoding.Unicode.GetBytes($"{Guid.NewGuid()}{salt}"));
                for (int i = 0; i < EnrollmentHasher.CODE_LENGTH; ++i) 	
                {
                    // Each of the first CODE_LENGTH hash bytes picks one character by its
                    // remainder modulo one less than the alphabet length; byte 200 gives 200 % 34
                    // = 30, which is 'V'.
                    sessionCode += EnrollmentHasher.ALLOWED_CHARS[computedHash[i] % (symbolsLength-1)];
                }
            } 	
            return sessionCode.ToUpper(); 	
        }
    }
}
