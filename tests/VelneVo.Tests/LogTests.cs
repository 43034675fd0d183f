/*
 * Writes 500 lines tagged with a fresh GUID from parallel threads, then reads the shared log back.
 * It expects exactly 500 tagged lines, each starting with WriteLog's millisecond timestamp and
 * [Error] tag. The GUID separates this run's lines from whatever the log already holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// The tests share the program folder's files: this one reads VelneVo.log while others write it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelneVo.Tests
{
    public class LogTests
    {
        [Fact]
        public void LinesFromSeveralThreadsAllLandWithATimestamp()
        {
            string marker = Guid.NewGuid().ToString();
            Parallel.For(0, 500, i => Log.WriteLog(LogType.Error, marker + " " + i));

            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelneVo.log"))
                .Where(l => l.Contains(marker)).ToArray();
            Assert.Equal(500, lines.Length);
            Assert.All(lines, l => Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[Error\] ", l));
        }
    }
}
