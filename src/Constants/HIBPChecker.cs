using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BralaNex.DataAccess;
using BralaNex.Properties;

namespace BralaNex.Constants
{
    /// <summary>
    /// Checks a password against the breached-password range lookup. Only the first five hex
    /// characters of the password's SHA-1 are sent; the rest of the hash is matched against the
    /// SUFFIX:COUNT lines of the answer. The lookup's address is the HIBPApiUrl setting, or the API
    /// address when that is empty.
    /// </summary>
    public class HIBPChecker
    {
        private readonly string _userAgent;

        public HIBPChecker(string userAgent)
        {
            _userAgent = userAgent;
        }

        /// <summary>
        /// True when the password is on the breach list. Throws when the lookup cannot be reached
        /// or does not answer within the timeout.
        /// </summary>
        public async Task<bool> CheckPasswordAsync(string password, TimeSpan timeout)
        {
            string hash;
            using (var sha1 = SHA1.Create())
            {
                hash = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("X2")));
            }
            var prefix = hash.Substring(0, 5);
            var suffix = hash.Substring(5);

            var baseUrl = Settings.Default.HIBPApiUrl;
            if (string.IsNullOrWhiteSpace(baseUrl))
                baseUrl = MyLocalDb.GetApiBaseLink();

            using (var client = new HttpClient { Timeout = timeout })
            {
                client.DefaultRequestHeaders.UserAgent.ParseAdd(_userAgent);
                var answer = await client.GetStringAsync($"{baseUrl.Trim().TrimEnd('/')}/range/{prefix}").ConfigureAwait(false);
                return answer.Split('\n')
                    .Select(line => line.Trim().Split(':'))
                    .Any(parts => parts.Length == 2 && string.Equals(parts[0], suffix, StringComparison.OrdinalIgnoreCase)
                                  && int.TryParse(parts[1], out var count) && count > 0);
            }
        }
    }
}
