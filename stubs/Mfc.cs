// Stand-in for MFC, ATL's CStringT, the C++ runtime's new/delete and unwind helper, and the Win32
// calls that the module makes. The real window framework cannot run here: this keeps a table of
// windows, one of device contexts and one of strings, and does the module's calls on them.

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace ATL
{
    /// <summary>
    /// A CString slot is 4 bytes, as in the module's 32-bit layout: a handle into the string
    /// table, 0 for the empty string. Table entries never change, so copies may share one.
    /// </summary>
    internal struct CStringT
    {
        public int m_nHandle;
    }
}

internal struct CObject
{
}

internal struct CDumpContext
{
}

internal struct CException
{
}

internal struct AFX_EXCEPTION_LINK
{
}

/// <summary>
/// A window object: the module reads its window handle at +32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct CWnd
{
}

internal struct CDialog
{
}

internal struct CButton
{
}

internal unsafe struct HWND__
{
}

internal unsafe struct HDC__
{
}

internal unsafe struct HBRUSH__
{
}

/// <summary>
/// The device context's handle is at +4, where the module reads it.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
internal unsafe struct CDC
{
    [FieldOffset(4)] public HDC__* m_hDC;
}

/// <summary>
/// A GDI object's handle is at +4, where the module reads it. CBrush and CFont share the layout.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
internal unsafe struct CGdiObject
{
    [FieldOffset(4)] public void* m_hObject;
}

[StructLayout(LayoutKind.Explicit, Size = 12)]
internal unsafe struct CBrush
{
    [FieldOffset(4)] public void* m_hObject;
}

[StructLayout(LayoutKind.Explicit, Size = 12)]
internal unsafe struct CFont
{
    [FieldOffset(4)] public void* m_hObject;
}

internal struct tagRECT
{
    public int left, top, right, bottom;
}

internal struct CRect
{
    public int left, top, right, bottom;
}

internal struct CSize
{
    public int cx, cy;
}

/// <summary>
/// An archive over a memory buffer. The module reads the mode at +24: bit 0 set means loading.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
internal unsafe struct CArchive
{
    [FieldOffset(0)] public byte* m_lpBuf;
    [FieldOffset(8)] public int m_nCapacity;
    [FieldOffset(12)] public int m_nLength;
    [FieldOffset(16)] public int m_nPos;
    [FieldOffset(24)] public int m_nMode;
}

internal unsafe struct CRuntimeClass
{
    public byte* m_lpszClassName;
}

internal unsafe struct AFX_MSGMAP_ENTRY
{
    public uint nMessage;
    public int nSig;
    public void* pfn;
}

internal unsafe struct AFX_MSGMAP
{
    public AFX_MSGMAP* pBaseMap;
    public AFX_MSGMAP_ENTRY* lpEntries;
}

/// <summary>
/// What a WM_CTLCOLOR message carries in its lParam.
/// </summary>
internal unsafe struct AFX_CTLCOLOR
{
    public CDC* pDC;
    public CWnd* pWnd;
    public uint nCtlType;
}

internal unsafe struct CDataExchange
{
    public int m_bSaveAndValidate;
    public CWnd* m_pDlgWnd;
}

/// <summary>
/// The module reads the application's flags at +172.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 176)]
internal struct CWinApp
{
}

internal unsafe struct CWinThread
{
    public void* m_hThread;
}

internal unsafe struct tagMSG
{
    public HWND__* hwnd;
    public uint message;
    public ulong wParam;
    public long lParam;
}

/// <summary>
/// CInvalidArgException, thrown by AfxThrowInvalidArgException.
/// </summary>
internal sealed class CInvalidArgException : System.Exception
{
}

/// <summary>
/// CArchiveException, thrown by AfxThrowArchiveException with its cause (3 is endOfFile).
/// </summary>
internal sealed class CArchiveException : System.Exception
{
    public readonly int m_cause;

    public CArchiveException(int cause)
    {
        m_cause = cause;
    }
}

internal unsafe partial class Module1
{
    internal sealed class CWndState
    {
        public nint hParent;
        public int nID;
        public string strText = "";
        public int nStyle;
        public bool blEnabled = true;
        public int nCheck;
        public nint hFont;
        public nint pWnd;
        public readonly Queue<tagMSG> queMessages = new Queue<tagMSG>();
    }

    internal sealed class CDCState
    {
        public int nBkMode = 2;
        public nint hSelected;
        public CRect rectFill;
        public uint clrFill;
    }

    internal const int AfxSig_end = 0;
    internal const int AfxSig_v = 1;
    internal const int AfxSig_hDWw = 2;
    internal const int AfxSig_lwl = 3;

    private static readonly object s_lock = new object();
    private static readonly List<string> s_rgStrings = new List<string> { "" };
    internal static readonly Dictionary<nint, CWndState> s_mapWindows = new Dictionary<nint, CWndState>();
    internal static readonly Dictionary<nint, CDCState> s_mapDCs = new Dictionary<nint, CDCState>();
    private static readonly Dictionary<nint, Thread> s_mapThreads = new Dictionary<nint, Thread>();
    private static int s_nLastHandle;

    /// <summary>
    /// Returns a zeroed block, rounded up so that an 8-byte handle read at the last 4 bytes of the
    /// 32-bit size stays inside it.
    /// </summary>
    internal static void* @new(uint nSize)
    {
        return NativeMemory.AllocZeroed((nuint)((nSize + 4u + 7u) & ~7u));
    }

    internal static void delete(void* pMemory)
    {
        NativeMemory.Free(pMemory);
    }

    internal static void ___CxxCallUnwindDelDtor(delegate*<void*, void> pfnDtor, void* pMemory)
    {
        pfnDtor(pMemory);
    }

    internal static void CString_Assign(ATL.CStringT* pDst, ATL.CStringT* pSrc)
    {
        pDst->m_nHandle = pSrc->m_nHandle;
    }

    internal static string CString_GetString(ATL.CStringT* pStr)
    {
        lock (s_lock)
            return s_rgStrings[pStr->m_nHandle];
    }

    internal static void CString_SetString(ATL.CStringT* pStr, string strText)
    {
        if (string.IsNullOrEmpty(strText))
        {
            pStr->m_nHandle = 0;
            return;
        }

        lock (s_lock)
        {
            s_rgStrings.Add(strText);
            pStr->m_nHandle = s_rgStrings.Count - 1;
        }
    }

    internal static void AfxThrowInvalidArgException()
    {
        throw new CInvalidArgException();
    }

    internal static void AfxThrowArchiveException(int cause, nint lpszArchiveName)
    {
        throw new CArchiveException(cause);
    }

    internal static void _AfxWriteArchive(CArchive* ar, void* lpBuf, uint nMax)
    {
        int nNeeded = ar->m_nPos + (int)nMax;

        if (nNeeded > ar->m_nCapacity)
        {
            ar->m_lpBuf = (byte*)NativeMemory.Realloc(ar->m_lpBuf, (nuint)nNeeded);
            ar->m_nCapacity = nNeeded;
        }

        NativeMemory.Copy(lpBuf, ar->m_lpBuf + ar->m_nPos, nMax);
        ar->m_nPos = nNeeded;

        if (nNeeded > ar->m_nLength)
            ar->m_nLength = nNeeded;
    }

    internal static uint _AfxReadArchive(CArchive* ar, void* lpBuf, uint nMax)
    {
        uint nRead = System.Math.Min(nMax, (uint)(ar->m_nLength - ar->m_nPos));

        NativeMemory.Copy(ar->m_lpBuf + ar->m_nPos, lpBuf, nRead);
        ar->m_nPos += (int)nRead;
        return nRead;
    }

    internal static void AFX_CArchive_WriteCount(CArchive* ar, uint dwCount)
    {
        _AfxWriteArchive(ar, &dwCount, 4u);
    }

    internal static uint AFX_CArchive_ReadCount(CArchive* ar)
    {
        uint dwCount = 0;

        if (_AfxReadArchive(ar, &dwCount, 4u) != 4u)
            AfxThrowArchiveException(3, 0);

        return dwCount;
    }

    /// <summary>
    /// CArray's SetSize for CWndArray: the count at +8, the allocated size at +12, the element
    /// buffer at +16 and the growth at +24. New elements are null.
    /// </summary>
    internal static void CWndArray_SetSize(CWndArray* This, int nNewSize, int nGrowBy)
    {
        if (nGrowBy >= 0)
            *(int*)((byte*)This + 24) = nGrowBy;

        int nMaxSize = *(int*)((byte*)This + 12);

        if (nNewSize > nMaxSize)
        {
            CWnd** pData = (CWnd**)NativeMemory.Realloc(*(void**)((byte*)This + 16), (nuint)(nNewSize * sizeof(CWnd*)));
            NativeMemory.Clear(pData + nMaxSize, (nuint)((nNewSize - nMaxSize) * sizeof(CWnd*)));
            *(CWnd***)((byte*)This + 16) = pData;
            *(int*)((byte*)This + 12) = nNewSize;
        }

        *(int*)((byte*)This + 8) = nNewSize;
    }

    /// <summary>
    /// Frees a CPlex chain: each block starts with the pointer to the next one.
    /// </summary>
    internal static void CPlex_FreeDataChain(void* pBlock)
    {
        while (pBlock != null)
        {
            void* pNext = *(void**)pBlock;
            delete(pBlock);
            pBlock = pNext;
        }
    }

    /// <summary>
    /// CList's AddTail: each node is a CPlex block of its own in the chain at +20. A node holds
    /// its next node at 0, its previous at 8 and the element at 16; the list keeps its head at +4
    /// and its tail at +12.
    /// </summary>
    internal static CServerNameList.CNode* CServerNameList_AddTail(CServerNameList* This, CServerName* newElement)
    {
        void** pBlock = (void**)@new(32u);
        *pBlock = *(void**)((byte*)This + 20);
        *(void**)((byte*)This + 20) = pBlock;

        byte* pNode = (byte*)(pBlock + 1);
        byte* pTail = *(byte**)((byte*)This + 12);

        *(byte**)(pNode + 8) = pTail;
        *(CServerName**)(pNode + 16) = newElement;

        if (pTail != null)
            *(byte**)pTail = pNode;

        else
            *(byte**)((byte*)This + 4) = pNode;

        *(byte**)((byte*)This + 12) = pNode;
        return (CServerNameList.CNode*)pNode;
    }

    internal static CWndState WndFind(HWND__* hWnd)
    {
        lock (s_lock)
            return s_mapWindows.GetValueOrDefault((nint)hWnd);
    }

    private static HWND__* WndHandle(void* pWnd)
    {
        return pWnd == null ? null : *(HWND__**)((byte*)pWnd + 32);
    }

    /// <summary>
    /// Makes a window for the object, a child of hParent with the control id, and writes its
    /// handle at +32 of the object.
    /// </summary>
    internal static HWND__* WndCreate(void* pWnd, HWND__* hParent, int nID)
    {
        lock (s_lock)
        {
            nint hWnd = ++s_nLastHandle;
            s_mapWindows[hWnd] = new CWndState { hParent = (nint)hParent, nID = nID, pWnd = (nint)pWnd };
            *(nint*)((byte*)pWnd + 32) = hWnd;
            return (HWND__*)hWnd;
        }
    }

    /// <summary>
    /// Removes the window and its children from the table and clears the objects' handles.
    /// </summary>
    private static void WndDestroy(nint hWnd)
    {
        lock (s_lock)
        {
            if (!s_mapWindows.Remove(hWnd, out CWndState state))
                return;

            *(nint*)((byte*)state.pWnd + 32) = 0;

            foreach (KeyValuePair<nint, CWndState> pair in new List<KeyValuePair<nint, CWndState>>(s_mapWindows))
            {
                if (pair.Value.hParent == hWnd)
                    WndDestroy(pair.Key);
            }
        }
    }

    /// <summary>
    /// A dialog's child control is made on its first look-up by id.
    /// </summary>
    internal static CWnd* CWnd_GetDlgItem(CWnd* This, int nID)
    {
        lock (s_lock)
        {
            CWndState state = WndFindChild(This, nID);

            if (state != null)
                return (CWnd*)state.pWnd;

            CWnd* pChild = (CWnd*)@new(40u);
            WndCreate(pChild, WndHandle(This), nID);
            return pChild;
        }
    }

    internal static int CWnd_GetDlgCtrlID(CWnd* This)
    {
        CWndState state = WndFind(WndHandle(This));
        return state == null ? 0 : state.nID;
    }

    internal static void CWnd_OnDestroy(void* This)
    {
        WndDestroy((nint)WndHandle(This));
    }

    /// <summary>
    /// The default handling of the message that closes a window: it is destroyed.
    /// </summary>
    internal static void CWnd_DefaultHandler(CWnd* This)
    {
        WndDestroy((nint)WndHandle(This));
    }

    /// <summary>
    /// There are no dialog templates: the dialog gets an empty window, and its controls are made
    /// on first look-up.
    /// </summary>
    internal static int CDialog_Create(CDialog* This, ushort* lpszTemplateName, CWnd* pParentWnd)
    {
        WndCreate(This, WndHandle(pParentWnd), 0);
        return 1;
    }

    internal static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
    {
        if (WndHandle(rControl) != null)
            return;

        CWndState state = WndFind(WndHandle(CWnd_GetDlgItem(pDX->m_pDlgWnd, nIDC)));
        *(nint*)((byte*)rControl + 32) = *(nint*)((byte*)state.pWnd + 32);
        state.pWnd = (nint)rControl;
    }

    internal static void DDX_Text(CDataExchange* pDX, int nIDC, ATL.CStringT* value)
    {
        CWndState state = WndFind(WndHandle(CWnd_GetDlgItem(pDX->m_pDlgWnd, nIDC)));

        if (pDX->m_bSaveAndValidate != 0)
            CString_SetString(value, state.strText);

        else
            state.strText = CString_GetString(value);
    }

    /// <summary>
    /// The radio group runs from nIDC over the following ids whose controls exist. Saving gives
    /// the index of the checked button, or -1; loading checks the button at the index and clears
    /// the others.
    /// </summary>
    internal static void DDX_Radio(CDataExchange* pDX, int nIDC, int* value)
    {
        CWnd* pDlg = pDX->m_pDlgWnd;

        if (pDX->m_bSaveAndValidate != 0)
        {
            *value = -1;

            CWndState state;

            for (int nIndex = 0; (state = WndFindChild(pDlg, nIDC + nIndex)) != null; nIndex++)
            {
                if (state.nCheck == 1)
                {
                    *value = nIndex;
                    break;
                }
            }
        }
        else
        {
            for (int nIndex = 0; nIndex <= *value || WndFindChild(pDlg, nIDC + nIndex) != null; nIndex++)
                CButton_SetCheck((CButton*)CWnd_GetDlgItem(pDlg, nIDC + nIndex), nIndex == *value ? 1 : 0);
        }
    }

    private static CWndState WndFindChild(CWnd* pDlg, int nID)
    {
        nint hParent = (nint)WndHandle(pDlg);

        lock (s_lock)
        {
            foreach (CWndState state in s_mapWindows.Values)
            {
                if (state.hParent == hParent && state.nID == nID)
                    return state;
            }
        }

        return null;
    }

    internal static int GetWindowLongW(HWND__* hWnd, int nIndex)
    {
        return nIndex == -16 ? WndFind(hWnd).nStyle : 0;
    }

    internal static int SetWindowLongW(HWND__* hWnd, int nIndex, int dwNewLong)
    {
        CWndState state = WndFind(hWnd);
        int nOld = state.nStyle;

        if (nIndex == -16)
            state.nStyle = dwNewLong;

        return nOld;
    }

    internal static int EnableWindow(HWND__* hWnd, int bEnable)
    {
        CWndState state = WndFind(hWnd);
        int bWasDisabled = state.blEnabled ? 0 : 1;

        state.blEnabled = bEnable != 0;
        return bWasDisabled;
    }

    internal static void SetWindowTextW(HWND__* hWnd, string lpString)
    {
        WndFind(hWnd).strText = lpString;
    }

    /// <summary>
    /// BM_SETCHECK (241) sets a button's check, WM_SETFONT (48) a window's font.
    /// </summary>
    internal static int SendMessageW(HWND__* hWnd, uint message, uint wParam, int lParam)
    {
        CWndState state = WndFind(hWnd);

        if (message == 241u)
            state.nCheck = (int)wParam;

        else if (message == 48u)
            state.hFont = (nint)wParam;

        return 0;
    }

    /// <summary>
    /// The stand-in's form of PeekMessage: takes the next message posted to the window, if any.
    /// </summary>
    internal static int PeekMessageW(tagMSG* lpMsg, HWND__* hWnd)
    {
        CWndState state = WndFind(hWnd);

        lock (s_lock)
            return state.queMessages.TryDequeue(out *lpMsg) ? 1 : 0;
    }

    internal static void WndPostMessage(HWND__* hWnd, uint message, ulong wParam, long lParam)
    {
        CWndState state = WndFind(hWnd);

        lock (s_lock)
            state.queMessages.Enqueue(new tagMSG { hwnd = hWnd, message = message, wParam = wParam, lParam = lParam });
    }

    internal static HDC__* GetDC(HWND__* hWnd)
    {
        lock (s_lock)
        {
            nint hDC = ++s_nLastHandle;
            s_mapDCs[hDC] = new CDCState();
            return (HDC__*)hDC;
        }
    }

    private static CDCState DCFind(HDC__* hDC)
    {
        lock (s_lock)
            return s_mapDCs[(nint)hDC];
    }

    internal static void* SelectObject(HDC__* hDC, void* hObject)
    {
        CDCState state = DCFind(hDC);
        nint hOld = state.hSelected;
        state.hSelected = (nint)hObject;
        return (void*)hOld;
    }

    internal static int CDC_SetBkMode(CDC* This, int nBkMode)
    {
        CDCState state = DCFind(This->m_hDC);
        int nOld = state.nBkMode;

        state.nBkMode = nBkMode;
        return nOld;
    }

    internal static void CDC_FillSolidRect(CDC* This, CRect* lpRect, uint clr)
    {
        CDCState state = DCFind(This->m_hDC);

        state.rectFill = *lpRect;
        state.clrFill = clr;
    }

    private static void* GdiCreateObject()
    {
        return (void*)Interlocked.Increment(ref s_nLastHandle);
    }

    internal static int CBrush_CreateSolidBrush(CBrush* This, uint crColor)
    {
        This->m_hObject = GdiCreateObject();
        return 1;
    }

    internal static int CFont_CreatePointFont(CFont* This, int nPointSize)
    {
        This->m_hObject = GdiCreateObject();
        return 1;
    }

    /// <summary>
    /// There is no exception link chain here: managed exceptions clean up after themselves.
    /// </summary>
    internal static void AfxTryCleanup()
    {
    }

    /// <summary>
    /// Builds a static message map linked to its base's. The entries end with AfxSig_end.
    /// </summary>
    internal static AFX_MSGMAP* AfxNewMessageMap(AFX_MSGMAP* pBaseMap, params AFX_MSGMAP_ENTRY[] rgEntries)
    {
        AFX_MSGMAP* pMap = (AFX_MSGMAP*)@new((uint)sizeof(AFX_MSGMAP));
        AFX_MSGMAP_ENTRY* pEntries = (AFX_MSGMAP_ENTRY*)@new((uint)((rgEntries.Length + 1) * sizeof(AFX_MSGMAP_ENTRY)));

        for (int nIndex = 0; nIndex < rgEntries.Length; nIndex++)
            pEntries[nIndex] = rgEntries[nIndex];

        pMap->pBaseMap = pBaseMap;
        pMap->lpEntries = pEntries;
        return pMap;
    }

    internal static AFX_MSGMAP_ENTRY AfxMsgEntry(uint nMessage, int nSig, void* pfn)
    {
        return new AFX_MSGMAP_ENTRY { nMessage = nMessage, nSig = nSig, pfn = pfn };
    }

    /// <summary>
    /// Looks the message up in the map and its bases and calls the handler by its signature.
    /// Returns 0 when no map has the message.
    /// </summary>
    internal static int CWnd_OnWndMsg(CWnd* This, AFX_MSGMAP* pMap, uint message, ulong wParam, long lParam, long* pResult)
    {
        for (; pMap != null; pMap = pMap->pBaseMap)
        {
            for (AFX_MSGMAP_ENTRY* pEntry = pMap->lpEntries; pEntry->nSig != AfxSig_end; pEntry++)
            {
                if (pEntry->nMessage != message)
                    continue;

                if (pEntry->nSig == AfxSig_v)
                    ((delegate*<CWnd*, void>)pEntry->pfn)(This);

                else if (pEntry->nSig == AfxSig_hDWw)
                {
                    AFX_CTLCOLOR* pCtl = (AFX_CTLCOLOR*)lParam;
                    *pResult = (long)((delegate*<CWnd*, CDC*, CWnd*, uint, HBRUSH__*>)pEntry->pfn)(This, pCtl->pDC, pCtl->pWnd, pCtl->nCtlType);
                }
                else
                    *pResult = ((delegate*<CWnd*, ulong, long, long>)pEntry->pfn)(This, wParam, lParam);

                return 1;
            }
        }

        return 0;
    }

    internal static CWinThread* AfxBeginThread(delegate*<void*, uint> pfnThreadProc, void* pParam)
    {
        nint pfn = (nint)pfnThreadProc;
        nint pArg = (nint)pParam;
        Thread thread = new Thread(() => ((delegate*<void*, uint>)pfn)((void*)pArg));
        CWinThread* pThread = (CWinThread*)@new((uint)sizeof(CWinThread));

        lock (s_lock)
        {
            nint hThread = ++s_nLastHandle;
            s_mapThreads[hThread] = thread;
            pThread->m_hThread = (void*)hThread;
        }

        thread.Start();
        return pThread;
    }

    /// <summary>
    /// Waits for a thread of AfxBeginThread to end; the stand-in always waits without limit.
    /// </summary>
    internal static uint WaitForSingleObject(void* hHandle, uint dwMilliseconds)
    {
        Thread thread;

        lock (s_lock)
            thread = s_mapThreads[(nint)hHandle];

        thread.Join();
        return 0;
    }
}
