using NetFwTypeLib;
using System;

namespace FireManXP
    {
        class Program
        {
            /// <summary>
            /// Exit code 0 comes only after the rule is written; a null policy, a null rule object
            /// or any exception falls through to exit with -1.
            /// </summary>
            static void Main(string[] args)
            {
                try
                {
                    // The as cast yields null instead of throwing when the object lacks the
                    // interface, which the null check below relies on.
                    INetFwPolicy2 firewallPolicy = Microsoft.VisualBasic.Interaction.CreateObject("HNetCfg.FwPolicy2") as INetFwPolicy2;
                    if (firewallPolicy != null)
                    {
                        Boolean add = false;

                        Console.WriteLine("FireMan for Vista is running");
                        INetFwRule newRule = null;
                        try
                        {
                            // Item throws when no rule has this name, so the empty catch leaves
                            // newRule null for a missing rule.
                            newRule = firewallPolicy.Rules.Item("Sync for Lazy");
                        }
                        catch {}

                        if (newRule == null)
                        {
                          Console.WriteLine("Rule is not found");
                          newRule = Microsoft.VisualBasic.Interaction.CreateObject("HNetCfg.FWRule") as INetFwRule;
                          add = true;
                        }

                        else
                        {
                          Console.WriteLine("Rule is found!");
                        }

                        if (newRule != null)
                        {
                            // args[0] is the application path; with no arguments this indexing
                            // throws, the outer catch prints the message, and the exit code is -1.
                            Console.WriteLine("Adding/Updating a rule for " + args[0]);
                            newRule.Name = "Sync for Lazy";
                            newRule.Description = "Wirelessly and automatically synchronizes files on your computer to your iPhone/iPad";
                            newRule.ApplicationName = args[0];
                            newRule.Protocol = 0x100;
                            newRule.Enabled = true;
                            // The rule covers only the profiles active when this runs, so a
                            // profile that becomes active later is not included.
                            newRule.Profiles = firewallPolicy.CurrentProfileTypes;
                            newRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;

                            // add is set only when a new rule object was created, so Add
                            // runs just for that case; an existing rule is changed through its
                            // properties alone and is not added a second time.
                            if (add == true)
                            {
                              firewallPolicy.Rules.Add(newRule);
                            }

                            Console.WriteLine("The rule is added/updated");

                            // Exit ends the process here, so the -1 exit below is reached only on
                            // failure.
                            Environment.Exit(0); //success
                        }
                    }
                }
                catch (Exception ex)
                        {
                                Console.WriteLine("Error: " + ex.Message);
                        }

              Environment.Exit(-1); //fail
           }
        }
}
