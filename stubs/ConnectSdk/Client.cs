// Stands in for the Connect service's client library: the account and the connection that
// sends the calls, with the bearer token, to the Connect service (a local stand-in server).
using System;
using ObdaLin.Connect.SDK.Client.Tools;

namespace ObdaLin.Connect.SDK.Client
{
    public class Authentication
    {
        public string host, client_id, client_secret, username, password, access_token;
        public DateTime expiration;

        public Authentication(string host, string client_id, string client_secret, string username, string password)
        {
            this.host = host;
            this.client_id = client_id;
            this.client_secret = client_secret;
            this.username = username;
            this.password = password;
        }
    }

    /// <summary>
    /// Body of a token reply: the access token and its lifetime in seconds.
    /// </summary>
    public class AuthResponse
    {
        public string access_token;
        public int expires_in;
    }

    public class Connection
    {
        public Authentication Auth;

        public Connection(Authentication auth)
        {
            this.Auth = auth;
        }

        /// <summary>
        /// A byte[] body is sent as the raw file; any other body as JSON.
        /// </summary>
        public Result Query(string method, Uri uri, object body = null)
        {
            return Result.Send(method, uri, Auth.access_token, body);
        }

        /// <summary>
        /// Ends the token's session on the service.
        /// </summary>
        public void Close()
        {
            Query("POST", new Uri(Auth.host + "auth/logout"));
            Auth.access_token = null;
        }
    }
}
