/*
 * Round-trips a dictionary through a password-protected JSON entry in a zip in the temp folder. A
 * wrong password or a missing entry name must yield null, not an exception.
 */
using System.Collections.Generic;
using System.IO;
using PrinoTia.Model.Helper;
using Xunit;

namespace StartupStar.Tests;

public class ZippedJsonSerializationHelperTests
{
    [Fact]
    public void ObjectWrittenWithPasswordReadsBackOnlyWithIt()
    {
        var zip = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");
        var data = new Dictionary<string, string> { ["Language"] = "en-US" };

        Assert.True(ZippedJsonSerializationHelper.SerializeToFileInZip(data, "settings.json", zip, "secret"));

        Assert.Equal("en-US", ZippedJsonSerializationHelper.DeserializeFromFileInZip<Dictionary<string, string>>("settings.json", zip, "secret")["Language"]);
        Assert.Null(ZippedJsonSerializationHelper.DeserializeFromFileInZip<Dictionary<string, string>>("settings.json", zip, "wrong"));
        Assert.Null(ZippedJsonSerializationHelper.DeserializeFromFileInZip<Dictionary<string, string>>("other.json", zip, "secret"));
        // The random archive name keeps runs apart; the file is deleted only if every assert above
        // passed.
        File.Delete(zip);
    }
}
