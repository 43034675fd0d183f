/*
 * Round-trips ids through XmlFileDeal on a fresh temp file. Reading a file that does not exist
 * gives an empty list and creates nothing, two adds come back in insertion order, and deleting one
 * leaves the other.
 */
using System.IO;
using Xunit;

namespace VelneVo.Tests
{
    // The ignored-update ids that UpdateItemVM keeps in NoRemindSoftList.xml.
    public class IgnoredUpdatesTests
    {
        [Fact]
        public void IgnoreAndRestoreKeepTheFileInStep()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            Assert.Empty(XmlFileDeal.GetAllSoftID(file));
            Assert.False(File.Exists(file));

            XmlFileDeal.AddSoftID("12", file);
            XmlFileDeal.AddSoftID("345", file);
            Assert.Equal(new[] { "12", "345" }, XmlFileDeal.GetAllSoftID(file));

            XmlFileDeal.DeleteSoftID("12", file);
            Assert.Equal(new[] { "345" }, XmlFileDeal.GetAllSoftID(file));
            File.Delete(file);
        }
    }
}
