// Stand-in for NetFwTypeLib, Windows' COM type library for its firewall (hnetcfg.dll /
// FirewallAPI.dll), and for the Windows Firewall behind it, which this machine lacks.
// Only the members that the two programs call. The entries are kept in firewall.xml in the
// current directory: read at first use, written back when the process exits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace NetFwTypeLib
{
    /// <summary>
    /// Only ALLOW is defined here; the real enum also has NET_FW_ACTION_BLOCK (0) and
    /// NET_FW_ACTION_MAX.
    /// </summary>
    public enum NET_FW_ACTION_ { NET_FW_ACTION_ALLOW = 1 }
    public enum NET_FW_SCOPE_ { NET_FW_SCOPE_LOCAL_SUBNET = 1 }
    public enum NET_FW_IP_VERSION_ { NET_FW_IP_VERSION_ANY = 2 }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        string ApplicationName { get; set; }
        int Protocol { get; set; }
        bool Enabled { get; set; }
        int Profiles { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    public interface INetFwRules
    {
        INetFwRule Item(string name);
        void Add(INetFwRule rule);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
        int CurrentProfileTypes { get; }
    }

    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        bool Enabled { get; set; }
        string ProcessImageFileName { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        NET_FW_IP_VERSION_ IpVersion { get; set; }
    }

    public interface INetFwAuthorizedApplications
    {
        INetFwAuthorizedApplication Item(string imageFileName);
        void Add(INetFwAuthorizedApplication app);
    }

    public interface INetFwProfile
    {
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    /// <summary>The stored entries of the firewall.</summary>
    public class Firewall
    {
        const string FileName = "firewall.xml";
        static Firewall stored;

        public List<FwRule> Rules = new List<FwRule>();
        public List<FwAuthorizedApplication> Applications = new List<FwAuthorizedApplication>();

        public static Firewall Stored
        {
            get
            {
                if (stored == null)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Firewall));
                    if (File.Exists(FileName))
                        using (Stream file = File.OpenRead(FileName))
                            stored = (Firewall)serializer.Deserialize(file);
                    else
                        stored = new Firewall();
                    // Entries reach firewall.xml only when the process exits normally, and are
                    // lost if it is killed; the real firewall applies each Add at once.
                    AppDomain.CurrentDomain.ProcessExit += delegate
                    {
                        using (Stream file = File.Create(FileName))
                            serializer.Serialize(file, stored);
                    };
                }
                return stored;
            }
        }
    }

    [ProgId("HNetCfg.FWRule")]
    public class FwRule : INetFwRule
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ApplicationName { get; set; }
        public int Protocol { get; set; }
        public bool Enabled { get; set; }
        public int Profiles { get; set; }
        public NET_FW_ACTION_ Action { get; set; }
    }

    /// <summary>The firewall's policy, which also serves as its collection of rules.</summary>
    [ProgId("HNetCfg.FwPolicy2")]
    public class FwPolicy2 : INetFwPolicy2, INetFwRules
    {
        // NET_FW_PROFILE2_PRIVATE: the profile that is active on the stand-in machine.
        const int PrivateProfile = 2;

        public INetFwRules Rules { get { return this; } }

        /// <summary>
        /// Always 2 here, unlike Windows, which reports the bitmask of the profiles active at that
        /// moment.
        /// </summary>
        public int CurrentProfileTypes { get { return PrivateProfile; } }

        public INetFwRule Item(string name)
        {
            FwRule rule = Firewall.Stored.Rules.Find(r => r.Name == name);
            if (rule == null)
                throw new FileNotFoundException("No rule is named " + name);
            return rule;
        }

        public void Add(INetFwRule rule)
        {
            Firewall.Stored.Rules.Add((FwRule)rule);
        }
    }

    [ProgId("HNetCfg.FwAuthorizedApplication")]
    public class FwAuthorizedApplication : INetFwAuthorizedApplication
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public string ProcessImageFileName { get; set; }
        public NET_FW_SCOPE_ Scope { get; set; }
        public NET_FW_IP_VERSION_ IpVersion { get; set; }
    }

    /// <summary>The firewall's manager, which also serves as its local policy, the current profile
    /// and that profile's collection of authorized applications.</summary>
    [ProgId("HNetCfg.FwMgr")]
    public class FwMgr : INetFwMgr, INetFwPolicy, INetFwProfile, INetFwAuthorizedApplications
    {
        public INetFwPolicy LocalPolicy { get { return this; } }

        public INetFwProfile CurrentProfile { get { return this; } }

        public INetFwAuthorizedApplications AuthorizedApplications { get { return this; } }

        public INetFwAuthorizedApplication Item(string imageFileName)
        {
            FwAuthorizedApplication app = Firewall.Stored.Applications.Find(a => a.ProcessImageFileName == imageFileName);
            if (app == null)
                throw new FileNotFoundException("No application is authorized for " + imageFileName);
            return app;
        }

        public void Add(INetFwAuthorizedApplication app)
        {
            Firewall.Stored.Applications.Add((FwAuthorizedApplication)app);
        }
    }
}
