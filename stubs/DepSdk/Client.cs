// Stands in for the document-service client library: sign-in, the signed-in connection, the DAO
// factory, the profile and role lookups, all HTTP calls to the sign-in stand-in server.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using ObdaLin.DEP.SDK.DotNet.Client.OM;
using Result = ObdaLin.Connect.SDK.Client.Tools.Result;

namespace ObdaLin.DEP.SDK.DotNet.Client
{
    public class Authentication
    {
        public string host, client_id, username, password, access_token;

        public Authentication(string host, string client_id, string username, string password)
        {
            this.host = host;
            this.client_id = client_id;
            this.username = username;
            this.password = password;
        }
    }

    public enum ROLE_TAG_ID
    {
        CONNECT_APP_ROLE = 1
    }

    public class Connection
    {
        public Authentication Auth;

        public Connection(Authentication auth)
        {
            this.Auth = auth;
        }

        /// <summary>
        /// Signs in with the user name and password unless a token is held and force is false;
        /// false when the service refuses them.
        /// </summary>
        public bool Refresh(bool force)
        {
            if (!force && Auth.access_token != null)
                return true;
            var result = Query("POST", new Uri(Auth.host + "auth/login"), new JObject { { "client_id", Auth.client_id }, { "username", Auth.username }, { "password", Auth.password } });
            Auth.access_token = result.status == HttpStatusCode.OK ? result.Value<ObdaLin.Connect.SDK.Client.AuthResponse>()?.access_token : null;
            return Auth.access_token != null;
        }

        public Result Query(string method, Uri uri, JObject body = null)
        {
            return Result.Send(method, uri, Auth.access_token, body);
        }

        public void Close()
        {
            Query("POST", new Uri(Auth.host + "auth/logout"));
            Auth.access_token = null;
        }
    }

    public class Factory
    {
        public Connection Connection;

        public Factory(Connection connection)
        {
            this.Connection = connection;
        }

        public T Get<T>()
        {
            return (T)Activator.CreateInstance(typeof(T), Connection);
        }

        public void Close()
        {
            Connection.Close();
        }
    }
}

namespace ObdaLin.DEP.SDK.DotNet.Client.Tools
{
    public class Url
    {
        protected Uri uri;

        public Url(Connection connection, string path)
        {
            this.uri = new Uri(connection.Auth.host + path);
        }

        public Uri ToUri()
        {
            return uri;
        }
    }
}

namespace ObdaLin.DEP.SDK.DotNet.Client.OM
{
    public class Profile
    {
        public ProfileUser user;

        public class ProfileUser
        {
            public int id, level;
        }
    }

    public class Role
    {
        public string name;
    }
}

namespace ObdaLin.DEP.SDK.DotNet.Client.DAO
{
    public class ProfileDAO
    {
        protected Connection connection;

        public ProfileDAO(Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The signed-in user's profile, null when the service refuses the token.
        /// </summary>
        public Profile Get()
        {
            var result = connection.Query("GET", new Uri(connection.Auth.host + "profile"));
            return result.status == HttpStatusCode.OK ? result.Value<Profile>() : null;
        }
    }

    public class RoleDAO
    {
        protected Connection connection;

        public RoleDAO(Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The user's roles named name (all of them when name is empty), at most limit; null when
        /// the service refuses the call. The other filters are not applied.
        /// </summary>
        public List<Role> List(string search, int user_id, string group, ROLE_TAG_ID tag_id, int limit, string name, string sort, string order, bool active, bool deleted)
        {
            var result = connection.Query("GET", new Uri(connection.Auth.host + "roles?user_id=" + user_id + "&limit=" + limit + "&name=" + Uri.EscapeDataString(name ?? "")));
            return result.status == HttpStatusCode.OK ? result.Value<List<Role>>() : null;
        }
    }
}
