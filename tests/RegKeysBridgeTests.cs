/*
 * Runs regKeysBridge.exe as a separate mono process and plays the app's side of the channel over
 * its redirected standard streams, one line per message with key=value entries joined by ';'. Each
 * test writes what it needs under a current-user registry key, and Dispose deletes that whole key
 * tree afterwards, so no test sees another's values. Parallel runs are turned off for the whole
 * assembly because the tests share that key and the driver's static fields.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HDDFreeFallProtection.Tests
{
    /// <summary>
    /// Runs regKeysBridge.exe under mono as the app launches it, with settings in Mono's registry.
    /// </summary>
    public class RegKeysBridgeTests : IDisposable
    {
        const string SettingsKey = "SOFTWARE\\DalbeRio\\FFP";

        public void Dispose()
        {
            // False means no exception if the key is absent, as in the second test, which never
            // creates it.
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
        }

        static Process StartHelper()
        {
            string helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "regKeysBridge.exe");
            // The quotes keep a path with spaces as one argument, and both streams are redirected
            // so the test can send requests and read replies.
            return Process.Start(new ProcessStartInfo("mono", "\"" + helper + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
        }

        [Fact]
        public void RunRegKeysQuery_AnswersTheSixSettings_WithDefaultsForBadOnes_ThenExits()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                // Only five of the six values are written. ThresMEDIUM_mg is left out so that its
                // default has to appear in the reply.
                key.SetValue("THRESLOW_MG", "150");
                key.SetValue("THRESHIGH_MG", "abc");
                key.SetValue("DURLOW_MS", "70000");
                key.SetValue("DURMEDIUM_MS", "20");
                key.SetValue("DURHIGH_MS", "8");
            }

            using (Process helper = StartHelper())
            {
                helper.StandardInput.WriteLine("request=RunRegKeysQuery");
                helper.StandardInput.Flush();

                // 150, 20 and 8 come back as stored. The missing MEDIUM threshold becomes 290, the
                // non-numeric "abc" becomes 380, and 70000 for DurLOW_ms is answered with 40.
                Assert.Equal("ThresLOW_mg=150;ThresMEDIUM_mg=290;ThresHIGH_mg=380;DurLOW_ms=40;DurMEDIUM_ms=20;DurHIGH_ms=8",
                             helper.StandardOutput.ReadLine());
                // After this one reply the helper exits by itself with code 0 and writes nothing
                // more.
                Assert.True(helper.WaitForExit(10000));
                Assert.Equal(0, helper.ExitCode);
                Assert.Equal("", helper.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void OtherRequest_GetsNoReply_AndClosingTheServiceEndsTheHelper()
        {
            using (Process helper = StartHelper())
            {
                helper.StandardInput.WriteLine("request=Other");
                helper.StandardInput.WriteLine("other=RunRegKeysQuery;request=RunRegKeysQuery");
                helper.StandardInput.Flush();
                // Waiting 1.5 s without an exit shows that neither line ends the helper. The empty
                // output read at the end shows that neither gets a reply, including the line whose
                // request entry comes second.
                Assert.False(helper.WaitForExit(1500));

                // End of input raises ServiceClosed on the channel, and only then does the helper
                // exit.
                helper.StandardInput.Close();
                Assert.True(helper.WaitForExit(10000));
                Assert.Equal(0, helper.ExitCode);
                Assert.Equal("", helper.StandardOutput.ReadToEnd());
            }
        }
    }
}
