/*
 * Carries one generated enrollment: the code handed out as Token, plus the request id and HMAC
 * seed derived from it.
 */
namespace GartaRix.Security.Cryptography.Enrollment
{
    public class EnrollmentInfo
    {
        internal EnrollmentInfo(string token, string requestId, byte[] hmacSeed)
        {
            Token = token;
            RequestId = requestId;
            HmacSeed = hmacSeed;
        }

        public string Token { get; }

        public string RequestId { get; }
        public byte[] HmacSeed { get; }
    }
}
