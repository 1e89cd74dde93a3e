/*
 * Sends a password-reset request or a self password change to the web API as a JSON POST and
 * reports the outcome as a bool. Both methods wrap the DTO under a Context property, build the URL
 * from the stored API base link, open a short-lived HttpClient, set the authorization header, then
 * post.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace BralaNex.DataAccess
{
    public partial class NotesDataAccess : INotesDataAccess
    {
        public async Task<bool> RequestPasswordReset(PasswordResetRequestDto request)
        {
            try
            {
                // The body is an object whose single Context property holds the DTO, not the DTO
                // itself.
                var wrappedRequest = new { Context = request };
                // Trimming whitespace and trailing slashes first means a base ending in '/' still
                // gives exactly one slash before api.
                var url = MyLocalDb.GetApiBaseLink().Trim().TrimEnd('/') + "/api/auth/reset-password";
                var content = new StringContent(JsonConvert.SerializeObject(wrappedRequest), Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {
                    SetAuthorizationHeader(client);
                    HttpResponseMessage response = await client.PostAsync(url, content);

                    if (response == null)
                        return false;

                    return response.IsSuccessStatusCode;
                }

            }
            catch (Exception ex)
            {
                // Any exception, from building the URL to the network call, returns false, just as
                // a non-success status does.
                return false;
            }


        }
        public async Task<bool> ChangeMyPassword(SelfPasswordChangeDto request)
        {
            try
            {
                var wrappedRequest = new { Context = request };
                var url = MyLocalDb.GetApiBaseLink().Trim().TrimEnd('/') + "/api/auth/change-my-password";
                var content = new StringContent(JsonConvert.SerializeObject(wrappedRequest), Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {
                    SetAuthorizationHeader(client);
                    HttpResponseMessage response = await client.PostAsync(url, content);

                    if (response == null)
                        return false;

                    return response.IsSuccessStatusCode;
                }

            }
            catch (Exception ex)
            {
                return false;
            }


        }
    }
}
