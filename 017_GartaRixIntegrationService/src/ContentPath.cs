using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace GartaRix.Integration.Service
{
    /// <summary>
    /// Used for service content path configuration file.
    /// </summary>
    public static class ContentPath
    {
        #region Constants

        private static readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        #endregion Constants

        #region Properties

        /// <summary>
        /// A path to an alternate location to create temporary files.
        /// </summary>
        public static string Location { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Creates a temporary file within the content path location if specified.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetTempFileName(string ext = null)
        {
            // use path.gettemppath if content path is empty
            if (string.IsNullOrEmpty(Location))
            {
                // With no configured location the system temp folder is used and the ext argument
                // is ignored.
                return Path.GetTempFileName();
            }

            // ensure we have an extension
            ext = string.IsNullOrEmpty(ext) ? "tmp" : ext.Replace(".", "");

            // allocate buffer for 8 random bytes
            byte[] buffer = new byte[8];       

            // maximum retries is 10 times
            for (int i = 0; i <= 10; i++)
            {
                // generate a random alpha-numeric value
                _rng.GetBytes(buffer);
                // Stripping '+', '/' and '=' from 8 bytes of base64 (12 chars) leaves at most 11
                // characters, sometimes fewer.
                string r = Regex.Replace(Convert.ToBase64String(buffer), "[^a-zA-Z0-9]", "");

                // create path and file name
                string path = Path.Combine(Location, $"tmp{r}.{ext}");
                // An existing file or a failed create just moves on to the next random name; the
                // loop makes 11 attempts (0 through 10).
                try
                {
                    // check if file exists, and create it
                    if (!File.Exists(path))
                    {
                        // CreateNew fails if another caller created the same name after the Exists
                        // check, so the file returned is one this call created.
                        using (FileStream f = new FileStream(path, FileMode.CreateNew))
                        {
                            f.Close();
                        }

                        // The returned file already exists and is empty; removing it is the
                        // caller's job.
                        return path;
                    }
                }
                catch { /* eat errors */ }
            }

            // error creating unique file
            throw new Exception("Error creating unique file name in content path.");
        }

        #endregion Public Methods
    }
}
