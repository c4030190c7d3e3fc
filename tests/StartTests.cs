/*
 * Runs Main with captured console output and checks exit codes: 1 with a failure line for an
 * unreachable server, and 2 with usage for arguments of no known form.
 */
using Xunit;

[Collection("Console")]
public class StartTests
{
    private static (int, string) Start(params string[] rgArgs)
    {
        // Starting at -1 keeps a Main that never returns distinct from codes 1 and 2.
        int nExitCode = -1;
        string strOutput = SqlTests.CaptureOutput(() => nExitCode = Module1.Main(rgArgs));
        return (nExitCode, strOutput);
    }

    [Fact]
    public void InstallOnAServerThatDoesNotAnswerFails()
    {
        (int nExitCode, string strOutput) = Start("install", SqlTests.MakeDllFolder(), "localhost");

        Assert.Equal(1, nExitCode);
        Assert.Contains("Failed to connect to server localhost", strOutput);
        // Whatever errors come earlier, the last line names the verb, server and failure.
        Assert.EndsWith("install on localhost: failed" + System.Environment.NewLine, strOutput);
    }

    [Fact]
    public void UninstallOnARemoteComputerConnectsAsItsAccount()
    {
        (int nExitCode, string strOutput) = Start("uninstall", SqlTests.MakeDllFolder(), "localhost", "DOMAIN", "COMPUTER", "user", "secret");

        // Logging on as the remote computer's account needs Windows' advapi32, which this machine
        // lacks, so the connection fails there, before any network traffic.
        Assert.Equal(1, nExitCode);
        Assert.Contains("advapi32", strOutput);
        Assert.EndsWith("uninstall on localhost: failed" + System.Environment.NewLine, strOutput);
    }

    /// <summary>
    /// Two arguments, an unknown verb and four arguments each fall outside the accepted forms.
    /// </summary>
    [Theory]
    [InlineData("install", "folder")]
    [InlineData("remove", "folder", "localhost")]
    [InlineData("install", "folder", "localhost", "sa")]
    public void ArgumentsOfNoKnownFormPrintTheUsage(params string[] rgArgs)
    {
        (int nExitCode, string strOutput) = Start(rgArgs);

        Assert.Equal(2, nExitCode);
        Assert.StartsWith("usage: install|uninstall", strOutput);
    }
}
