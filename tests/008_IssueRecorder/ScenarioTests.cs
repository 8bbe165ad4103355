/*
 * Exercises a Scenario's folder under a temp root unique to each test: finishing with automatic
 * attachments, cancelling, adding and removing files, saving its XML and deleting it. Dispose
 * removes the root, so no test leaves files behind.
 */
using IssueRecorder.Model;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests.IssueRecorder
{
    public class ScenarioTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "ir-" + Guid.NewGuid().ToString("N"));

        public void Dispose() { if (Directory.Exists(root)) Directory.Delete(root, true); }

        string NewFile(string name, int bytes)
        {
            var dir = Path.Combine(root, "in");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            // Zero-filled files; only name and size matter here.
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        [Fact]
        public void J46_Finish_adds_automatic_attachments_and_Cancel_discards()
        {
            var finished = new Scenario(root);
            finished.Stop();
            // After Stop, addAutoAttachments adds exactly one attachment, copied into the
            // Attachments subfolder and not deletable.
            finished.addAutoAttachments();
            var auto = finished.attachments.Single();
            Assert.False(auto.IsDeletable);
            Assert.True(File.Exists(Path.Combine(finished.GetFullDirectoryPath(), "Attachments", auto.Name)));

            var cancelled = new Scenario(root);
            cancelled.Cancel();
            // Cancel removes the scenario's folder entirely.
            Assert.False(Directory.Exists(cancelled.GetFullDirectoryPath()));
        }

        [Fact]
        public void J47_Attachments_added_removed_saved_and_deleted()
        {
            var s = new Scenario(root);
            s.addAutoAttachments();
            var added = s.addAttachments(new[] { NewFile("log.txt", 10), NewFile("shot.png", 20) });
            var again = s.addAttachments(new[] { NewFile("log.txt", 30) });
            // A second log.txt is stored as log (2).txt instead of replacing the first.
            Assert.Equal("log (2).txt", again.Single().Name);
            Assert.True(added.All(a => a.IsDeletable));
            // isValid stays false until SaveToXml has written the scenario file.
            Assert.False(s.isValid());

            s.deleteAttachment(new[] { "shot.png" });
            Assert.False(File.Exists(Path.Combine(s.GetFullDirectoryPath(), "Attachments", "shot.png")));
            s.SaveToXml();
            Assert.True(s.isValid());
            var xml = XElement.Load(s.GetFullFilePath());
            Assert.Equal(s.guid.ToString(), (string)xml.Attribute("Guid"));
            // The saved order is the automatic attachment first, then user files in the order
            // added, without the deleted shot.png.
            Assert.Equal(new[] { "SystemInfo.txt", "log.txt", "log (2).txt" }, xml.Elements("Attachment").Select(a => (string)a.Attribute("Name")));

            s.Delete();
            // Delete takes away the saved scenario, so isValid is false again.
            Assert.False(s.isValid());
        }
    }
}
