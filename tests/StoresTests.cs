/*
 * Tests the app's file-backed stores: call history, favorites, monitored lines, audio and video
 * codec lists, users, and zip extraction. Each store is a singleton that buffers its items in
 * memory. ClearBuffer drops that buffer, so an assert made after it can only pass if the data was
 * written to a file and read back. The constructor gives every test a new, empty data folder, and
 * each test clears the buffers before starting so nothing cached from an earlier folder leaks in.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Host;
using PortSip.AndroidSample;
using PortSIP;
using Tallelio.Shared;
using Xunit;

namespace Tallelio.Tests
{
    public class StoresTests
    {
        public StoresTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own folder under
            // the temp path.
            Device.DataDir = Path.Combine(Path.GetTempPath(), "stores-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void CallHistoryIsSavedReloadedRemovedAndCleared()
        {
            var history = CallHistoryManager.Instance;
            history.ClearBuffer();
            history.AddToHistory("201", new DateTime(2026, 1, 1), TimeSpan.FromSeconds(30), "Ana", CallStatus.OUTGOING, null);
            history.AddToHistory("202", new DateTime(2026, 1, 2), TimeSpan.Zero, "Bia", CallStatus.MISSED, null);

            history.ClearBuffer();
            // Items come back newest first, and the missed view keeps only the MISSED call.
            Assert.Equal(new[] { "202", "201" }, history.ItemsOrderedByDate.Select(i => i.Number));
            Assert.Equal("202", history.ItemsMissedOrderedByDate.Single().Number);

            // Removal takes an item as read from Items.
            history.Remove(history.Items.First(i => i.Number == "201"));
            history.ClearBuffer();
            Assert.Equal("202", history.Items.Single().Number);

            history.Clear();
            history.ClearBuffer();
            Assert.Empty(history.Items);
        }

        [Fact]
        public void FavoritesAndMonitoredLinesKeepSeparateFiles()
        {
            var favorites = FavoritesManager.Instance;
            var monitored = MonitorBlfManager.Instance;
            favorites.ClearBuffer();
            monitored.ClearBuffer();

            favorites.Save(new ContactShared { Name = "Ana", Numbers = { "201" } });
            // This contact equals the first one, so it replaces it rather than adding a second
            // entry; the reloaded item carries the new image.
            favorites.Save(new ContactShared { Name = "Ana", Numbers = { "201" }, Image = "ana.png" });
            monitored.Save("201");
            monitored.Save("202");

            favorites.ClearBuffer();
            monitored.ClearBuffer();
            Assert.Equal("ana.png", favorites.Items.Single().Image);
            Assert.Equal(new[] { "201", "202" }, monitored.Items);

            // Only the numbers in the given list remain.
            monitored.ClearNotListed(new System.Collections.Generic.List<string> { "202" });
            // A new instance equal by name and number is enough to remove the saved favorite.
            favorites.Remove(new ContactShared { Name = "Ana", Numbers = { "201" } });
            favorites.ClearBuffer();
            monitored.ClearBuffer();
            Assert.Empty(favorites.Items);
            Assert.Equal("202", monitored.Items.Single());
        }

        [Fact]
        public void EngineGetsTheEnabledCodecsInOrder()
        {
            var engine = new PortSipLib(null, null);
            var audio = AudioCodecsManager.Instance;
            audio.ClearBuffer();
            audio.CreateCodecs();
            // saved before any registration: no engine yet, nothing to set
            audio.SetEngine(null);
            // With no engine set, InitCodecs must complete without touching anything.
            audio.InitCodecs();
            audio.SetEngine(engine);
            audio.InitCodecs();
            // The created defaults enable G729, PCMA and PCMU in this order, while GSM, the last
            // item, stays disabled.
            Assert.Equal(new[] { AUDIOCODEC_TYPE.AUDIOCODEC_G729, AUDIOCODEC_TYPE.AUDIOCODEC_PCMA, AUDIOCODEC_TYPE.AUDIOCODEC_PCMU },
                engine.AudioCodecs);

            // GSM is enabled and moved to the front, then G729, now at index 1, is disabled.
            // Commit saves the new order, which the reload after ClearBuffer must keep.
            var gsm = audio.Items.Last();
            gsm.Enabled = true;
            audio.Items.Remove(gsm);
            audio.Items.Insert(0, gsm);
            audio.Items[1].Enabled = false;
            audio.Commit();
            audio.ClearBuffer();
            audio.InitCodecs();
            Assert.Equal(new[] { AUDIOCODEC_TYPE.AUDIOCODEC_GSM, AUDIOCODEC_TYPE.AUDIOCODEC_PCMA, AUDIOCODEC_TYPE.AUDIOCODEC_PCMU },
                engine.AudioCodecs);

            var video = VideoCodecsManager.Instance;
            video.ClearBuffer();
            video.CreateCodecs();
            // Disabling the first video codec leaves VP9 and H264, and H264 is registered with
            // payload type 117.
            video.Items[0].Enabled = false;
            video.SetEngine(engine);
            video.InitCodecs();
            Assert.Equal(new[] { VIDEOCODEC_TYPE.VIDEOCODEC_VP9, VIDEOCODEC_TYPE.VIDEOCODEC_H264 }, engine.VideoCodecs);
            Assert.Equal(117, engine.VideoPayloadTypes[VIDEOCODEC_TYPE.VIDEOCODEC_H264]);
        }

        [Fact]
        public void TheLastSavedUserIsTheOneSignedIn()
        {
            var users = UserManager.Instance;
            users.ClearBuffer();
            // Each call saves a user, and after a reload the last one saved is the signed-in user.
            users.AddNewUser("2001", "", "", "a", "", "127.0.0.1", "5060", "", "", "", "", "", "", "UDP");
            users.AddNewUser("2002", "", "", "b", "", "127.0.0.1", "5060", "", "", "", "", "", "", "UDP");
            users.ClearBuffer();
            Assert.Equal("2002", users.ItemUser.SIP_user);
            // After Logout, IsConnected reports false.
            users.Logout();
            Assert.False(users.IsConnected());
        }

        [Fact]
        public void ZipIsExtractedAndEntriesLeavingTheFolderAreRefused()
        {
            string zipPath = Path.Combine(Device.DataDir, "files.zip");
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // Entry names with '/' create subfolders, and "../evil.txt" points outside the
                // target folder.
                foreach (string name in new[] { "a.txt", "sub/b.txt", "../evil.txt" })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(name);
            }
            string target = Path.Combine(Device.DataDir, "out");

            // The whole extraction still reports success, although the entry leaving the folder is
            // not written where it points.
            Assert.True(ZipOpenHelper.OpenZip(zipPath, target));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("sub/b.txt", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(Device.DataDir, "evil.txt")));

            // A file that is not a zip archive makes OpenZip return false instead of throwing.
            File.WriteAllText(zipPath, "not a zip");
            Assert.False(ZipOpenHelper.OpenZip(zipPath, target));
        }
    }
}
