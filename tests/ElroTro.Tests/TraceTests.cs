/*
 * Checks that Trace writes a warning and its exception to log.txt in the test's base directory.
 */
using System;
using System.IO;
using ElroTro.Services;
using Xunit;

namespace ElroTro.Tests
{
    public class TraceTests
    {
        [Fact]
        public void Trace_WritesToLogTxtBesideTheExecutable()
        {
            // A fresh marker ties the match to this run, not to older log entries.
            var marker = Guid.NewGuid().ToString("N");

            new Trace(nameof(TraceTests)).Warn(new InvalidOperationException(marker), "Warned.");
            NLog.LogManager.Flush();

            // ReadWrite sharing lets the file open while the logger may still hold it for writing.
            using (var stream = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                var log = reader.ReadToEnd();
                Assert.Contains("WARN TraceTests: Warned.", log);
                Assert.Contains("System.InvalidOperationException: " + marker, log);
            }
        }
    }
}
