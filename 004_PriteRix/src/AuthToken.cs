using System;

namespace PriteRix
{
    /// <summary>
    /// Access token given to the Connect service instead of a login and password.
    /// </summary>
    public class AuthToken
    {
        public String access_token { get; set; }
        public String token_type { get; set; }
        public int expires_in { get; set; }

        public AuthToken(String accessToken, String tokenType, int expiresIn)
        {
            access_token = accessToken;
            token_type = tokenType;
            expires_in = expiresIn;
        }
    }
}
