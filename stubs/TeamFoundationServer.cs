// Stand-in for the Team Foundation client and server: a connection to an in-process server, one per
// URL. Sign-in is a plain stand-in that takes any non-empty user name and password.
using System;
using System.Net;

using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer
    {
        readonly string _url;
        readonly NetworkCredential _credentials;
        VersionControlServer _versionControl;

        public TeamFoundationServer(string url, NetworkCredential credentials)
        {
            _url = url;
            _credentials = credentials;
        }

        public bool HasAuthenticated { get; private set; }

        internal string UserName
        {
            get { return HasAuthenticated ? _credentials.UserName : null; }
        }

        public void Authenticate()
        {
            if (String.IsNullOrEmpty(_credentials.UserName) || String.IsNullOrEmpty(_credentials.Password))
                throw new UnauthorizedAccessException("Sign-in to " + _url + " needs a user name and a password");
            HasAuthenticated = true;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType != typeof(VersionControlServer))
                return null;
            if (_versionControl == null)
                _versionControl = new VersionControlServer(this, ServerStore.For(_url));
            return _versionControl;
        }
    }

    public class CancelException : Exception
    {
    }
}
