/*
 * Checks that RestoreAndBuild sends its commands through the replaceable RunCommand delegate, so
 * their order, arguments and working folder are recorded without running dotnet.
 */
using Xunit;

namespace Melrinix.X.R2D2.Tests;

public class BackendHelperTests
{
    [Fact]
    public void RestoreAndBuildRestoresThenBuildsWithoutRestoring()
    {
        var calls = new List<string>();
        new BackendHelper
        {
            SourceDirectory = "/work/shop/src",
            RunCommand = (command, workingDir, args) => calls.Add($"{command} {args} in {workingDir}")
        }.RestoreAndBuild();

        Assert.Equal(["dotnet restore in /work/shop/src", "dotnet build --no-restore in /work/shop/src"], calls);
    }
}
