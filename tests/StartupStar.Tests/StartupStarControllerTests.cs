/*
 * Checks controllers that keep their state in static members and files: the firewall guard's block
 * and allow lists, the comment store, and the registry watcher. The guard's files and view model
 * are seeded once before any test touches FirewallController, so the block-list test starts from
 * that seed. The comment test clears the controller's cache to force a fresh read from the file.
 * The watcher test runs a real watcher on a scratch key and waits on its events through a
 * semaphore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Win32;
using StartupLogic;
using StartupStar.Controller;
using StartupStar.Controller.RegistryMonitor;
using StartupStar.Helper;
using StartupStar.Model;
using StartupStar.ViewModel.ViewModels;
using Xunit;

namespace StartupStar.Tests;

[Collection("home")]
public class StartupStarControllerTests
{
    private static readonly string BlockedProgram = TestHome.ExistingProgram("blocked.exe");
    private static readonly string QuotedProgram = TestHome.ExistingProgram("quoted.exe");

    /// <summary>
    /// A static constructor runs once, before the first test of the class, so the files are in
    /// place before any test reaches FirewallController; GetUninitializedObject below builds the
    /// view model without running its constructor.
    /// </summary>
    static StartupStarControllerTests()
    {
        // The guard's lists as a run before this one left them; its first use (FirewallController's
        // static constructor) reads them. The folder list is kept, so the defaults, which need the
        // running application, are not built.
        JSONHelper.WriteToJsonFile(StringConstants.FirewallSuspiciousFoldersFileName, new List<string> { Path.GetTempPath() });
        JSONHelper.WriteToJsonFile(StringConstants.FirewallBlockEntriesFileName, new List<FirewallEntry>
        {
            new FirewallEntry("Blocked", BlockedProgram),
            new FirewallEntry("Quoted", "\"" + QuotedProgram + "\"")
        });
        // The guard refreshes its view model after a change; without WPF (Mono) it stands
        // uninitialised.
        FirewallViewModel.This = (FirewallViewModel)FormatterServices.GetUninitializedObject(typeof(FirewallViewModel));
    }

    [Fact]
    public void BlockListKeepsExistingFilesAndAllowingAnEntryTakesItOff()
    {
        var blocked = FirewallController.GetBlockedEntries();
        Assert.Contains(blocked, e => e.Name == "Blocked");
        Assert.Contains(blocked, e => e.Name == "Quoted");

        // Allowing must take the entry off both the in-memory block list and the saved JSON file,
        // and add it to the allow list.
        FirewallController.AllowTheEntry(new RegistryEntry(AutorunType.UserRun, true, "Blocked", BlockedProgram));

        Assert.DoesNotContain(FirewallController.GetBlockedEntries(), e => e.Name == "Blocked");
        Assert.DoesNotContain(JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallBlockEntriesFileName), e => e.Name == "Blocked");
        Assert.Contains(FirewallController.GetAllowEntries(), e => e.Name == "Blocked");
    }

    [Fact]
    public void CommentIsSavedAndReadAgainAtTheNextStart()
    {
        CommentController.AddEntryComment(new EntryComment(@"C:\Tools\tool.exe", "needed for backups"));
        CommentController.Save();

        // The next start reads the file again.
        typeof(CommentController).GetField("_comments", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        // With the private static _comments cleared above, this lookup has to load the saved file,
        // so it proves that Save wrote the comment.
        Assert.Equal("needed for backups", CommentController.GetCommentForPath(@"C:\Tools\tool.exe"));
        // A path with no comment yields an empty string, not null.
        Assert.Equal("", CommentController.GetCommentForPath(@"C:\Tools\other.exe"));
    }

    [Fact]
    public void RegistryWatcherReportsANewValueAndGoesOnAfterAHandlerThrew()
    {
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\StartupStarTests\Watched"))
        {
            var reported = new List<string>();
            var errors = new List<Exception>();
            using (var seen = new SemaphoreSlim(0))
            {
                // The watcher runs on a scratch key under HKCU; each handler releases the
                // semaphore, so the test can wait for events with a timeout.
                var watcher = new RegistrySystemWatcher(key, "UserRun");
                watcher.Error += (w, e) =>
                {
                    errors.Add(e.GetException());
                    seen.Release();
                };
                watcher.NewRegistryItem += (w, name, value) =>
                {
                    // The first report throws on purpose; the watcher must pass that exception to
                    // Error and keep watching.
                    if (errors.Count == 0)
                        throw new InvalidOperationException("handler failed");
                    reported.Add(name + "=" + value);
                    seen.Release();
                };
                watcher.Start();

                key.SetValue("NewTool", "tool.exe -start");
                Assert.True(seen.Wait(TimeSpan.FromSeconds(10)));
                key.SetValue("OtherTool", "other.exe");
                // Each Release wakes one Wait, so the loop goes on waiting until the second value
                // is reported, whatever events arrive first.
                while (!reported.Contains("OtherTool=other.exe"))
                    Assert.True(seen.Wait(TimeSpan.FromSeconds(10)));
                watcher.Stop();
            }
            // Exactly one error, because errors is no longer empty after the first throw.
            Assert.Equal("handler failed", Assert.Single(errors).Message);
        }
    }
}
