/*
 * Checks how design-time options are resolved. A --connection-string argument wins over the
 * environment variable, which is used when the argument is absent. The API project path is taken
 * relative to the current directory. Unknown, valueless, blank and repeated arguments are refused
 * with an ArgumentException whose message starts with a fixed word.
 */
using BririNia.Persistence.Utility;
using Shouldly;

namespace BririNia.UnitTest.Utility;

public class DesignTimeCertContextOptionsTests
{
    /// <summary>
    /// Only used to compute paths and never opened. The API path resolves to a sibling folder under
    /// the temp directory.
    /// </summary>
    private static readonly string CurrentDirectory = Path.Combine(Path.GetTempPath(), "BririNia.Persistence");

    [Fact]
    public void Resolve_ArgumentWinsOverEnvironmentVariable_AndEnvironmentVariableServesWithoutIt()
    {
        // Answers only the connection string variable and gives null for every other name.
        string? Environment(string name) =>
            name == DesignTimeCertContextOptions.ConnectionStringEnvironmentVariableName ? "Server=from-env" : null;

        var fromArgument = DesignTimeCertContextOptions.Resolve(
            ["--connection-string", "Server=from-arg", "--environment", "Staging"], Environment, CurrentDirectory);
        var fromEnvironment = DesignTimeCertContextOptions.Resolve([], Environment, CurrentDirectory);

        fromArgument.ConnectionString.ShouldBe("Server=from-arg");
        fromArgument.Environment.ShouldBe("Staging");
        // Trace: <temp>/BririNia.Persistence combined with ../BririNia.Api normalises to
        // <temp>/BririNia.Api.
        fromArgument.ApiProjectPath.ShouldBe(Path.GetFullPath(Path.Combine(CurrentDirectory, "../BririNia.Api")));
        fromEnvironment.ConnectionString.ShouldBe("Server=from-env");
    }

    [Theory]
    [InlineData("Unknown", "--verbose", "x")]
    [InlineData("Missing value", "--connection-string")]
    [InlineData("Missing value", "--environment", "--connection-string", "Server=a")]
    [InlineData("Blank value", "--connection-string", " ")]
    [InlineData("Duplicate", "--connection-string", "Server=a", "--connection-string", "Server=b")]
    public void Resolve_RefusesMalformedArguments(string expectedMessageStart, params string[] args)
    {
        var exception = Should.Throw<ArgumentException>(
            () => DesignTimeCertContextOptions.Resolve(args, _ => "Server=from-env", CurrentDirectory));

        exception.Message.ShouldStartWith(expectedMessageStart);
    }
}
