using System;
using System.IO;
using ObdaLin.DEP.SDK.DotNet.Client;
using Xunit;

namespace Tests
{
    public class ConnectServerTests
    {
        /// <summary>
        /// The sign-in stand-in, started in-process on a free port with a fresh data folder,
        /// refuses a seed user's wrong password and lets the right one in.
        /// </summary>
        [Fact]
        public void SignInRefusesAWrongPassword()
        {
            var server = new ConnectServer.Server();
            server.Start(0, Path.Combine(Path.GetTempPath(), "connect-" + Guid.NewGuid().ToString("N")), null);
            try
            {
                Assert.False(new Connection(new Authentication(server.Url, "", "accountant", "wrong")).Refresh(false));
                Assert.True(new Connection(new Authentication(server.Url, "", "accountant", "secret")).Refresh(false));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
