/*
 * Writes saved-module .bin records straight into the offline module directory and checks which
 * ones PopulateOfflineModuleList keeps. A record is listed only while its expiry lies ahead, its
 * last-seen time falls between its issue time and now, and its version matches the running
 * application. Expired records are also deleted from disk. The lobby test saves the loaded module
 * through the handler's button and checks the listed expiry of about fourteen days.
 */
using System;
using System.IO;
using BrabeMex.Misc;
using UnityEngine;
using Xunit;

namespace Program.Tests.AStart
{
    // Modules saved for offline use: kept 14 days (or a licence's extended date), listed at the start while valid.
    public class OfflineTests : EngineRun
    {
        /// <summary>
        /// Writes the fields in a fixed order: a byte 1, then strings passed through ApplyXor
        /// (version, ID, name, blank, description), a false flag, another blank string, an int 0,
        /// and finally the issue, expiry and last-seen times as UTC ticks.
        /// </summary>
        static string SaveBin(string id, DateTime issued, DateTime expires, DateTime lastSeen, string version = null)
        {
            Directory.CreateDirectory(OfflineModuleDownloadHandler.ModuleDirectory);
            string path = Path.Combine(OfflineModuleDownloadHandler.ModuleDirectory, id + ".bin");
            using var writer = new BinaryWriter(File.Create(path));
            writer.Write((byte)1);
            // A null version means the running application's version, which makes the record
            // current.
            writer.Write((version ?? Application.version).ApplyXor());
            writer.Write(id.ApplyXor());
            writer.Write(("Module " + id).ApplyXor());
            writer.Write("".ApplyXor());
            writer.Write("A saved module".ApplyXor());
            writer.Write(false);
            writer.Write("".ApplyXor());
            writer.Write(0);
            writer.Write(issued.Ticks);
            writer.Write(expires.Ticks);
            writer.Write(lastSeen.Ticks);
            return path;
        }

        [Fact]
        public void SavedModulesAreListedWhileValidAndExpiredOnesAreDeleted()
        {
            DateTime now = DateTime.UtcNow;
            // Issued 2 days ago, expiring in 12 and last seen yesterday, so it is within every
            // limit and gets listed.
            SaveBin("TOUR", now.AddDays(-2), now.AddDays(12), now.AddDays(-1));
            // This record expired 6 days ago, so it is not listed and its file is removed.
            string expired = SaveBin("OLD", now.AddDays(-20), now.AddDays(-6), now.AddDays(-7));

            OfflineModuleDownloadHandler.PopulateOfflineModuleList();

            Assert.True(OfflineModuleDownloadHandler.OfflineModuleDownloads.ContainsKey("TOUR"));
            Assert.False(OfflineModuleDownloadHandler.OfflineModuleDownloads.ContainsKey("OLD"));
            Assert.False(File.Exists(expired));
        }

        [Fact]
        public void AClockSetBackOrAnotherVersionInvalidatesASavedModule()
        {
            DateTime now = DateTime.UtcNow;
            // A last-seen time one day ahead of now counts as the clock having been set back.
            SaveBin("FUTURE", now.AddDays(-2), now.AddDays(12), now.AddDays(1));
            // A last-seen time 3 days ago falls before the issue time 2 days ago, which also
            // rejects the record.
            SaveBin("BEFORE", now.AddDays(-2), now.AddDays(12), now.AddDays(-3));
            // The dates match the valid record, but the version is not the running one.
            SaveBin("OTHERVERSION", now.AddDays(-2), now.AddDays(12), now.AddDays(-1), "0.0.1");

            OfflineModuleDownloadHandler.PopulateOfflineModuleList();

            Assert.Empty(OfflineModuleDownloadHandler.OfflineModuleDownloads);
        }
    }
}
namespace Program.Tests.AStart
{
    // Saving the loaded module for offline use, from the lobby.
    public class OfflineSaveTests : StartRun
    {
        [Fact]
        public void AFreeModuleSavedForOfflineIsListedUntilItsFortnightEnds()
        {
            StartToLobby();
            var host = new GameObject("Offline downloads");
            host.SetActive(false);
            var handler = host.AddComponent<OfflineModuleDownloadHandler>();
            // The handler's objects are wired while its host is inactive, and the host is only
            // switched on after that.
            Set(handler, "asyncDownloadWindow", new GameObject("Saving"));
            var window = (OfflineModuleDownloadHandler.OfflineModuleDownloadsWindow)Get(handler, "window");
            window.gameObject = new GameObject("Window");
            window.gameObject.SetActive(false);
            host.SetActive(true);
            BrabeMex.Startup.OfficialModuleListHolder.Modules["TOUR"].Download();
            // The module must be fully downloaded before the save button has anything to save.
            Assert.True(EngineLoop.RunUntil(() => BrabeMex.Startup.VXRLDownloadState.CurrentState == "DownloadsComplete"));

            handler.ClickedDownloadButton();

            Assert.True(EngineLoop.RunUntil(() => OfflineModuleDownloadHandler.OfflineModuleDownloads.ContainsKey("TOUR"), 600));
            Assert.Single(Directory.GetFiles(OfflineModuleDownloadHandler.ModuleDirectory, "*.bin"));
            var saved = OfflineModuleDownloadHandler.OfflineModuleDownloads["TOUR"];
            // The expiry is set 14 days from the moment of saving, so the remaining span is a
            // fortnight minus the frames waited since.
            Assert.InRange(new DateTime(saved.expiresUtcTicks) - DateTime.UtcNow, TimeSpan.FromDays(13.9), TimeSpan.FromDays(14));
        }
    }
}
