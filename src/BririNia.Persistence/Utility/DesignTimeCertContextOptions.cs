/*
 * Works out the environment name, connection string and API project folder used for design-time
 * context creation. Arguments are first parsed strictly into name/value pairs. The connection
 * string then comes from --connection-string, else the BRIRINIA_CONNECTION_STRING variable, else
 * the API project's appsettings files and environment variables. The overload taking a variable
 * lookup and a directory lets callers supply those instead of process state.
 */
using Microsoft.Extensions.Configuration;

namespace BririNia.Persistence.Utility;

public sealed record DesignTimeCertContextOptions(
    string Environment,
    string ConnectionString,
    string ApiProjectPath)
{
    public const string ConnectionStringEnvironmentVariableName = "BRIRINIA_CONNECTION_STRING";

    private const string ConnectionStringArgumentName = "--connection-string";
    private const string EnvironmentArgumentName = "--environment";
    private const string CertificationConnectionStringName = "Certification";

    public static DesignTimeCertContextOptions Resolve(string[] args)
    {
        return Resolve(args, System.Environment.GetEnvironmentVariable, Directory.GetCurrentDirectory());
    }

    public static DesignTimeCertContextOptions Resolve(
        string[] args,
        Func<string, string?> getEnvironmentVariable,
        string currentDirectory)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(getEnvironmentVariable);

        if (string.IsNullOrWhiteSpace(currentDirectory))
        {
            throw new ArgumentException("Current directory must be provided for design-time DbContext configuration.", nameof(currentDirectory));
        }

        var parsedArgs = ParseArgs(args);
        // Without --environment the name is empty, so the optional file looked for becomes
        // "appsettings..json".
        var environment = parsedArgs.TryGetValue(EnvironmentArgumentName, out var environmentArg)
            ? environmentArg
            : string.Empty;

        // The API path is resolved even when the connection string is passed explicitly, since the
        // record returns it.
        var apiProjectPath = ResolveApiProjectPath(currentDirectory);
        var connectionString = ResolveConnectionString(parsedArgs, getEnvironmentVariable, apiProjectPath, environment);

        return new DesignTimeCertContextOptions(
            Environment: environment,
            ConnectionString: connectionString,
            ApiProjectPath: apiProjectPath);
    }

    private static string ResolveConnectionString(
        IReadOnlyDictionary<string, string> parsedArgs,
        Func<string, string?> getEnvironmentVariable,
        string apiProjectPath,
        string environment)
    {
        if (parsedArgs.TryGetValue(ConnectionStringArgumentName, out var explicitConnectionString))
        {
            return explicitConnectionString;
        }

        // A blank variable is treated as unset and falls through to the configuration files.
        var environmentConnectionString = getEnvironmentVariable(ConnectionStringEnvironmentVariableName);
        if (!string.IsNullOrWhiteSpace(environmentConnectionString))
        {
            return environmentConnectionString;
        }

        // appsettings.json must exist in the API folder. The environment file overrides it, and
        // environment variables such as ConnectionStrings__Certification override both.
        var configuration = new ConfigurationBuilder()
            .SetBasePath(apiProjectPath)
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: false)
            .AddJsonFile($"appsettings.{environment}.json", optional: true, reloadOnChange: false)
            .AddEnvironmentVariables()
            .Build();

        return configuration.GetConnectionString(CertificationConnectionStringName)
               ?? throw new InvalidOperationException("Missing connection string 'Certification' for design-time DbContext creation.");
    }

    private static Dictionary<string, string> ParseArgs(string[] args)
    {
        var parsedArgs = new Dictionary<string, string>(StringComparer.Ordinal);

        for (var index = 0; index < args.Length; index++)
        {
            var argName = args[index];
            if (argName != EnvironmentArgumentName && argName != ConnectionStringArgumentName)
            {
                throw new ArgumentException($"Unknown design-time DbContext argument '{argName}'.", nameof(args));
            }

            // Each name must be followed by a value, and a next token starting with "--" counts as
            // missing. For example, ["--environment", "--connection-string", "x"] throws here.
            if (index + 1 >= args.Length || args[index + 1].StartsWith("--", StringComparison.Ordinal))
            {
                throw new ArgumentException($"Missing value for design-time DbContext argument '{argName}'.", nameof(args));
            }

            var value = args[++index];
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"Blank value for design-time DbContext argument '{argName}'.", nameof(args));
            }

            // A name given twice is rejected rather than letting the last value win.
            if (!parsedArgs.TryAdd(argName, value))
            {
                throw new ArgumentException($"Duplicate design-time DbContext argument '{argName}'.", nameof(args));
            }
        }

        return parsedArgs;
    }

    private static string ResolveApiProjectPath(string currentDirectory)
    {
        // The API project is taken as a sibling of the current directory, e.g.
        // /repo/src/BririNia.Persistence gives /repo/src/BririNia.Api.
        return Path.GetFullPath(Path.Combine(currentDirectory, "../BririNia.Api"));
    }
}
