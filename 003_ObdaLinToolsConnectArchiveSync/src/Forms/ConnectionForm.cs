/*
 * Signs a user in to Obdalin Connect by way of DEP. It checks the credentials against DEP,
 * requires an allowed user level and the connect.accountant role, and then gets a Connect access
 * token from a DEP plugin endpoint to build the returned connection. The static GetConnection does
 * all of this without the form. The form only validates its text boxes, calls GetConnection, and
 * either shows the error or keeps the connection and closes with OK.
 */
using ObdaLin.Library.DP.UIHelper.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ObdaLin.DEP.SDK.DotNet.Client;
using ObdaLin.DEP.SDK.DotNet.Client.DAO;
using ObdaLin.DEP.SDK.DotNet.Client.OM;
using ObdaLin.Connect.SDK.Client;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObdaLin.Connect.SDK.Client.OM;

namespace ObdaLin.Tools.Connect.ArchiveSync.Forms
{
    public class ConnectionForm : AuthForm
    {
        public ObdaLin.Connect.SDK.Client.Connection Connection;

        public ConnectionForm()
        {
            this.Text = "Connection to Obdalin Connect";
            lblDescription.Text = "Sign in with your Obdalin Connect account";
            lblError.Text = "";
            tbxUserName.Text = Config.Instance.UserName;
            this.Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Returns null with a user-facing message in errorMessage on any failure, or the
        /// connection with errorMessage set to an empty string; once the DEP factory exists, each
        /// exit path closes it.
        /// </summary>
        public static ObdaLin.Connect.SDK.Client.Connection GetConnection(string username, string password, out string errorMessage)
        {
            // DEP connection
            ObdaLin.DEP.SDK.DotNet.Client.Connection connectionDEP = new ObdaLin.DEP.SDK.DotNet.Client.Connection(new ObdaLin.DEP.SDK.DotNet.Client.Authentication(Config.Instance.Dep.host, Config.Instance.Dep.client_id, username, password));
            // Failure here means the DEP credentials were refused; nothing has been opened yet, so
            // no factory is closed.
            if (!connectionDEP.Refresh(false))
            {
                errorMessage = "Please enter valid credentials";
                return null;
            }
            // Check roles
            ObdaLin.DEP.SDK.DotNet.Client.Factory factoryDEP = new ObdaLin.DEP.SDK.DotNet.Client.Factory(connectionDEP);
            Profile profile = factoryDEP.Get<ProfileDAO>().Get();
            // Only user levels 2 and 5 pass; any other level is rejected before the role lookup.
            if (profile.user.level != 2 && profile.user.level != 5)
            {
                errorMessage = "The user must be Power User or License Admin";
                factoryDEP.Close();
                return null;
            }
            var Roles = factoryDEP.Get<RoleDAO>().List("", profile.user.id, "", ROLE_TAG_ID.CONNECT_APP_ROLE, 5, "connect.accountant", "", "", true, false);
            if (Roles == null)
            {
                errorMessage = "The user must have the role connect.accountant";
                factoryDEP.Close();
                return null;
            }
            // The DEP query already filters on the role name, yet the loop still requires an entry
            // whose name is exactly connect.accountant; an empty list fails the same way as null.
            bool bFound = false;
            for (int i = 0; i < Roles.Count; i++)
            {
                if (Roles[i].name.CompareTo("connect.accountant") == 0)
                {
                    bFound = true;
                    break;
                }
            }
            if (!bFound)
            {
                errorMessage = "The user must have the role connect.accountant";
                factoryDEP.Close();
                return null;
            }
                        
            // ObdaLin Connect Connection
            JObject oauth = new JObject();
            oauth.Add("user_id", profile.user.id);

            ObdaLin.Connect.SDK.Client.Authentication connect_account = null;
            var urlAccessToken = new ObdaLin.DEP.SDK.DotNet.Client.Tools.Url(connectionDEP, "plugins/connect/auth");
            // Posts {"user_id": id} to the DEP plugin path plugins/connect/auth using the already
            // authenticated DEP connection.
            var response = factoryDEP.Connection.Query("POST", urlAccessToken.ToUri(), oauth);
            if (response.status == HttpStatusCode.OK)
            {
                var ret = response.Value<AuthResponse>();
                if (ret != null)
                {
                    connect_account = new ObdaLin.Connect.SDK.Client.Authentication(Config.Instance.Connect.host, Config.Instance.Connect.client_id, Config.Instance.Connect.client_secret, username, password);
                    connect_account.access_token = ret.access_token;
                    // Expiry is pulled 10 seconds early so the token counts as expired before the
                    // server's own limit; for example, expires_in 3600 gives an expiration 3590
                    // seconds from now.
                    connect_account.expiration = DateTime.Now.AddSeconds((ret.expires_in) - 10);
                }
            }
            // Still null when the status is not OK or the reply cannot be read as an AuthResponse.
            if (connect_account == null)
            {
                errorMessage = "Cannot get an acces to ObdaLin Connect";
                factoryDEP.Close();
                return null;
            }
                
            ObdaLin.Connect.SDK.Client.Connection ret2 = new ObdaLin.Connect.SDK.Client.Connection(connect_account);

            factoryDEP.Close();
            errorMessage = "";
            return ret2;
        }

        protected bool ValidateForm()
        {
            if (String.IsNullOrEmpty(tbxUserName.Text))
            {
                lblError.Text = "Please enter a Username";
                return false;
            }
            if (String.IsNullOrEmpty(tbxPassword.Text))
            {
                lblError.Text = "Please enter a Password";
                return false;
            }
            return true;
        }

        override public void OnSignIn()
        {
            string username;
            if (!ValidateForm())
                return;

            username = tbxUserName.Text;

            string errorMessage;
            this.Connection = GetConnection(username, tbxPassword.Text, out errorMessage);
            if(this.Connection == null)
            {
                lblError.Text = errorMessage;
                return;
            }
            // Saved only after success, so a refused sign-in never replaces the remembered user
            // name.
            Config.Instance.UserName = username;
            this.DialogResult = DialogResult.OK;
            Close();
        }
    }
}
