using System;
using System.IO;
using Xunit;

namespace StartupStar.Tests;

/// <summary>
/// HOME is a folder of the tests' own (test.runsettings); it is emptied once before the tests
/// that write the registry or LocalAppData.
/// </summary>
public sealed class TestHome
{
    public TestHome()
    {
        var home = Environment.GetEnvironmentVariable("HOME");
        Assert.EndsWith("StartupStar.Tests.home", home);
        foreach (var dir in new[] { Path.Combine(home, ".mono"), Path.Combine(home, ".local") })
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
    }

    /// <summary>A file that exists, so that command lines split into it and its arguments.</summary>
    public static string ExistingProgram(string name)
    {
        var path = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "programs", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "");
        return path;
    }
}

[CollectionDefinition("home")]
public class HomeCollection : ICollectionFixture<TestHome>
{
}
