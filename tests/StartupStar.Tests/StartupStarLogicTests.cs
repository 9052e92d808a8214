/*
 * Tests the file-backed stores of StartupStarLogic: the block list, the backup history and the
 * comment store. Each test uses a fresh file under HOME. It writes through one instance, then
 * builds a new instance on the same file to prove that the data was saved and reads back the same.
 * Broken or unreachable files are checked too: the error must be reported and the file left
 * unchanged.
 */
using System;
using System.IO;
using System.Linq;
using StartupLogic;
using StartupStarLogic;
using StartupStarLogic.Backup;
using Xunit;

namespace StartupStar.Tests;

[Collection("home")]
public class StartupStarLogicTests
{
    /// <summary>
    /// The GUID prefix gives each test its own file, so no test reads another's data.
    /// </summary>
    private static string NewFile(string name) => Path.Combine(Environment.GetEnvironmentVariable("HOME"), Guid.NewGuid() + name);

    /// <summary>
    /// The command line carries "-start" after the path, which the block-list test expects back as
    /// Arguments.
    /// </summary>
    private static RegistryEntry Entry(string name) => new RegistryEntry(AutorunType.UserRun, true, name, @"C:\Tools\" + name + ".exe -start");

    [Fact]
    public void BlockListIsAddedChangedRemovedAndReadBack()
    {
        var file = NewFile("Blocked.xml");
        var logic = new BlockLogic(file, null);

        Assert.True(logic.AddEntry(Entry("Tool")));
        Assert.True(logic.AddEntry(new TaskSchedulerEntry("Task", true, @"\", @"C:\Tools\task.exe", "", false, null)));
        // Adding the same entry again still returns true, yet the reread list holds it only once.
        Assert.True(logic.AddEntry(Entry("Tool")));
        logic.BlockedItems.Single(b => b.BlockItem.Name == "Tool").BlockByPath = false;
        // ChangeEntry writes the edited BlockByPath flag to the file, where the reread below finds
        // it.
        Assert.True(logic.ChangeEntry());

        var reread = new BlockLogic(file, null);
        Assert.Equal(new[] { "Tool", "Task" }, reread.BlockedItems.Select(b => b.BlockItem.Name));
        var tool = reread.BlockedItems.Single(b => b.BlockItem.Name == "Tool");
        Assert.False(tool.BlockByPath);
        Assert.Equal("-start", tool.BlockItem.Arguments);
        Assert.IsType<TaskSchedulerEntry>(reread.BlockedItems[1].BlockItem);

        Assert.True(reread.RemoveEntry(tool));
        Assert.Equal(new[] { "Task" }, new BlockLogic(file, null).BlockedItems.Select(b => b.BlockItem.Name));
    }

    [Fact]
    public void UnreadableOldBlockListIsKept()
    {
        var file = NewFile("Old.xml");
        File.WriteAllText(file, "not a list");

        // An unreadable file gives an empty list and is left as it was, not replaced.
        Assert.Empty(new BlockLogic(file, null).BlockedItems);
        Assert.Equal("not a list", File.ReadAllText(file));
    }

    [Fact]
    public void BackupIsRecordedAndListedSinceADate()
    {
        var file = NewFile("Backup.xml");
        var logic = new BackupLogic(file, true, null);
        var before = Entry("Tool");
        var after = (RegistryEntry)before.Clone();
        after.Status = Status.Deactive;

        Assert.True(logic.Backup(new BackupItem(BackupType.Changed, after, before) { Date = DateTime.Now.AddDays(-2) }));
        // This item is forty days old, and the reread below holds only two items, so it is not
        // kept.
        Assert.True(logic.Backup(new BackupItem(BackupType.Deleted, null, Entry("Old")) { Date = DateTime.Now.AddDays(-40) }));
        Assert.True(logic.Backup(new BackupItem(BackupType.Created, Entry("New"), null)));

        var reread = new BackupLogic(file, true, null);
        Assert.Equal(2, reread.BackupItems.Count);
        // Counting from one day back, only the item dated now qualifies; going back three days
        // also takes in the Changed item.
        var since = reread.GetBackupsSince(DateTime.Now.AddDays(-1));
        Assert.Equal("New", since.Single().NewEntry.Name);
        Assert.Equal(Status.Deactive, reread.GetBackupsSince(DateTime.Now.AddDays(-3)).Single(b => b.Type == BackupType.Changed).NewEntry.Status);
    }

    [Fact]
    public void CommentIsStoredAndReadBack()
    {
        var file = NewFile("Comments.json");
        var manager = new CommentManager();
        manager.Init(file, null);
        manager.Add("Tool", "keeps the backups running");
        manager.Add("Other", "x");
        // Adding an empty comment removes the earlier one, so Get returns null for it.
        manager.Add("Other", "");

        var reread = new CommentManager();
        reread.Init(file, null);
        Assert.Equal("keeps the backups running", reread.Get("Tool"));
        Assert.Null(reread.Get("Other"));
    }

    [Fact]
    public void CommentFileThatCannotBeReadOrWrittenIsReportedAndNotOverwritten()
    {
        var file = NewFile("Broken.json");
        File.WriteAllText(file, "{ broken");
        var manager = new CommentManager();
        // Init fails on broken JSON, and the manager then refuses Add with an ApplicationException
        // instead of writing over the file.
        Assert.ThrowsAny<Exception>(() => manager.Init(file, null));
        Assert.Throws<ApplicationException>(() => manager.Add("Tool", "note"));
        Assert.Equal("{ broken", File.ReadAllText(file));

        // The folder of this path does not exist, so saving fails with an IOException.
        manager.Init(Path.Combine(NewFile("Missing"), "Comments.json"), null);
        Assert.ThrowsAny<IOException>(() => manager.Add("Tool", "note"));
    }
}
