/*
 * Reads facts about the local Windows machine: the current user, drive space, OS version,
 * installed programs from the machine-wide Uninstall registry key, a shortcut found by name, and a
 * network adapter's MAC address. SoftMgr is used through one shared instance created on first use.
 * FindLnkFiles reports its result through the static startPath instead of a return value. The
 * registry readers open the Uninstall key read-only and close each subkey after reading it, and
 * errors are printed, giving false or a partial list.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Principal;

namespace MinGame.core.pc
{

    /// <summary>
    /// Fields come from one Uninstall registry subkey; a missing value is filled with "--" ("-|-" for
    /// the uninstall path).
    /// </summary>
    class SoftItem
    {

        /// <summary>
        /// Neither constructor sets this, so it stays 0 unless it is assigned somewhere else.
        /// </summary>
        public int id;
        public string name;
        public string version;
        public string installPath;

        /// <summary>
        /// The name of the Uninstall subkey this item came from, which is separate from the display
        /// name.
        /// </summary>
        public string subKeyName;

        public string unistallPath;


        public SoftItem()
        {
        }

        public SoftItem(string subKeyName ,string name, string version, string installPath,string unistallPath)
        {
            this.subKeyName = subKeyName;
            this.name = name;
            this.version = version;
            this.installPath = installPath;
            this.unistallPath = unistallPath;
        }
        public override string ToString()
        {
            return $"Name: {name}, subKeyName: {subKeyName} ,Version: {version}, Install Path: {installPath}, Uninstall Path: {unistallPath}";
        }
    }

    class SoftMgr
    {
        static public SoftMgr instance ;

        /// <summary>
        /// FindLnkFiles sets this to a matching shortcut path. It is left unchanged when nothing
        /// matches, so a value from an earlier search can remain.
        /// </summary>
        static public string startPath; 

        public SoftMgr() { }

         static public SoftMgr getInstance()
        {
            if (instance== null)
            {
                instance = new SoftMgr();
            }
            return instance;
        }

        public string getUserName()
        {
            WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
            string username = currentUser.Name;

            // WindowsIdentity.Name includes the domain name, so we need to strip it off if it exists
            username = username.Split('\\')[1];
            return username;
        }

        public void getDriveSpace()
        {
            DriveInfo drive = new DriveInfo("C");
            long availableSpace = drive.AvailableFreeSpace;
            // Integer division by 1024^3 truncates to whole units, so 52,000,000,000 bytes prints
            // 48 GB.
            Console.WriteLine($"C: 可用空间: {availableSpace / (1024 * 1024 * 1024)} GB");

            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo drive1 in allDrives)
            {
                // Drives that are not ready are skipped, and only the names of the rest are
                // printed.
                if (drive1.IsReady)
                {
                    Console.WriteLine(drive1.Name);
                }
            }
        }

        /// <summary>
        /// Only prints the platform, the major and minor numbers, the full version and the version
        /// string, and returns nothing.
        /// </summary>
        public void getSysVersion()
        {
            // 获取操作系统版本信息
            var osVersion = Environment.OSVersion.Version;
            string versionInfo = Environment.OSVersion.Platform.ToString();
            Console.WriteLine("Environment.OSVersion.Platform.ToString(): " + versionInfo);

            Console.WriteLine("主版本号: " + osVersion.Major.ToString());
            Console.WriteLine("次版本号: " + osVersion.Minor.ToString());
            Console.WriteLine("完整版本号: " + osVersion.ToString());

            var osVersionInfo = Environment.OSVersion.VersionString;  
            Console.WriteLine("操作系统版本: " + osVersionInfo);
        }

        /// <summary>
        /// Compares each DisplayName to name with an exact, case-sensitive Equals, and a subkey
        /// without one compares as "--". Returns true at the first match, and false when nothing
        /// matches or the key can't be read.
        /// </summary>
        public bool isInstall(string name)
        {
            try
            {
                RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", false);
                string[] subKeyNames = uninstallKey.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName);
                    if (subKey != null )
                    {
                        string displayName = subKey.GetValue("DisplayName", "--").ToString();
                        // The subkey is closed before the comparison, so an early return leaves
                        // only the parent key open, which is closed next.
                        subKey.Close();

                        if (displayName .Equals(name))
                        {
                            uninstallKey.Close();
                            return true;

                        }
                   
                    }
                }
                uninstallKey.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Makes one SoftItem per subkey that opens, in GetSubKeyNames order, including entries
        /// that have no DisplayName. If an exception occurs, the walk stops and the items gathered
        /// so far are returned.
        /// </summary>
        public List<SoftItem> allSoftItems()
        {
            List<SoftItem> list = new List<SoftItem>();
            try
            {
                RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", false);
                string[] subKeyNames = uninstallKey.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        string displayName = subKey.GetValue("DisplayName", "--").ToString();

                        string installLocation = subKey.GetValue("InstallLocation", "--").ToString();
                        string version = subKey.GetValue("DisplayVersion", "--").ToString();
                        // A missing uninstall string is filled with "-|-", while the other missing
                        // fields get "--".
                        string unistallPath = subKey.GetValue("UninstallString", "-|-").ToString();
                        subKey.Close();
                        SoftItem softItem = new SoftItem(subKeyName, displayName, version, installLocation, unistallPath);

                        list.Add(softItem);
                    }
                }
                uninstallKey.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return list;
        }

        public string testFun()
        {
            
            
            return "testFun";
        }

        /// <summary>
        /// Searches depth-first, checking the shortcuts in a folder before any of its subfolders. A
        /// match ends only the current level, so the parent's loop keeps going through sibling
        /// folders and a later match can overwrite startPath.
        /// </summary>
        public void FindLnkFiles(string folderPath,string sname)
        {
            try
            {
                // 获取当前文件夹中的所有 .lnk 文件
                var files = Directory.GetFiles(folderPath, "*.lnk");

                foreach (var file in files)
                {
                    Console.WriteLine(file );
                    // Matches sname anywhere in the full path, not just the file name, using the
                    // culture-sensitive IndexOf. An empty sname matches the first shortcut found.
                    if (file.IndexOf(sname) >= 0)
                    {
                        startPath = file;
                        Console.WriteLine("找到了");
                        return;
                    }
                }
                // 递归查找子文件夹中的 .lnk 文件
                var subdirectories = Directory.GetDirectories(folderPath);
                
                foreach (var subdirectory in subdirectories)
                {
                    FindLnkFiles(subdirectory,sname);
                }
            }
            catch (Exception ex)
            {
                // An unreadable folder stops the search only at this level, and the caller's loop
                // goes on with the remaining subfolders.
                Console.WriteLine($"Error: {ex.Message}");
            }
        }
        /// <summary>
        /// Returns the first Ethernet or Wi-Fi adapter in enumeration order, whether or not it is
        /// up, as hyphenated hex such as 00-1A-2B-3C-4D-5E. It returns "" when there is no such
        /// adapter and "null" after an exception.
        /// </summary>
        public string getMacAddress()
        {
            try
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in interfaces)
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        PhysicalAddress address = nic.GetPhysicalAddress();
                        byte[] bytes = address.GetAddressBytes();
                        string macAddress = BitConverter.ToString(bytes);
                        Console.WriteLine("Interface: " + nic.Name + ", MAC Address: " + macAddress);
                        return macAddress;
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
           
            }
            return "null";
        }
    }
}
