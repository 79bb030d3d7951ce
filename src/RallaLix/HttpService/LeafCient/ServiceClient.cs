/*
 * Lets the HTTP commands use the remote client through one shared instance, turning its answers
 * into strings: booleans become "true" or "false" and lists become JSON. StartLeafClient creates
 * the client and StopLeafClient drops it. Between those, calls reach it through the Client
 * property, which throws InvalidOperationException while no client is started, so most commands
 * fail until a start succeeds. Options are kept apart from the client, in the OPTIONS table
 * through DBConnection, and work whether or not a client runs.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using DalvaViaRemote;
using RallaLix.Model.utils;
using RallaLix.HttpService.Utils;
namespace RallaLix.HttpService.LeafCient
{
    public class ServiceClient
    {
        /// <summary>
        /// Created when the type is first used; every caller shares this object and its single
        /// client field.
        /// </summary>
        private static ServiceClient instance = new ServiceClient();
        private RemoteClient client = null;
        private JavaScriptSerializer serializer = new JavaScriptSerializer();

        public static ServiceClient Instance
        {
            get { return instance; }
        }

        private RemoteClient Client
        {
            get
            {
                if (client == null)
                    throw new InvalidOperationException("DalvaViaRemote is not started");
                return client;
            }
        }

        /// <summary>
        /// Returns true at once if a client already runs. The new client is stored only after its
        /// Start returns, so a failing start leaves the field null and puts the exception text in
        /// err.
        /// </summary>
        public bool StartLeafClient(out string err)
        {
            err = string.Empty;
            if (IsReady())
                return true;
            try
            {
                RemoteClient started = new RemoteClient();
                started.Start();
                client = started;
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        public void StopLeafClient()
        {
            if (client != null)
                client.Stop();
            client = null;
        }

        public bool IsReady()
        {
            return client != null;
        }

        public bool LogInAsync(string userid, string pwd)
        {
            return Client.LogIn(userid, pwd);
        }

        public bool LogOutAsync()
        {
            // Unlike the calls that go through Client, this does not throw when no client runs; it
            // gives false.
            return client != null && client.LogOut();
        }

        public string IsLoggedIn(string userid)
        {
            // A null userid gives "false" without reading Client, so it does not throw even when
            // no client runs.
            return LeafServiceUtils.Convert(userid != null && Client.LoggedInUser == userid);
        }

        public string IsLoggedOut()
        {
            return LeafServiceUtils.Convert(Client.LoggedInUser == null);
        }

        public string GetLoggedInUser()
        {
            return Client.LoggedInUser ?? string.Empty;
        }

        public string GetOptions()
        {
            // Each SetOptions adds a row, so the highest ID holds the latest value. With no row
            // ExecuteScalar gives null, and a NULL VALUE gives DBNull; both fail the string test
            // and give "{}".
            object options = DBConnection.ExecuteScalar("SELECT VALUE FROM OPTIONS ORDER BY ID DESC LIMIT 1");
            return options is string ? (string)options : "{}";
        }

        public void SetOptions(string options)
        {
            DBConnection.ExecuteNonQuery("INSERT INTO OPTIONS (VALUE) VALUES (@p0)", options);
        }

        public string GetDevices()
        {
            // Each device becomes an object with id, ip and connected, in the order the client
            // lists them, e.g. [{"id":"nas","ip":"…","connected":false}].
            return serializer.Serialize(Client.Devices.Select(d => new { id = d.Key, ip = d.Value, connected = Client.IsConnected(d.Key) }));
        }

        public string ConnectAsync(string deviceid)
        {
            return LeafServiceUtils.Convert(Client.Connect(deviceid));
        }

        public string DisconnectAsync(string deviceid)
        {
            return LeafServiceUtils.Convert(Client.Disconnect(deviceid));
        }

        public string IsConnected(string deviceid)
        {
            return LeafServiceUtils.Convert(Client.IsConnected(deviceid));
        }

        public string GetIp(string deviceid)
        {
            return Client.GetIp(deviceid);
        }

        public string OpenAsync(string deviceid, string deviceip, string path)
        {
            return LeafServiceUtils.Convert(Client.Open(deviceid, path));
        }

        public string IsOpened(string deviceid, string deviceip, string path)
        {
            return LeafServiceUtils.Convert(Client.IsOpened(deviceid, path));
        }

        public string MapNetworkDriveAsync(string deviceid, string path)
        {
            // Any result other than null counts as success.
            return LeafServiceUtils.Convert(Client.MapNetworkDrive(deviceid, path) != null);
        }

        public string UnMapNetworkDriveAsync(string deviceid, string path)
        {
            return LeafServiceUtils.Convert(Client.UnMapNetworkDrive(deviceid, path));
        }

        public string IsMapped(string deviceid, string path, bool mapped)
        {
            // Compares the mapped state with the wanted one, so with mapped false an unmapped path
            // gives "true" and a mapped one gives "false".
            return LeafServiceUtils.Convert(Client.IsMapped(deviceid, path) == mapped);
        }

        public string GetNetworkDrives()
        {
            return serializer.Serialize(Client.Drives.Select(d => new { letter = d.Letter, device = d.Device, path = d.Path }));
        }

        public string StartRSync(string deviceid, string deviceip, string share, string localpath, string cmd)
        {
            return LeafServiceUtils.Convert(Client.StartRSync(deviceid, share, localpath));
        }

        public string StopRSync(string deviceid, string deviceip, string share)
        {
            return LeafServiceUtils.Convert(Client.StopRSync(deviceid, share));
        }

        public string SuspendRSync(string deviceid, string deviceip, string share)
        {
            return LeafServiceUtils.Convert(Client.SuspendRSync(deviceid, share));
        }

        public string ResumeRSync(string deviceid, string deviceip, string share)
        {
            return LeafServiceUtils.Convert(Client.ResumeRSync(deviceid, share));
        }

        public string GetRSyncStatus(string deviceid, string deviceip, string share)
        {
            RSyncJob job = Client.GetRSync(deviceid, share);
            // Without a job the answer is {"state":"none","localpath":""}; otherwise it carries
            // the job's fields, e.g. {"state":"stopped","localpath":"/tmp/music"}.
            return serializer.Serialize(new { state = job == null ? "none" : job.State, localpath = job == null ? string.Empty : job.LocalPath });
        }
    }
}
