/*
 * Provides the console-capturing and DLL-folder helpers that the start tests share, and runs the
 * installer and message box against Module1. The installer test expects a connection failure to
 * localhost to be printed. The message box test expects its window to close through its message
 * map.
 */
using System.IO;
using Xunit;

/// <summary>
/// Every class in this collection swaps Console.Out, so running them one at a time keeps one test's
/// output out of another's capture.
/// </summary>
[CollectionDefinition("Console", DisableParallelization = true)]
public class ConsoleCollection
{
}

[Collection("Console")]
public unsafe class SqlTests
{
    /// <summary>
    /// Each call makes a new temporary folder holding two two-byte .dll files.
    /// </summary>
    internal static string MakeDllFolder()
    {
        string strFolder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllBytes(Path.Combine(strFolder, "First.dll"), new byte[] { 0x4D, 0x5A });
        File.WriteAllBytes(Path.Combine(strFolder, "Second.dll"), new byte[] { 0x4D, 0x5A });
        return strFolder;
    }

    /// <summary>
    /// The finally restores the previous writer even when the action throws, and the text is
    /// returned only after that.
    /// </summary>
    internal static string CaptureOutput(System.Action action)
    {
        StringWriter writer = new StringWriter();
        TextWriter writerOld = System.Console.Out;
        System.Console.SetOut(writer);

        try
        {
            action();
        }
        finally
        {
            System.Console.SetOut(writerOld);
        }

        return writer.ToString();
    }

    [Fact]
    public void AddUninstalDllSPFailsOnAServerThatDoesNotAnswerAndSaysSo()
    {
        CSPSheet* pSheet = Module1.CSPSheet_Construct((CSPSheet*)Module1.@new(23968u));
        Module1.CSPSheet_SetToInstallUninstal(pSheet, 1);
        CInstalUninstalSP* pInstaller = (CInstalUninstalSP*)Module1.@new(32u);
        // Three four-byte string slots: folder, server and login, with the login slot also passed
        // for the password.
        ATL.CStringT* rgStrings = (ATL.CStringT*)Module1.@new(12u);
        Module1.CString_SetString(&rgStrings[0], MakeDllFolder());
        Module1.CString_SetString(&rgStrings[1], "localhost");
        Module1.CString_SetString(&rgStrings[2], "sa");
        Module1.CInstalUninstalSP_SetSPDllDirPath(pInstaller, &rgStrings[0]);
        ushort* pwAuthentication = (ushort*)Module1.@new(2u);
        *pwAuthentication = 1;
        // Starting at true means the false asserted below can only come from the call.
        bool bRes = true;

        string strOutput = CaptureOutput(() => bRes = Module1.CInstalUninstalSP_AddUninstalDllSP(pInstaller, pwAuthentication, &rgStrings[1], &rgStrings[2], &rgStrings[2], (CWnd*)pSheet));

        Assert.False(bRes);
        Assert.Contains("Error: ", strOutput);
        Assert.Contains("Failed to connect to server localhost", strOutput);
    }

    [Fact]
    public void MessageBoxClosesThroughItsCallbackAndDefaultHandler()
    {
        ATL.CStringT strText = default;
        CSysazoMessageBox* pBox = Module1.CSysazoMessageBox_Construct((CSysazoMessageBox*)Module1.@new(64u), null, &strText, &strText);
        Module1.CDialog_Create((CDialog*)pBox, 100u, null);
        HWND__* hWnd = *(HWND__**)((byte*)pBox + 32);
        Module1.SetWindowLongW(hWnd, -16, 0x10CF);
        long lResult = 0;

        // Message 0x10 through the box's map returns 1, removes its window from the table and
        // nulls its handle.
        Assert.Equal(1, Module1.CWnd_OnWndMsg((CWnd*)pBox, Module1.AfxGetMessageMap(pBox), 0x10u, 0, 0, &lResult));
        Assert.Null(Module1.WndFind(hWnd));
        Assert.True(*(HWND__**)((byte*)pBox + 32) == null);
        Assert.Equal("CBCGPMessageBox", System.Runtime.InteropServices.Marshal.PtrToStringAnsi((nint)Module1.AfxGetObjectRuntimeClass()->m_lpszClassName));
    }
}
