/*
 * xUnit tests for launcher rules: JSON key lookup by mode, download-task MD5 and retry checks, zip
 * extraction with progress callbacks, and the timer queue. Several tests start with Device.New,
 * and the JSON test reads Device.Log to see which steps were reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.Comlib.Tools;
using Assets.Plugins.Scripts.DownUpdate;
using LitJson;
using Xunit;

namespace Launcher.Tests
{
    public class RuleTests
    {
        [Fact]
        public void JsonUtil_AMissingRequiredKeyIsReportedAnOptionalOneGivesEmpty()
        {
            Device.New();
            Device.LoadSettings();
            // The single UpdateList element carries url, sign and size, so index 2 of element 0 is
            // the size, read back as "12".
            JsonData json = JsonMapper.ToObject("{\"code\":302,\"UpdateList\":[{\"url\":\"u\",\"sign\":\"s\",\"size\":12}]}");
            Assert.Equal("302", JsonUtil.GetJsonString(json, "code", JsonUtil.jsonNotNull));
            Assert.Equal("12", JsonUtil.GetJsonDataByArr(json, "UpdateList", 0)[2].ToString());
            Assert.Equal("", JsonUtil.GetJsonString(json, "srcIp", JsonUtil.jsonOption));

            // With no mode argument a missing key still yields an empty string, but unlike
            // jsonOption the test expects it to be reported as step 3102.
            Assert.Equal("", JsonUtil.GetJsonString(json, "newPacket"));
            Device.RunUntil(() => Device.Log.Contains("\"step\":\"3102\""));
            // Exactly one 3102 entry must appear in the log, even though several lookups ran.
            Assert.Single(Regex.Matches(Device.Log, "\"step\":\"3102\""));
        }

        [Fact]
        public void DownTask_ChecksTheMd5AndCountsItsTries()
        {
            string file = Path.Combine(Device.NewDir(), "p_1.zip");
            File.WriteAllText(file, "patch");
            // Convert.ToHexString gives upper-case hex, so the check must accept that form.
            Assert.True(new DownTask { fileName = file, md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("patch"))) }.DownCompleteCheckMd5());
            Assert.True(new DownTask { fileName = file, md5 = "" }.DownCompleteCheckMd5());
            Assert.False(new DownTask { fileName = file, md5 = new string('0', 32) }.DownCompleteCheckMd5());

            DownTask task = new DownTask();
            // Three tries are allowed; after three ReduceTryTimes calls the check fails until
            // ResetTryTimes restores the count.
            for (int i = 0; i < 3; i++)
            {
                Assert.True(task.IsCheckTryTimesOk());
                task.ReduceTryTimes();
            }
            Assert.False(task.IsCheckTryTimesOk());
            task.ResetTryTimes();
            Assert.True(task.IsCheckTryTimesOk());
        }

        [Fact]
        public void Zip_UnZipWritesEveryFileAndReportsProgress()
        {
            string dir = Device.NewDir();
            string zip = Device.MakeZip(Path.Combine(dir, "res_2.zip"), "2", 0, "a.txt", "ui/b.txt");
            List<string> progress = new List<string>();
            List<string> files = null;
            Zip.UnZip(zip, Path.Combine(dir, "out"), (total, num) => progress.Add(num + "/" + total), list => files = list);

            // The callback gets (total, num), called once per extracted file, in order.
            Assert.Equal(new[] { "1/2", "2/2" }, progress);
            Assert.Equal(new[] { "a.txt", "ui/b.txt" }, files);
            // The nested entry's folder must be created under out.
            Assert.Equal("ui/b.txt 2", File.ReadAllText(Path.Combine(dir, "out", "ui", "b.txt")));
        }

        [Fact]
        public void EventQueue_FiresOnceRepeatsAndForgetsDeletedTimers()
        {
            Device.New();
            int once = 0, repeat = 0, deleted = 0;
            EventQueue.AddTimer(0, 0, () => once++);
            uint repeating = EventQueue.AddTimer(0, 50, () => repeat++);
            EventQueue.DelTimer(EventQueue.AddTimer(0, 0, () => deleted++));
            EventQueue.DelTimer(0);

            // Expected trace: the first Update fires once and repeat; after 80 ms (more than 50)
            // repeat fires again; the next immediate Update fires nothing; after deletion repeat
            // stays at 2.
            EventQueue.Update();
            Thread.Sleep(80);
            EventQueue.Update();
            EventQueue.Update();
            EventQueue.DelTimer(repeating);
            Thread.Sleep(80);
            EventQueue.Update();
            Assert.Equal(new[] { 1, 2, 0 }, new[] { once, repeat, deleted });
        }
    }
}
