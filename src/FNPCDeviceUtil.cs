/*
 * Looks up a MAC address, but only when running as the Windows editor or player; every other
 * platform gets an empty string. GetMacAddr tries the network interface list first. If that gives
 * nothing, it falls back to scanning command output line by line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine;

namespace CYRARIX
{
    public class FNPCDeviceUtil
    { 

        private static bool isWindows()
        {
            return Application.platform == RuntimePlatform.WindowsEditor
                || Application.platform == RuntimePlatform.WindowsPlayer;
        }

        public static string GetMacAddr()
        {
            string macAddr = "";
            if (isWindows())
            {
                macAddr = GetMacByNetworkInterface();
                // The fallback runs only when FNPCUtil.IsEmpty reports the interface result as
                // empty.
                if (FNPCUtil.IsEmpty(macAddr))
                {
                    macAddr = GetMacByIpConfig();
                }
            }
            else if (FNPCUtil.IsEmpty(macAddr))
            {
                macAddr = "";
            }
            return macAddr;
        }
 
        public static string GetMacByIpConfig()
        {
            List<string> addrList = new List<string>();
            if (isWindows())
            {
                // Output is split on newline characters with empty entries dropped, and each line
                // is trimmed before matching.
                foreach (var line in FNPCUtil.RunCmd("").Split(System.Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        if (line.StartsWith(""))
                        {
                            addrList.Add(line.Substring(36));
                        }
                        else if (line.StartsWith(FNPCDD.DD("jRH1OrPhb8Yhb8d")) && line.Length > 36 && line.Substring(36).Contains(FNPCDD.DD("3lk")))
                        {
                            addrList.Clear();
                            continue;
                        }
                        else if (addrList.Count > 0 && line.StartsWith(FNPCDD.DD("1VJCAKhB5z")) && line.Contains(FNPCDD.DD("jtHQyV9hYn")))
                        {
                            return addrList.Last();
                        }
                    }
                }
            }
            // If no line ends the scan early, the first collected address is returned, or null
            // when none was collected, which GetMacAddr passes on.
            return addrList.FirstOrDefault();
        }
 
        /// <summary>
        /// Collects the physical address of every interface in enumeration order and returns the
        /// first non-empty one. PhysicalAddress.ToString gives hex digits without separators, so an
        /// adapter without an address yields "" and is skipped.
        /// </summary>
        public static string GetMacByNetworkInterface()
        {
            List<string> addrList = new List<string>();
            if (isWindows())
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    addrList.Add(nic.GetPhysicalAddress().ToString());
                }
                foreach (string addr in addrList)
                {
                    if (!FNPCUtil.IsEmpty(addr))
                    {
                        return addr;
                    }
                }
            }
            return "";
        }
    }

}
