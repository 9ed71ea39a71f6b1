using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace GartaRix.Common
{
    public class Utils
    {
        /// <summary>
        /// Remove control characters from the string of filter
        /// </summary>
        /// <param name="remoteId"></param>
        /// <returns></returns>
        public static string FilterRemoteId(string remoteId)
        {
            if (string.IsNullOrEmpty(remoteId))
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            foreach (char ch in remoteId)
            {
                if (!char.IsControl(ch))
                    sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps only printable ASCII from space to '~'; tabs, newlines and all non-ASCII
        /// characters are removed. Null or empty gives an empty string.
        /// </summary>
        public static string FilterAscii(string ascii)
        {
            if (string.IsNullOrEmpty(ascii))
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            foreach (char ch in ascii)
            {
                if (ch >= ' ' && ch < 127)
                    sb.Append(ch);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Compute the hash of the text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ComputeHash(string text)
        {
            // Text is encoded as UTF-8 before hashing, so other encodings of the same text give a
            // different hash. A null text throws here.
            return ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Compute MD5 has for a give set of data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ComputeHash(byte[] data)
        {
            try
            {
                using (MD5 md5Hash = MD5.Create())
                {
                    byte[] hash = md5Hash.ComputeHash(data);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        sb.Append(hash[i].ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch
            {
                
            }
            return null;
        }

        /// <summary>
        /// Compute the SHA 256 hash of a string as a byte array
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static byte[] ComputePasswordHash(string text)
        {
            byte[] hash = null;

            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.Unicode.GetBytes(text));
            }//end using
            return hash;
        }

        /// <summary>
        /// Determine if data contains PDF data
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static bool IsPDF(byte[] buffer)
        {
            // Length > 3 makes sure indexes 0 through 3 exist before they are read.
            if (buffer != null && buffer.Length > 3 && buffer[0] == 0x25 && buffer[1] == 0x50 && buffer[2] == 0x44 && buffer[3] == 0x46) // 25 50 44 46 
                return true;
            return false;
        }
    }
}
