// Stand-in for the console's connection to its video management server. It logs into the
// stand-in server (CentralServer.StandInServer), takes its domain snapshot, and watches the server:
// when the server stops the connection drops, and when it runs again the connection logs in anew.
using System;
using System.Threading;
using CentralServer;
using Clt.DomainResources;

namespace Garvanex.Data
{
    public class GarvanexConnection : IDisposable
    {
        private readonly object _lock = new object();
        private readonly string _server;
        private Timer _watch;
        private string _user;
        private string _password;

        /// <param name="server">The server's address (a setting points it at this machine).</param>
        public GarvanexConnection(string server)
        {
            _server = server;
            DataManager = new DataManager();
        }

        public bool IsConnected { get; private set; }

        public DataManager DataManager { get; private set; }

        /// <summary>Raised on a pool thread when the connection drops or comes back.</summary>
        public event EventHandler StateChanged;

        /// <summary>Logs in and takes the domain snapshot; throws when the server can't be reached or refuses the user.</summary>
        public void Connect(string user, string password)
        {
            _user = user;
            _password = password;
            if (!StandInServer.IsRunning(_server))
                throw new InvalidOperationException(string.Format("The server {0} can't be reached.", _server));
            Login();
            _watch = new Timer(x => Watch(), null, 1000, 1000);
        }

        private void Login()
        {
            var admin = StandInServer.Login(_user, _password);
            if (admin == null)
                throw new UnauthorizedAccessException(string.Format("The server {0} refused the user {1}.", _server, _user));
            DataManager.Snapshot = StandInServer.GetDomain();
            DataManager.AdminSession = admin.Value ? new AdminSession() : null;
            IsConnected = true;
        }

        private void Watch()
        {
            lock (_lock)
            {
                var running = StandInServer.IsRunning(_server);
                if (IsConnected == running)
                    return;
                if (running)
                {
                    try
                    {
                        Login();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                else
                {
                    IsConnected = false;
                    DataManager.AdminSession = null;
                }
            }
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _watch?.Dispose();
            _watch = null;
        }
    }

    public class DataManager
    {
        /// <summary>The session of the logged-in user when that user is an administrator, else null.</summary>
        public AdminSession AdminSession { get; internal set; }

        /// <summary>The domain as the server sent it at the last login.</summary>
        public DomainResourceUpdatingEventArgs Snapshot { get; internal set; }
    }

    public class AdminSession
    {
    }
}
