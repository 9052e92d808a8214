/*
 * Exercises the autostart logic against the real current-user registry and the Task Scheduler.
 * Each test writes an entry, reads it back through AutostartLogic.GetStartupEntries (via Listed)
 * or straight from the store (via Value and StoredTrigger), then changes or deletes it and reads
 * again. Registry tests follow a command line as it moves between the active and disabled Run
 * keys. Task tests check status, delay, arguments and the trigger bits the Task Scheduler keeps.
 * Sharing the "home" collection stops these tests running in parallel with the others that touch
 * the same stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using StartupLogic;
using StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem;
using Xunit;

namespace StartupStar.Tests;

[Collection("home")]
public class StartupLogicTests
{
    /// <summary>
    /// The flag picks the key of active values (true) or the key that disabled values are moved to
    /// (false), so the tests can look in both.
    /// </summary>
    private static readonly string RunKey = AutostartEntry.RegistryPathOfItem(AutorunType.UserRun, true);
    private static readonly string DisabledRunKey = AutostartEntry.RegistryPathOfItem(AutorunType.UserRun, false);

    /// <summary>
    /// Finds an entry the way the application lists it; returns null when none has the name, and
    /// SingleOrDefault throws if two do.
    /// </summary>
    private static IAutostartEntry Listed(string name) =>
        new List<IAutostartEntry>(AutostartLogic.GetStartupEntries()).SingleOrDefault(e => e.Name == name);

    /// <summary>
    /// Reads HKCU directly, without going through the logic under test; yields null when the key or
    /// the value is missing.
    /// </summary>
    private static object Value(string key, string name)
    {
        using (var k = Registry.CurrentUser.OpenSubKey(key))
            return k?.GetValue(name);
    }

    [Fact]
    public void RunValueIsListedAndMovesBetweenActiveAndDisabledKeyWithItsArguments()
    {
        var program = TestHome.ExistingProgram("tray.exe");
        // The path is quoted and followed by an argument, so the listing must split the command
        // line into Path and Arguments.
        using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            key.SetValue("Tray", "\"" + program + "\" -tray");

        var entry = Listed("Tray");
        Assert.Equal(program, entry.Path);
        Assert.Equal("-tray", entry.Arguments);
        Assert.Equal(Status.Active, entry.Status);
        Assert.Equal(Location.Registry, entry.Location);

        // Disabling must move the value with its full command line, leaving nothing under the Run
        // key.
        entry.ChangeStatus(Status.Deactive);
        Assert.Null(Value(RunKey, "Tray"));
        Assert.Equal("\"" + program + "\" -tray", Value(DisabledRunKey, "Tray"));
        Assert.Equal(Status.Deactive, Listed("Tray").Status);

        entry.ChangeStatus(Status.Active);
        Assert.Null(Value(DisabledRunKey, "Tray"));
        Assert.Equal("\"" + program + "\" -tray", Value(RunKey, "Tray"));

        entry.Delete();
        Assert.Null(Value(RunKey, "Tray"));
        Assert.Null(Listed("Tray"));
    }

    [Fact]
    public void CreatedRegistryEntryIsWrittenToTheUsersRunKey()
    {
        var program = TestHome.ExistingProgram("created.exe");

        // As ItemViewModel.GetEntry and Update do it.
        IAutostartEntry entry = RegistryEntry.CreateEntry(StartUser.ActualUser, program, "-min", "Created");
        entry.Create();

        Assert.Equal("\"" + program + "\" -min", Value(RunKey, "Created"));
        Assert.Equal("-min", Listed("Created").Arguments);
        // Only tasks take the Delayed status here; a registry entry refuses it with an
        // ApplicationException.
        Assert.Throws<ApplicationException>(() => entry.ChangeStatus(Status.Delayed));
    }

    [Fact]
    public void TaskIsCreatedListedDelayedAndDeleted()
    {
        var program = TestHome.ExistingProgram("guard.exe");
        var logon = new LogonTaskTrigger();
        // The one-minute logon delay is what makes the listed task report Status.Delayed rather
        // than Active.
        logon.SetDelay(TimeSpan.FromMinutes(1));

        new TaskSchedulerEntry(StartUser.AllUsers, "Guard", "", true, program, "-minimized", true, new List<ITaskTrigger> { logon }, DateTime.Now).Create();

        // Tasks come back from the listing as TaskSchedulerEntry, so the cast reaches AsAdmin,
        // Time and the trigger.
        var task = (TaskSchedulerEntry)Listed("Guard");
        Assert.Equal(Status.Delayed, task.Status);
        Assert.Equal("-minimized", task.Arguments);
        Assert.True(task.AsAdmin);
        Assert.Equal(TimeSpan.FromMinutes(1), ((LogonTaskTrigger)task.GeTaskTrigger()).GetDelay());

        task.ChangeStatus(Status.Deactive);
        Assert.Equal(Status.Deactive, Listed("Guard").Status);

        // SetDelay takes minutes: 5 is kept as the ISO 8601 duration "PT5M", and setting a delay
        // on the disabled task makes it Delayed again.
        task.SetDelay(5);
        task = (TaskSchedulerEntry)Listed("Guard");
        Assert.Equal(Status.Delayed, task.Status);
        Assert.Equal("PT5M", task.Time);

        task.Delete();
        Assert.Null(Listed("Guard"));
    }

    [Fact]
    public void ScheduledTriggersAreKeptButOnlyBootAndLogonTasksAreListed()
    {
        var program = TestHome.ExistingProgram("weekly.exe");
        var weekly = new WeeklyTaskTrigger();
        weekly.SetDaysOfTheWeeks(TaskTriggerEnums.DaysOfTheWeek.Monday | TaskTriggerEnums.DaysOfTheWeek.Friday);

        var entry = new TaskSchedulerEntry(StartUser.AllUsers, "Weekly", "", true, program, "", false, new List<ITaskTrigger> { weekly }, DateTime.Now);
        entry.Create();

        Assert.Equal(Status.Active, entry.Status);
        // The task exists and is Active, yet Listed finds nothing, because a weekly task is left
        // out of the startup list.
        Assert.Null(Listed("Weekly"));
        // The Task Scheduler keeps days as a bit mask with Sunday as 0x1, so Monday (0x2) plus
        // Friday (0x20) reads back as 0x22.
        Assert.Equal(0x22, ((TaskScheduler.IWeeklyTrigger)StoredTrigger("Weekly")).DaysOfWeek);
        entry.Delete();
    }

    [Fact]
    public void WizardsWeeklyDaysAndMonthlyMonthsReachTheTask()
    {
        var program = TestHome.ExistingProgram("wizard.exe");
        var weekly = new ItemViewModel { ExePath = program, Name = "WizardWeekly" };
        weekly.StartTypToWeekly.Execute(null);
        weekly.DaysOfWeekForWeek.Mo = false;
        // Mo and Januar are cleared so that the expected masks hold only the days and months
        // picked here: Wednesday (0x8) and Friday (0x20), March and October.
        weekly.DaysOfWeekForWeek.Mi = true;
        weekly.DaysOfWeekForWeek.Fr = true;
        var monthly = new ItemViewModel { ExePath = program, Name = "WizardMonthly" };
        monthly.StartTypToMonthly.Execute(null);
        monthly.MonthsOfTheYear.Januar = false;
        monthly.MonthsOfTheYear.März = true;
        monthly.MonthsOfTheYear.Oktober = true;

        // As ItemViewModel.Update does it when the wizard is saved.
        weekly.GetEntry().Create();
        monthly.GetEntry().Create();

        Assert.Equal(0x8 | 0x20, ((TaskScheduler.IWeeklyTrigger)StoredTrigger("WizardWeekly")).DaysOfWeek);
        // Months count from January as 0x1, so March is 0x4 and October is 0x200.
        Assert.Equal(0x4 | 0x200, ((TaskScheduler.IMonthlyTrigger)StoredTrigger("WizardMonthly")).MonthsOfYear);
    }

    [Fact]
    public void MonthlyTaskOnWeekdaysIsBuiltAndOpenedForEditingAsOne()
    {
        var wizard = new ItemViewModel { ExePath = TestHome.ExistingProgram("monthly.exe"), Name = "WizardMonthlyDow" };
        wizard.StartTypToMonthly.Execute(null);
        // NotMonthlyOnDays switches the monthly trigger from dates to a weekday in a given week,
        // here Monday of the second week.
        wizard.NotMonthlyOnDays = true;
        wizard.DaysOfWeekForMonth.Mo = true;
        wizard.WeekOfTheMonth.Second = true;

        // As the entry dialog opens a listed task for editing and saves it again.
        var edited = new ItemViewModel(wizard.GetEntry());

        // Reopening the built entry must restore the weekday mode, and building it again must
        // yield a MonthlyDowTaskTrigger.
        Assert.False(edited.MonthlyOnDays);
        Assert.IsType<MonthlyDowTaskTrigger>(((TaskSchedulerEntry)edited.GetEntry()).GeTaskTrigger());
    }

    /// <summary>The trigger of a task in the root folder, as the Task Scheduler keeps it.</summary>
    private static TaskScheduler.ITrigger StoredTrigger(string task)
    {
        // Connecting with null arguments uses the local machine and the current user; Single
        // throws unless the task has exactly one trigger.
        var service = new TaskScheduler.TaskScheduler();
        service.Connect(null, null, null, null);
        return service.GetFolder(@"\").GetTask(task).Definition.Triggers.Cast<TaskScheduler.ITrigger>().Single();
    }
}
