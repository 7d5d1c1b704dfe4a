/*
 * Tests the SoftMgr singleton against real uninstall registry entries and temporary files. The
 * constructor writes two entries under the local machine hive: one with version and uninstall
 * values, and one with only a display name. Each entry's name carries a fresh GUID so that runs do
 * not collide, and Dispose removes both entries and the temp folder. The shortcut test clears the
 * static startPath before each search, because the result is read back from that shared field.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using MinGame.core.pc;
using Xunit;

namespace MinGame.Tests
{
    public class SoftMgrTests : IDisposable
    {
        const string UninstallPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        readonly string full = "MinGameTest Full " + Guid.NewGuid().ToString("N");
        readonly string bare = "MinGameTest Bare " + Guid.NewGuid().ToString("N");
        readonly string dir = Path.Combine(Path.GetTempPath(), "MinGameTest" + Guid.NewGuid().ToString("N"));

        public SoftMgrTests()
        {
            // Creating keys under LocalMachine needs write rights to that hive, so the tests must
            // run with enough privileges.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallPath + "\\" + full))
            {
                key.SetValue("DisplayName", full);
                key.SetValue("DisplayVersion", "2.5.1");
                key.SetValue("Version", 0x02050001, RegistryValueKind.DWord);
                key.SetValue("UninstallString", "uninst.exe /S");
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallPath + "\\" + bare))
            {
                key.SetValue("DisplayName", bare);
            }
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown when the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallPath + "\\" + full, false);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallPath + "\\" + bare, false);
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void IsInstallMatchesTheWholeDisplayName()
        {
            Assert.True(SoftMgr.getInstance().isInstall(full));
            // The first 16 characters are "MinGameTest Full", a strict prefix of the registered
            // name, so this checks that a partial name is not reported as installed.
            Assert.False(SoftMgr.getInstance().isInstall(full.Substring(0, 16)));
        }

        [Fact]
        public void AllSoftItemsReadsVersionAndUninstallStringWithDefaults()
        {
            var items = SoftMgr.getInstance().allSoftItems();
            SoftItem withValues = items.Single(i => i.name == full);
            Assert.Equal("2.5.1", withValues.version);
            Assert.Equal("uninst.exe /S", withValues.unistallPath);

            SoftItem withoutValues = items.Single(i => i.name == bare);
            // The bare entry has no DisplayVersion or UninstallString, so these placeholder
            // strings are the defaults allSoftItems fills in.
            Assert.Equal("--", withoutValues.version);
            Assert.Equal("-|-", withoutValues.unistallPath);
        }

        [Fact]
        public void FindLnkFilesSearchesSubfoldersAndLeavesNullWithoutMatch()
        {
            string sub = Path.Combine(dir, "Games", "MinGame");
            Directory.CreateDirectory(sub);
            string lnk = Path.Combine(sub, "Game.lnk");
            File.WriteAllText(lnk, "");
            // Other.lnk sits at the top level, so a match proves the search descends into
            // Games/MinGame and picks only the requested name.
            File.WriteAllText(Path.Combine(dir, "Other.lnk"), "");

            SoftMgr.startPath = null;
            SoftMgr.getInstance().FindLnkFiles(dir, Path.DirectorySeparatorChar + "Game.lnk");
            Assert.Equal(lnk, SoftMgr.startPath);

            SoftMgr.startPath = null;
            SoftMgr.getInstance().FindLnkFiles(dir, Path.DirectorySeparatorChar + "Missing.lnk");
            Assert.Null(SoftMgr.startPath);
        }

        [Fact]
        public void MacAddressIsDashSeparated()
        {
            // Expects six uppercase two-digit hex groups joined by dashes, for example
            // 00-1A-2B-3C-4D-5E.
            Assert.Matches(new Regex("^[0-9A-F]{2}(-[0-9A-F]{2}){5}$"), SoftMgr.getInstance().getMacAddress());
        }
    }
}
