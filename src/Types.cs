// The program's own classes. Their members live in raw memory and are reached by byte offsets in
// Module1, so each type here only names the block; the factories and constructors give the sizes.

internal struct CSPRegDllApp
{
}

internal struct CSPSheet
{
}

internal struct CSPInstancePage
{
}

internal struct CSPInstanceCompInfo
{
}

internal struct CSPSummaryPage
{
}

internal struct CSPFinishPage
{
}

internal struct CSysazoVisualManager
{
}

internal struct CSysazoMessageBox
{
}

internal struct CComputerInfo
{
}

internal struct CServerName
{
}

/// <summary>
/// Where the SQL Server runs: 0 is this computer, 1 is a remote one.
/// </summary>
internal enum ENServerComputerLocation
{
    enThisComputer = 0,
    enRemoteComputer = 1
}

internal struct CServerNameList
{
    internal struct CNode
    {
    }
}

internal struct CButtonList
{
    internal struct CNode
    {
    }
}

internal struct CHwndList
{
    internal struct CNode
    {
    }
}

internal struct CWndArray
{
}

internal struct CAddSPThreadData
{
}

internal struct CInstalUninstalSP
{
}
