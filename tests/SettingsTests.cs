/*
 * Checks that Settings saves to the JSON file at its path: a second instance opened on the same
 * file reads back the values the first one wrote, including its device id, and a value that was
 * never set stays null.
 */
using System;
using System.IO;
using SettingsLib;
using Xunit;

namespace CynoLiaTests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsWrittenByOneAreReadBackByAnotherOnTheSameFile()
        {
            // A new temporary folder means the file does not exist before the first instance
            // writes it.
            var path = Path.Combine(Directory.CreateTempSubdirectory("settings").FullName, "settings.json");
            var written = new Settings(path) { IsProvisioned = true, PhoneNumber = "612345678", LatestMessageServerTime = new DateTime(2026, 12, 11) };
            // The device id is read from the first instance and must come back unchanged from the
            // second one.
            var deviceId = written.DeviceId;

            var read = new Settings(path);
            Assert.True(read.IsProvisioned);
            Assert.Equal("612345678", read.PhoneNumber);
            Assert.Equal(new DateTime(2026, 12, 11), read.LatestMessageServerTime);
            Assert.Equal(deviceId, read.DeviceId);
            // The access token was never set, so it reads back as null.
            Assert.Null(read.AccessToken);
        }
    }
}
