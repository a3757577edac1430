/*
 * Adds or updates a Windows Firewall authorized-application entry for the executable path given as
 * the first argument, using the COM firewall manager. It looks the path up in the current
 * profile's list and creates a new entry if none is found. It then sets the entry's fields and
 * adds it to the list only when it is new. The exit code is 0 on success and -1 otherwise.
 */
using System;

namespace FireManXP
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                NetFwTypeLib.INetFwMgr manager = Microsoft.VisualBasic.Interaction.CreateObject(
                  "HNetCfg.FwMgr") as NetFwTypeLib.INetFwMgr;
                if (manager != null)
                {
                    bool add = false;
                    Console.WriteLine("FireMan for XP is running");
                    NetFwTypeLib.INetFwAuthorizedApplication app = null;
                    try
                    {
                        // Item throws when no entry matches; the empty catch turns that into null.
                        // A missing argument also lands here, and reading it again below then
                        // fails into the outer catch.
                        app = manager.LocalPolicy.CurrentProfile.AuthorizedApplications.Item(args[0]);
                    }
                    catch
                    {
                    }
                    if (app == null)
                    {
                        Console.WriteLine("Rule is not found");
                        app = Microsoft.VisualBasic.Interaction.CreateObject(
                          "HNetCfg.FwAuthorizedApplication") as NetFwTypeLib.INetFwAuthorizedApplication;
                        // The flag records that the entry is new, so it is added only once.
                        add = true;
                    }
                    else
                    {
                        Console.WriteLine("Rule is found!");
                    }
                    if (app != null)
                    {
                        Console.WriteLine("Adding/Updating a rule for " + args[0]);
                        app.Name = "Sync for Lazy";
                        app.Enabled = true;
                        app.ProcessImageFileName = args[0];
                        app.Scope = NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_LOCAL_SUBNET;
                        app.IpVersion = NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
                        // A found entry is changed through its own properties, so only a new one
                        // needs Add.
                        if (add)
                        {
                            manager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(app);
                        }
                        Console.WriteLine("The rule is added/updated");
                        // Exiting here skips the -1 exit below.
                        System.Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:" + ex.Message);
            }
            // This is reached when the manager or the entry could not be created, or when an
            // exception was caught.
            System.Environment.Exit(-1);
        }
    }
}
