/*
 * Writes two files into the Logs folder under the application base directory and dates one later.
 * It then checks that the web log service reads only that newest file and hands it out zipped,
 * through a token for the temp file cache.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Peltafen.Compliance.Logging;
using Peltafen.Compliance.Storage;
using Xunit;

namespace Peltafen.Compliance.Tests.Logging
{
    public class WebLogAppServiceTests : ComplianceTestBase
    {
        [Fact]
        public void The_newest_log_file_gives_its_last_lines_and_is_handed_out_zipped()
        {
            LoginAsHostAdmin();
            var folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Logs")).FullName;
            var older = Path.Combine(folder, "older-test.txt");
            var newer = Path.Combine(folder, "newer-test.txt");
            try
            {
                File.WriteAllText(older, "old line\n");
                // Both write times lie in the future, so these files are newer than any other file
                // in the folder, and newer-test.txt, two days ahead, is the newest.
                File.SetLastWriteTime(older, DateTime.Now.AddDays(1));
                File.WriteAllLines(newer, Enumerable.Range(1, 10002).Select(i => "line " + i));
                File.SetLastWriteTime(newer, DateTime.Now.AddDays(2));
                var service = Resolve<IWebLogAppService>();

                var lines = service.GetLatestWebLogs().LatestWebLogLines.Split('\n');
                var file = service.DownloadWebLogs();

                Assert.Equal(10001, lines.Length);
                Assert.Equal(("line 3", "line 10002", ""), (lines[0], lines[9999], lines[10000]));
                using var archive = new ZipArchive(new MemoryStream(Resolve<ITempFileCacheManager>().GetFile(file.FileToken)));
                var entry = Assert.Single(archive.Entries);
                Assert.Equal(("newer-test.zip", "newer-test.txt"), (file.FileName, entry.Name));
                Assert.EndsWith("line 10002\n", new StreamReader(entry.Open()).ReadToEnd());
            }
            finally
            {
                // Runs even when an assertion fails, so no file is left behind for a later run.
                File.Delete(older);
                File.Delete(newer);
            }
        }
    }
}
