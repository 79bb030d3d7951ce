// Stand-in for the DalvaViaRemote remote-access client, a program that can't be had here.
// It keeps its state in memory and reads the accounts and their devices from accounts.txt beside it:
// one account a line, "user password deviceid=ip ...", '#' starts a comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalvaViaRemote
{
    public class Drive
    {
        public string Letter;
        public string Device;
        public string Path;
    }

    public class RSyncJob
    {
        public string State;
        public string LocalPath;
    }

    public class RemoteClient
    {
        private Dictionary<string, string> passwords = new Dictionary<string, string>();
        private Dictionary<string, Dictionary<string, string>> devices = new Dictionary<string, Dictionary<string, string>>();
        private HashSet<string> connected = new HashSet<string>();
        private HashSet<string> opened = new HashSet<string>();
        private List<Drive> drives = new List<Drive>();
        private Dictionary<string, RSyncJob> jobs = new Dictionary<string, RSyncJob>();

        public string LoggedInUser { get; private set; }

        public void Start()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(RemoteClient).Assembly.Location), "accounts.txt");
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || parts[0].StartsWith("#"))
                    continue;
                passwords[parts[0]] = parts[1];
                devices[parts[0]] = parts.Skip(2).Select(p => p.Split('=')).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
            }
        }

        public void Stop()
        {
            LogOut();
        }

        public bool LogIn(string user, string password)
        {
            if (user == null || !passwords.ContainsKey(user) || passwords[user] != password)
                return false;
            LogOut();
            LoggedInUser = user;
            return true;
        }

        public bool LogOut()
        {
            connected.Clear();
            opened.Clear();
            drives.Clear();
            jobs.Clear();
            LoggedInUser = null;
            return true;
        }

        public Dictionary<string, string> Devices
        {
            get { return LoggedInUser == null ? new Dictionary<string, string>() : devices[LoggedInUser]; }
        }

        public bool Connect(string device)
        {
            return device != null && Devices.ContainsKey(device) && connected.Add(device);
        }

        public bool Disconnect(string device)
        {
            opened.RemoveWhere(s => s.StartsWith(device + "|"));
            drives.RemoveAll(d => d.Device == device);
            return device != null && connected.Remove(device);
        }

        public bool IsConnected(string device)
        {
            return device != null && connected.Contains(device);
        }

        public string GetIp(string device)
        {
            return IsConnected(device) ? Devices[device] : string.Empty;
        }

        public bool Open(string device, string path)
        {
            return IsConnected(device) && !string.IsNullOrEmpty(path) && opened.Add(device + "|" + path);
        }

        public bool IsOpened(string device, string path)
        {
            return opened.Contains(device + "|" + path);
        }

        public List<Drive> Drives
        {
            get { return drives; }
        }

        public string MapNetworkDrive(string device, string path)
        {
            if (!IsConnected(device) || string.IsNullOrEmpty(path) || IsMapped(device, path))
                return null;
            for (char letter = 'D'; letter <= 'Z'; letter++)
                if (!drives.Any(d => d.Letter == letter + ":"))
                {
                    drives.Add(new Drive { Letter = letter + ":", Device = device, Path = path });
                    return letter + ":";
                }
            return null;
        }

        public bool UnMapNetworkDrive(string device, string path)
        {
            return drives.RemoveAll(d => d.Device == device && d.Path == path) > 0;
        }

        public bool IsMapped(string device, string path)
        {
            return drives.Any(d => d.Device == device && d.Path == path);
        }

        public bool StartRSync(string device, string share, string localPath)
        {
            RSyncJob job = GetRSync(device, share);
            if (!IsConnected(device) || string.IsNullOrEmpty(share) || (job != null && job.State != "stopped"))
                return false;
            jobs[device + "|" + share] = new RSyncJob { State = "running", LocalPath = localPath ?? string.Empty };
            return true;
        }

        public bool SuspendRSync(string device, string share)
        {
            return Move(device, share, "running", "suspended");
        }

        public bool ResumeRSync(string device, string share)
        {
            return Move(device, share, "suspended", "running");
        }

        public bool StopRSync(string device, string share)
        {
            return Move(device, share, "running", "stopped") || Move(device, share, "suspended", "stopped");
        }

        public RSyncJob GetRSync(string device, string share)
        {
            RSyncJob job;
            return jobs.TryGetValue(device + "|" + share, out job) ? job : null;
        }

        private bool Move(string device, string share, string from, string to)
        {
            RSyncJob job = GetRSync(device, share);
            if (job == null || job.State != from)
                return false;
            job.State = to;
            return true;
        }
    }
}
