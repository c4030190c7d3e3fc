/*
 * Registers or drops the CLR assemblies found in a folder of DLLs in a SQL Server's master
 * database, by driving a wizard-style property sheet and its pages from command-line arguments
 * rather than user clicks. Main builds the sheet and its pages and fills the instance page's
 * controls. It reads them back through data exchange, puts one server entry in the page's server
 * list and hands that list to a worker thread. For each entry, the worker copies the details into
 * a CInstalUninstalSP, which opens an SMO connection, enables CLR integration, makes master
 * trustworthy and then creates or drops the assemblies; it posts each result to the sheet. When
 * the worker ends, Main dispatches the sheet's queued messages through its message map so the
 * handler stores the status, which becomes the exit code. All objects are reached through fixed
 * byte offsets, so each getter, setter and constructor must agree on the same layout.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

internal unsafe partial class Module1
{
    /// <summary>
    /// Takes no object and reports the class descriptor that RuntimeClassMessageBoxBase yields.
    /// </summary>
    internal static CRuntimeClass* AfxGetObjectRuntimeClass()
    {
        return RuntimeClassMessageBoxBase();
    }

    /// <summary>
    /// Ignores rThis and returns the static CSysazoMessageBox map, which chains to the base message
    /// box map; ShowError passes it to DoModal so the WM_CLOSE entry applies to its boxes.
    /// </summary>
    internal static AFX_MSGMAP* AfxGetMessageMap(CSysazoMessageBox* rThis)
    {
        return GetMessageMapCSysazoMessageBox();
    }

    /// <summary>
    /// WM_CLOSE handler from the message box map: it reads the window style (GWL_STYLE, index -16),
    /// writes that same value back, and then lets CWnd_DefaultHandler process the close.
    /// </summary>
    internal static void AfxCloseMessageBoxCallBack(CSysazoMessageBox* This)
    {
        // Offset 32 holds the window handle in every window object this code touches;
        // EnableWindow, SetCheck, SetFont and Main read the handle at the same offset.
        int nStyle = GetWindowLongW(*(HWND__**)((byte*)This + 32), -16);
        SetWindowLongW(*(HWND__**)((byte*)This + 32), -16, nStyle);
        CWnd_DefaultHandler((CWnd*)This);
    }

    internal static CWnd** GetPtrInArray(CWndArray* This, int nIndex)
    {
        // The index must lie in [0, count), where the count is the int at offset 8 and the element
        // buffer is at offset 16.
        if (nIndex >= 0 && nIndex < *(int*)((byte*)This + 8))
            return *(CWnd***)((byte*)This + 16) + nIndex;

        // A negative index, or one equal to or above the count, ends here. With a count of 3,
        // index 2 returns the buffer plus 2 and index 3 throws.
        AfxThrowInvalidArgException();
        return null;
    }

    /// <summary>
    /// Enables the window through its handle at offset 32; CWnd_Enable calls this for any nonzero
    /// flag.
    /// </summary>
    internal static void CWnd_EnableWindow(CWnd* This)
    {
        EnableWindow(*(HWND__**)((byte*)This + 32), 1);
    }

    internal static void CWnd_DisableWindow(CWnd* This)
    {
        EnableWindow(*(HWND__**)((byte*)This + 32), 0);
    }

    /// <summary>
    /// Exchanges nothing; each page has its own exchange function, such as
    /// CSPInstancePage_DoDataExchange, that binds its controls and members.
    /// </summary>
    internal static void CWnd_DoDataExchange(CWnd* This, CDataExchange* pDX)
    {
    }

    /// <summary>
    /// The rect is four ints (left, top, right, bottom), and each side moves out by its own delta.
    /// For example, (10,10,50,40) inflated by (2,3,4,5) becomes (8,7,54,45).
    /// </summary>
    internal static void CRect_InflateRect(CRect* This, tagRECT* lpRect)
    {
        int* rect = (int*)This;
        int* delta = (int*)lpRect;

        rect[0] = rect[0] - delta[0];
        rect[1] = rect[1] - delta[1];
        rect[2] = rect[2] + delta[2];
        rect[3] = rect[3] + delta[3];
    }

    /// <summary>
    /// Sends BM_SETCHECK (241) with nCheck as wParam. Main uses it to pick one of the
    /// authentication radio buttons.
    /// </summary>
    internal static void CButton_SetCheck(CButton* This, int nCheck)
    {
        SendMessageW(*(HWND__**)((byte*)This + 32), 241u, (uint)nCheck, 0);
    }

    /// <summary>
    /// Sends WM_SETFONT (48). The font handle is read from offset 4 of the font object, the same
    /// offset OnCtlColor reads for its handles. A null font sends a null handle.
    /// </summary>
    internal static void CWnd_SetFont(CWnd* This, CFont* pFont, int bRedraw)
    {
        void* wParam;

        if (pFont == null)
            wParam = null;

        else
            wParam = *(void**)((byte*)pFont + 4);

        SendMessageW(*(HWND__**)((byte*)This + 32), 48u, (uint)wParam, bRedraw);
    }

    /// <summary>
    /// Bottom (offset 12) minus top (offset 4): a rect with top 10 and bottom 40 gives 30, and the
    /// result is negative when bottom lies above top.
    /// </summary>
    internal static int CRect_Height(CRect* This)
    {
        return *(int*)((byte*)This + 12) - *(int*)((byte*)This + 4);
    }

    /// <summary>
    /// Right (offset 8) minus left (offset 0): left 10 and right 50 give 40.
    /// </summary>
    internal static int CRect_Width(CRect* This)
    {
        return *(int*)((byte*)This + 8) - *(int*)This;
    }

    /// <summary>
    /// Moves each side inward by its own delta, the reverse of InflateRect: (10,10,50,40) deflated
    /// by (2,3,4,5) becomes (12,13,46,35), and inflating it again with the same delta restores the
    /// original.
    /// </summary>
    internal static void CRect_DeflateRect(CRect* This, tagRECT* lpRect)
    {
        int* rect = (int*)This;
        int* delta = (int*)lpRect;

        rect[0] = rect[0] + delta[0];
        rect[1] = rect[1] + delta[1];
        rect[2] = rect[2] - delta[2];
        rect[3] = rect[3] - delta[3];
    }

    /// <summary>
    /// Stores left, top, right and bottom at offsets 0, 4, 8 and 12, the order that Width and
    /// Height read. It returns p so a call can be used as an expression.
    /// </summary>
    internal static CRect* CRect_Construct(CRect* p, int l, int t, int r, int b)
    {
        int* rect = (int*)p;

        rect[0] = l;
        rect[1] = t;
        rect[2] = r;
        rect[3] = b;

        return p;
    }

    /// <summary>
    /// cx goes to offset 0 and cy to offset 4; p is returned for use in expressions.
    /// </summary>
    internal static CSize* CSize_Construct(CSize* psize, int initCX, int initCY)
    {
        int* size = (int*)psize;

        size[0] = initCX;
        size[1] = initCY;

        return psize;
    }

    /// <summary>
    /// The low bit of the archive's mode word at offset 24 selects the direction: clear writes the
    /// pointer array and set reads it back into the same buffer.
    /// </summary>
    internal static void SerializeElements(CArchive* ar, CWnd** pElements, int nCount)
    {
        // A zero count with a null buffer is accepted and moves no bytes; a nonzero count needs a
        // buffer.
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        uint nRemaining = (uint)nCount;
        CWnd** pData = pElements;

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            while (nRemaining > 0u)
            {
                // Each chunk is capped at 0x1FFFFFFF elements.
                uint nChunk = nRemaining >= 536870911u ? 536870911u : nRemaining;
                // Each element is a pointer, so the raw pointer values are written, not the windows
                // they point to.
                _AfxWriteArchive(ar, pData, nChunk * (uint)sizeof(CWnd*));
                // Advancing by the bytes just written lets a count above the cap continue in the
                // next chunk; for example, 10 elements go out as one chunk of 10.
                nRemaining -= nChunk;
                pData = (CWnd**)((byte*)pData + nChunk * (uint)sizeof(CWnd*));
            }
        }
        else
        {
            while (nRemaining > 0u)
            {
                uint nChunk = nRemaining >= 536870911u ? 536870911u : nRemaining;
                uint nBytes = nChunk * (uint)sizeof(CWnd*);

                // A read that returns fewer bytes than asked for raises the archive exception with
                // cause 3, so a truncated archive does not leave a half-filled array looking
                // complete.
                if (_AfxReadArchive(ar, pData, nBytes) != nBytes)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }

                nRemaining -= nChunk;
                pData = (CWnd**)((byte*)pData + nBytes);
            }
        }
    }

    /// <summary>
    /// The count must come before the elements in the archive. On loading, SetSize (growth -1)
    /// resizes the buffer at offset 16 to that count before SerializeElements reads into it.
    /// </summary>
    internal static void CWndArray_Serialize(CWndArray* This, CArchive* ar)
    {
        if ((*(int*)((byte*)ar + 24) & 1) == 0)
            AFX_CArchive_WriteCount(ar, (uint)*(int*)((byte*)This + 8));

        else
        {
            uint nSize = AFX_CArchive_ReadCount(ar);
            CWndArray_SetSize(This, (int)nSize, -1);
        }

        // On either path, this reads the count at offset 8 and the buffer at offset 16 after the
        // branch, so on load it uses the freshly resized array.
        SerializeElements(ar, *(CWnd***)((byte*)This + 16), *(int*)((byte*)This + 8));
    }

    internal static void CObject_AssertValid(CObject* This)
    {
        return;
    }

    internal static void DeleteMemory(void* p)
    {
        delete(p);
    }

    /// <summary>
    /// Serializes nothing for the base object; CWndArray_Serialize writes or reads its own count
    /// and elements.
    /// </summary>
    internal static void CObject_Serialize(CObject* This, CArchive* ar)
    {
        return;
    }

    internal static void CObject_CheckValid(CObject* This)
    {
        return;
    }

    internal static void CObject_Dump(CObject* This, CDumpContext* dc)
    {
        return;
    }

    /// <summary>
    /// Returns the COLORREF 0 (black) whatever bActive is.
    /// </summary>
    internal static uint CSysazoVisualManager_GetDisabledTextColor(CSysazoVisualManager* This, int bActive)
    {
        return 0;
    }

    /// <summary>
    /// Allocates 1232 bytes and constructs the manager in place. bRes turns true on both branches
    /// only after they finish. Main installs the result as the default visual manager.
    /// </summary>
    internal static CObject* CSysazoVisualManager_CreateObject()
    {
        CSysazoVisualManager* pMemory = (CSysazoVisualManager*)@new(1232u);
        bool bRes = false;
        CSysazoVisualManager* pObject;

        try
        {
            if (pMemory != null)
            {
                pObject = CSysazoVisualManager_Construct(pMemory);
                bRes = true;
            }
            else
            {
                pObject = null;
                bRes = true;
            }
        }
        finally
        {
            // bRes is still false only when construction threw, so the raw block is freed then; a
            // null allocation returns a null object with nothing to free.
            if (!bRes)
                ___CxxCallUnwindDelDtor(&DeleteMemory, pMemory);
        }

        return (CObject*)pObject;
    }

    internal static CRuntimeClass* CSysazoVisualManager_GetBaseClass()
    {
        return RuntimeClassVisualManagerBase();
    }

    /// <summary>
    /// Clears the int at offset 40 of the tooltip parameters and returns 1 to report the tooltip as
    /// handled.
    /// </summary>
    internal static int CSysazoVisualManager_OnFillTooltip(CSysazoVisualManager* This, CBCGPToolTipParams* pParams, uint nType)
    {
        *(int*)((byte*)pParams + 40) = 0;
        return 1;
    }

    /// <summary>
    /// Casts This to the VS2012 manager so that manager's header background drawing is used
    /// unchanged.
    /// </summary>
    internal static void CSysazoVisualManager_OnFillHeaderCtrlBackground(CSysazoVisualManager* This, CBCGPHeaderCtrl* pCtrl, CDC* pDC, CRect* rect, int bIsPressed, int bIsHighlighted)
    {
        CBCGPVisualManagerVS2012_OnFillHeaderCtrlBackground((CBCGPVisualManagerVS2012*)This, pCtrl, pDC, rect, bIsPressed, bIsHighlighted);
    }

    /// <summary>
    /// Casts This to the 2013 manager and returns whatever its filter-button drawing returns.
    /// </summary>
    internal static int CSysazoVisualManager_OnFillGridFilterButton(CSysazoVisualManager* This, CBCGPGridCtrl* pCtrl, CDC* pDC, CRect rect, int bPressed)
    {
        return CBCGPVisualManager2013_OnFillGridFilterButton((CBCGPVisualManager2013*)This, pCtrl, pDC, rect, bPressed);
    }

    /// <summary>
    /// Returning 0 reports the grid filter buttons as not flat.
    /// </summary>
    internal static int CSysazoVisualManager_AreFlatGridFilterButtons(CSysazoVisualManager* This)
    {
        return 0;
    }

    /// <summary>
    /// Same chunked write or read as the CWnd* overload, applied to an array of button pointers.
    /// </summary>
    internal static void SerializeElements(CArchive* ar, CBCGPButton** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        uint nRemaining = (uint)nCount;
        CBCGPButton** pData = pElements;

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            while (nRemaining > 0u)
            {
                uint nChunk = nRemaining >= 536870911u ? 536870911u : nRemaining;
                _AfxWriteArchive(ar, pData, nChunk * (uint)sizeof(CBCGPButton*));
                nRemaining -= nChunk;
                pData = (CBCGPButton**)((byte*)pData + nChunk * (uint)sizeof(CBCGPButton*));
            }
        }
        else
        {
            while (nRemaining > 0u)
            {
                uint nChunk = nRemaining >= 536870911u ? 536870911u : nRemaining;
                uint nBytes = nChunk * (uint)sizeof(CBCGPButton*);

                if (_AfxReadArchive(ar, pData, nBytes) != nBytes)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }

                nRemaining -= nChunk;
                pData = (CBCGPButton**)((byte*)pData + nBytes);
            }
        }
    }

    /// <summary>
    /// The list's head is at offset 4, tail at 8, count at 12, free list at 16 and block chain at
    /// 20. The walk follows the next link kept in each node's first field.
    /// </summary>
    internal static void CButtonList_FreeNodes(CButtonList* This)
    {
        CButtonList.CNode* pNode = *(CButtonList.CNode**)((byte*)This + 4);

        while (pNode != null)
            pNode = *(CButtonList.CNode**)pNode;

        *(int*)((byte*)This + 12) = 0;
        *(int*)((byte*)This + 16) = 0;
        *(int*)((byte*)This + 8) = 0;
        *(int*)((byte*)This + 4) = 0;

        // Nodes are carved from the blocks in this chain, so freeing it releases their memory
        // together; the pointer is then cleared so the list holds no stale block.
        CPlex_FreeDataChain(*(void**)((byte*)This + 20));
        *(void**)((byte*)This + 20) = null;
    }

    internal static void CComputerInfo_SetSADetails(CComputerInfo* This, ATL.CStringT* crstrDomainName, ATL.CStringT* crstrDomainCompName, ATL.CStringT* crstrUserName, ATL.CStringT* crstrDomainCompPassword)
    {
        CString_Assign((ATL.CStringT*)This, crstrDomainName);
        CString_Assign((ATL.CStringT*)((byte*)This + 4), crstrDomainCompName);
        CString_Assign((ATL.CStringT*)((byte*)This + 8), crstrUserName);
        CString_Assign((ATL.CStringT*)((byte*)This + 12), crstrDomainCompPassword);
    }

    /// <summary>
    /// Copies the same four slots back out, in the same order SetSADetails fills them.
    /// </summary>
    internal static void CComputerInfo_GetSADetails(CComputerInfo* This, ATL.CStringT* rstrDomainName, ATL.CStringT* rstrDomainCompName, ATL.CStringT* rstrUserName, ATL.CStringT* rstrDomainCompPassword)
    {
        CString_Assign(rstrDomainName, (ATL.CStringT*)This);
        CString_Assign(rstrDomainCompName, (ATL.CStringT*)((byte*)This + 4));
        CString_Assign(rstrUserName, (ATL.CStringT*)((byte*)This + 8));
        CString_Assign(rstrDomainCompPassword, (ATL.CStringT*)((byte*)This + 12));
    }

    /// <summary>
    /// The authentication is a ushort at offset 4 (0 Windows, 1 SQL login). Server, login, password
    /// and action strings follow at 8, 12, 16 and 20; Main passes the install or uninstall argument
    /// as the action.
    /// </summary>
    internal static void CServerName_SetServerNameDetails(CServerName* This, ushort* rdwAuthentication, ATL.CStringT* rstrServerName, ATL.CStringT* rstrLoginName, ATL.CStringT* rstrPassword, ATL.CStringT* rstrInstalAction)
    {
        *(ushort*)((byte*)This + 4) = *rdwAuthentication;
        CString_Assign((ATL.CStringT*)((byte*)This + 8), rstrServerName);
        CString_Assign((ATL.CStringT*)((byte*)This + 12), rstrLoginName);
        CString_Assign((ATL.CStringT*)((byte*)This + 16), rstrPassword);
        CString_Assign((ATL.CStringT*)((byte*)This + 20), rstrInstalAction);
    }

    internal static void CServerName_GetServerNameDetails(CServerName* This, ushort* rdwAuthentication, ATL.CStringT* rstrServerName, ATL.CStringT* rstrLoginName, ATL.CStringT* rstrPassword, ATL.CStringT* rstrInstalAction)
    {
        *rdwAuthentication = *(ushort*)((byte*)This + 4);
        CString_Assign(rstrServerName, (ATL.CStringT*)((byte*)This + 8));
        CString_Assign(rstrLoginName, (ATL.CStringT*)((byte*)This + 12));
        CString_Assign(rstrPassword, (ATL.CStringT*)((byte*)This + 16));
        CString_Assign(rstrInstalAction, (ATL.CStringT*)((byte*)This + 20));
    }

    /// <summary>
    /// The location is kept as an int at offset 24, which ThreadProc reads back through the getter
    /// and copies into each installer.
    /// </summary>
    internal static void CServerName_SetServerComputerLocation(CServerName* This, ENServerComputerLocation enServerComputerLocation)
    {
        *(int*)((byte*)This + 24) = (int)enServerComputerLocation;
    }

    internal static ENServerComputerLocation CServerName_GetServerComputerLocation(CServerName* This)
    {
        return (ENServerComputerLocation)(*(int*)((byte*)This + 24));
    }

    /// <summary>
    /// Allocates the finish page's 756 bytes and constructs it in place. The finally frees the raw
    /// block only if construction throws.
    /// </summary>
    internal static CObject* CSPFinishPage_CreateObject()
    {
        CSPFinishPage* pMemory = (CSPFinishPage*)@new(756u);
        bool bRes = false;
        CSPFinishPage* pObject;

        try
        {
            if (pMemory != null)
            {
                pObject = CSPFinishPage_Construct(pMemory);
                bRes = true;
            }
            else
            {
                pObject = null;
                bRes = true;
            }
        }
        finally
        {
            if (!bRes)
                ___CxxCallUnwindDelDtor(&DeleteMemory, pMemory);
        }

        return (CObject*)pObject;
    }

    internal static CRuntimeClass* CSPFinishPage_GetBaseClass()
    {
        return RuntimeClassCBCGPPropertyPage();
    }

    /// <summary>
    /// DDX_Control binds dialog control 3014 to the member at offset 496 and control 3009 to the
    /// member at 612.
    /// </summary>
    internal static void CSPFinishPage_DoDataExchange(CSPFinishPage* This, CDataExchange* pDX)
    {
        DDX_Control(pDX, 3014, (CWnd*)((byte*)This + 496));
        DDX_Control(pDX, 3009, (CWnd*)((byte*)This + 612));
    }

    internal static AFX_MSGMAP* CSPFinishPage_GetMessageMap(CSPFinishPage* This)
    {
        return GetMessageMapCSPFinishPage();
    }

    /// <summary>
    /// Forwards to the base page; OnInstalUninstal calls this directly to bring up the finish page
    /// once a result arrives.
    /// </summary>
    internal static int CSPFinishPage_OnSetActive(CSPFinishPage* This)
    {
        return CBCGPPropertyPage_OnSetActive((CBCGPPropertyPage*)This);
    }

    /// <summary>
    /// Answers WM_CTLCOLOR for the finish page. The base handler runs for its side effects, but its
    /// brush is not used. The page's own white brush is returned instead.
    /// </summary>
    internal static HBRUSH__* CSPFinishPage_OnCtlColor(CSPFinishPage* This, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        CBCGPPropertyPage_OnCtlColor((CBCGPPropertyPage*)This, pDC, pWnd, nCtlColor);
        // Mode 1 (TRANSPARENT) lets the page's brush show behind control text.
        CDC_SetBkMode(pDC, 1);

        // Only controls with ID -1, the MFC IDC_STATIC value, get the page's 9-point font selected
        // into the DC; other controls keep their own font.
        if (CWnd_GetDlgCtrlID(pWnd) == -1)
        {
            CGdiObject* pObject = (CGdiObject*)((byte*)This + 748);
            if (pObject != null)
            {
                // A GDI object keeps its handle at offset 4, and the DC keeps its own at offset 4
                // too; a font that was never created has a null handle and is not selected.
                void* hObject = *(void**)((byte*)pObject + 4);
                if (hObject != null)
                    SelectObject(*(HDC__**)((byte*)pDC + 4), hObject);
            }
        }

        CBrush* pBrush = (CBrush*)((byte*)This + 740);
        HBRUSH__* hBrush;

        if (pBrush == null)
            hBrush = null;

        else
            hBrush = *(HBRUSH__**)((byte*)pBrush + 4);

        return hBrush;
    }

    /// <summary>
    /// Turns the numeric template ID into the pointer form that the string overload accepts, with
    /// the ID in the low 16 bits; an ID of 3000 becomes the pointer value 3000.
    /// </summary>
    internal static int CDialog_Create(CDialog* This, uint nIDTemplate, CWnd* pParentWnd)
    {
        return CDialog_Create(This, (ushort*)(ushort)nIDTemplate, pParentWnd);
    }

    internal static CRuntimeClass* CSPInstanceCompInfo_GetBaseClass()
    {
        return RuntimeClassCBCGPPropertyPage();
    }

    /// <summary>
    /// Binds dialog control 3018 to the member at offset 496.
    /// </summary>
    internal static void CSPInstanceCompInfo_DoDataExchange(CSPInstanceCompInfo* This, CDataExchange* pDX)
    {
        DDX_Control(pDX, 3018, (CWnd*)((byte*)This + 496));
    }

    internal static AFX_MSGMAP* CSPInstanceCompInfo_GetMessageMap(CSPInstanceCompInfo* This)
    {
        return GetMessageMapCSPInstanceCompInfo();
    }

    /// <summary>
    /// The same WM_CTLCOLOR handling as the finish page, with the brush at 2448 and the font at
    /// 2456 that CSPInstanceCompInfo_Construct creates.
    /// </summary>
    internal static HBRUSH__* CSPInstanceCompInfo_OnCtlColor(CSPInstanceCompInfo* This, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        CBCGPPropertyPage_OnCtlColor((CBCGPPropertyPage*)This, pDC, pWnd, nCtlColor);
        CDC_SetBkMode(pDC, 1);

        if (CWnd_GetDlgCtrlID(pWnd) == -1)
        {
            CGdiObject* pObject = (CGdiObject*)((byte*)This + 2456);
            if (pObject != null)
            {
                void* hObject = *(void**)((byte*)pObject + 4);
                if (hObject != null)
                    SelectObject(*(HDC__**)((byte*)pDC + 4), hObject);
            }
        }

        CBrush* pBrush = (CBrush*)((byte*)This + 2448);
        HBRUSH__* hBrush;

        if (pBrush == null)
            hBrush = null;

        else
            hBrush = *(HBRUSH__**)((byte*)pBrush + 4);

        return hBrush;
    }

    /// <summary>
    /// Registered for WM_DESTROY (0x2) in this page's map; it passes straight to the base window's
    /// destroy handling.
    /// </summary>
    internal static void CSPInstanceCompInfo_OnDestroy(CSPInstanceCompInfo* This)
    {
        CWnd_OnDestroy(This);
    }

    /// <summary>
    /// Allocates 1744 bytes for the instance page and constructs it in place; CSPSheet_Construct
    /// stores the result at 23936, where Main reads it as the instance page.
    /// </summary>
    internal static CObject* CSPInstancePage_CreateObject()
    {
        CSPInstancePage* pMemory = (CSPInstancePage*)@new(1744u);
        bool bRes = false;
        CSPInstancePage* pObject;

        try
        {
            if (pMemory != null)
            {
                pObject = CSPInstancePage_Construct(pMemory);
                bRes = true;
            }
            else
            {
                pObject = null;
                bRes = true;
            }
        }
        finally
        {
            if (!bRes)
                ___CxxCallUnwindDelDtor(&DeleteMemory, pMemory);
        }

        return (CObject*)pObject;
    }

    internal static CRuntimeClass* CSPInstancePage_GetBaseClass()
    {
        return RuntimeClassCBCGPPropertyPage();
    }

    /// <summary>
    /// Direction follows pDX: Main sets save-and-validate, so the control texts are copied into the
    /// strings at 1664, 1668 and 1672. DDX_Radio stores the index of the checked button, counted
    /// from 3003, into the int at 1676.
    /// </summary>
    internal static void CSPInstancePage_DoDataExchange(CSPInstancePage* This, CDataExchange* pDX)
    {
        DDX_Text(pDX, 3015, (ATL.CStringT*)((byte*)This + 1664));
        DDX_Text(pDX, 3006, (ATL.CStringT*)((byte*)This + 1668));
        DDX_Text(pDX, 3005, (ATL.CStringT*)((byte*)This + 1672));
        DDX_Radio(pDX, 3003, (int*)((byte*)This + 1676));
    }

    internal static AFX_MSGMAP* CSPInstancePage_GetMessageMap(CSPInstancePage* This)
    {
        return GetMessageMapCSPInstancePage();
    }

    /// <summary>
    /// Trace: a status of 1 first disables both edits and then enables them, so they end enabled; a
    /// status of 0 skips the first step and disables them. Main passes the radio value, so only an
    /// SQL login leaves the login and password fields enabled.
    /// </summary>
    internal static void CSPInstancePage_OnRbOption(CSPInstancePage* This, int* rbStatus)
    {
        if (*rbStatus == 1)
        {
            CWnd_Enable(CWnd_GetDlgItem((CWnd*)This, 3005), 0);
            CWnd_Enable(CWnd_GetDlgItem((CWnd*)This, 3006), 0);
        }

        CWnd_Enable(CWnd_GetDlgItem((CWnd*)This, 3005), *rbStatus);
        CWnd_Enable(CWnd_GetDlgItem((CWnd*)This, 3006), *rbStatus);
    }

    /// <summary>
    /// Returns the list pointer at offset 1680 that CSPInstancePage_Construct allocated; Main and
    /// the worker both use this same list.
    /// </summary>
    internal static CServerNameList* CSPInstancePage_GetServerNameList(CSPInstancePage* This)
    {
        return *(CServerNameList**)((byte*)This + 1680);
    }

    internal static HBRUSH__* CSPInstancePage_OnCtlColor(CSPInstancePage* This, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        CBCGPPropertyPage_OnCtlColor((CBCGPPropertyPage*)This, pDC, pWnd, nCtlColor);
        CDC_SetBkMode(pDC, 1);

        if (CWnd_GetDlgCtrlID(pWnd) == -1)
        {
            CGdiObject* pObject = (CGdiObject*)((byte*)This + 1732);
            if (pObject != null)
            {
                void* hObject = *(void**)((byte*)pObject + 4);
                if (hObject != null)
                    SelectObject(*(HDC__**)((byte*)pDC + 4), hObject);
            }
        }

        CBrush* pBrush = (CBrush*)((byte*)This + 1724);
        HBRUSH__* hBrush;

        if (pBrush == null)
            hBrush = null;

        else
            hBrush = *(HBRUSH__**)((byte*)pBrush + 4);

        return hBrush;
    }

    /// <summary>
    /// Same layout and release steps as the button list; Main calls this at the end to free the
    /// page's server list.
    /// </summary>
    internal static void CServerNameList_FreeNodes(CServerNameList* This)
    {
        CServerNameList.CNode* pNode = *(CServerNameList.CNode**)((byte*)This + 4);

        while (pNode != null)
            pNode = *(CServerNameList.CNode**)pNode;

        *(int*)((byte*)This + 12) = 0;
        *(int*)((byte*)This + 16) = 0;
        *(int*)((byte*)This + 8) = 0;
        *(int*)((byte*)This + 4) = 0;

        CPlex_FreeDataChain(*(void**)((byte*)This + 20));
        *(void**)((byte*)This + 20) = null;
    }

    /// <summary>
    /// Pointers to server entries are archived as raw pointer values, in chunks of at most
    /// 0x1FFFFFFF elements.
    /// </summary>
    internal static void SerializeElements(CArchive* ar, CServerName** pElements, int nCount)
    {
        // A zero count with a null buffer moves no bytes; a nonzero count needs a buffer.
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        uint nRemaining = (uint)nCount;
        CServerName** pData = pElements;

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            while (nRemaining > 0u)
            {
                uint nChunk = nRemaining >= 536870911u ? 536870911u : nRemaining;
                _AfxWriteArchive(ar, pData, nChunk * (uint)sizeof(CServerName*));
                nRemaining -= nChunk;
                pData = (CServerName**)((byte*)pData + nChunk * (uint)sizeof(CServerName*));
            }
        }
        else
        {
            while (nRemaining > 0u)
            {
                uint nChunk = nRemaining >= 536870911u ? 536870911u : nRemaining;
                uint nBytes = nChunk * (uint)sizeof(CServerName*);

                // A short read raises the archive exception, so a truncated archive does not leave
                // the server pointers half filled.
                if (_AfxReadArchive(ar, pData, nBytes) != nBytes)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }

                nRemaining -= nChunk;
                pData = (CServerName**)((byte*)pData + nBytes);
            }
        }
    }

    /// <summary>
    /// Fills the sheet's whole client rect with refColor through DrawSheetBackground; the rect is
    /// passed by value.
    /// </summary>
    internal static void CSPRegDllApp_ApplyLook(CSPRegDllApp* This, CDC* pDCSheet, CRect rectSheetClient, uint refColor)
    {
        DrawSheetBackground(pDCSheet, rectSheetClient, refColor);
    }

    /// <summary>
    /// The thread data is the 40-byte block Main allocates. Parent window is at 4, folder at 12,
    /// status at 16, computer info at 20, server list at 28 and the version flag at 36. Each
    /// accessor touches only its own offset.
    /// </summary>
    internal static CServerNameList* CAddSPThreadData_GetServerNameList(CAddSPThreadData* This)
    {
        return *(CServerNameList**)((byte*)This + 28);
    }

    /// <summary>
    /// Stores the pointer, not a copy, so the worker walks the same list that the instance page
    /// holds and Main frees afterwards.
    /// </summary>
    internal static void CAddSPThreadData_SetServerNameList(CAddSPThreadData* This, CServerNameList* rpServerNameList)
    {
        *(CServerNameList**)((byte*)This + 28) = rpServerNameList;
    }

    internal static void CAddSPThreadData_SetParentWnd(CAddSPThreadData* This, CWnd* pParent)
    {
        *(CWnd**)((byte*)This + 4) = pParent;
    }

    internal static CWnd* CAddSPThreadData_GetParentWnd(CAddSPThreadData* This)
    {
        return *(CWnd**)((byte*)This + 4);
    }

    /// <summary>
    /// Copies the folder string in; the worker copies it out again into each installer.
    /// </summary>
    internal static void CAddSPThreadData_SetSPDllDirPath(CAddSPThreadData* This, ATL.CStringT* rstrSPDllDirPath)
    {
        CString_Assign((ATL.CStringT*)((byte*)This + 12), rstrSPDllDirPath);
    }

    internal static void CAddSPThreadData_GetSPDllDirPath(CAddSPThreadData* This, ATL.CStringT* rstrSPDllDirPath)
    {
        CString_Assign(rstrSPDllDirPath, (ATL.CStringT*)((byte*)This + 12));
    }

    /// <summary>
    /// The worker writes each server's result here, so after several servers the field holds only
    /// the last result.
    /// </summary>
    internal static void CAddSPThreadData_SetInstalUninstalStatus(CAddSPThreadData* This, int bStatus)
    {
        *(int*)((byte*)This + 16) = bStatus;
    }

    /// <summary>
    /// On first call, allocates a 16-byte info and keeps it at offset 20; later calls reuse it and
    /// overwrite its four strings.
    /// </summary>
    internal static void CAddSPThreadData_SetComputerInfo(CAddSPThreadData* This, CComputerInfo* crComputerInfo)
    {
        if (null == *(CComputerInfo**)((byte*)This + 20))
        {
            CComputerInfo* pMemory = (CComputerInfo*)@new(16u);
            bool bRes = false;
            CComputerInfo* pInfo;

            try
            {
                if (pMemory != null)
                {
                    pInfo = CComputerInfo_Construct(pMemory);
                    bRes = true;
                }
                else
                {
                    pInfo = null;
                    bRes = true;
                }
            }
            finally
            {
                // The raw block is freed only when construction threw and left bRes false.
                if (!bRes)
                    delete(pMemory);
            }

            *(CComputerInfo**)((byte*)This + 20) = pInfo;
        }

        CComputerInfo_Assign(*(CComputerInfo**)((byte*)This + 20), crComputerInfo);
    }

    /// <summary>
    /// Copies each of the four strings at 0, 4, 8 and 12 and returns This so calls can chain.
    /// </summary>
    internal static CComputerInfo* CComputerInfo_Assign(CComputerInfo* This, CComputerInfo* crComputerInfo)
    {
        CString_Assign((ATL.CStringT*)This, (ATL.CStringT*)crComputerInfo);
        CString_Assign((ATL.CStringT*)((byte*)This + 4), (ATL.CStringT*)((byte*)crComputerInfo + 4));
        CString_Assign((ATL.CStringT*)((byte*)This + 8), (ATL.CStringT*)((byte*)crComputerInfo + 8));
        CString_Assign((ATL.CStringT*)((byte*)This + 12), (ATL.CStringT*)((byte*)crComputerInfo + 12));

        return This;
    }

    /// <summary>
    /// When no info was ever set, rComputerInfo keeps whatever it held; ThreadProc's fresh object
    /// would then stay as constructed.
    /// </summary>
    internal static void CAddSPThreadData_GetComputerInfo(CAddSPThreadData* This, CComputerInfo* rComputerInfo)
    {
        CComputerInfo* pLeftComputerInfo = *(CComputerInfo**)((byte*)This + 20);

        if (pLeftComputerInfo != null)
            CComputerInfo_Assign(rComputerInfo, pLeftComputerInfo);
    }

    /// <summary>
    /// Main passes 1 when the runtime's major version is 4 or above; the flag is kept at offset 36
    /// of the thread data.
    /// </summary>
    internal static void CAddSPThreadData_SetIsDotNetFrmWrk4p0Exist(CAddSPThreadData* This, int blIsDNetFrmWrk4p0Exist)
    {
        *(int*)((byte*)This + 36) = blIsDNetFrmWrk4p0Exist;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CInstalUninstalSP_AddUninstalDllSP(CInstalUninstalSP* This, ushort* rwAuthentication, ATL.CStringT* rstrServerName, ATL.CStringT* rstrUserName, ATL.CStringT* rstrPassword, CWnd* rpWnd)
    {
        // PrepareServer has to run first: it stores the Server handle at offset 24 that every
        // later step reads. SQL errors in the two prepare steps are shown but do not stop the
        // steps after them, so only the final step decides the result.
        CInstalUninstalSP_PrepareServer(This, rwAuthentication, rstrServerName, rstrUserName, rstrPassword, rpWnd);
        CInstalUninstalSP_PrepareDatabase(This, rwAuthentication, rstrServerName, rstrUserName, rstrPassword, rpWnd);

        // This computer selects the local path, and any other location selects the remote path.
        if (*(int*)((byte*)This + 8) == (int)ENServerComputerLocation.enThisComputer)
            return CInstalUninstalSP_AddUninstalOnLocal(This, rwAuthentication, rstrServerName, rstrUserName, rstrPassword, rpWnd);

        else
            return CInstalUninstalSP_AddUninstalOnRemote(This, rwAuthentication, rstrServerName, rstrUserName, rstrPassword, rpWnd);
    }

    /// <summary>
    /// The folder at offset 4 is the directory that AddUninstalAssemblies searches for *.dll files.
    /// </summary>
    internal static void CInstalUninstalSP_SetSPDllDirPath(CInstalUninstalSP* This, ATL.CStringT* rstrSPDllDirPath)
    {
        CString_Assign((ATL.CStringT*)((byte*)This + 4), rstrSPDllDirPath);
    }

    /// <summary>
    /// The location at offset 8 chooses the local or remote path here, and decides in PrepareServer
    /// whether Windows authentication runs under the computer info's account.
    /// </summary>
    internal static void CInstalUninstalSP_SetServerComputerLocation(CInstalUninstalSP* This, ENServerComputerLocation enServerComputerLocation)
    {
        *(int*)((byte*)This + 8) = (int)enServerComputerLocation;
    }

    /// <summary>
    /// The same lazy creation as the thread data's setter, with the info pointer at offset 12,
    /// which PrepareServer reads for the domain account.
    /// </summary>
    internal static void CInstalUninstalSP_SetComputerInfo(CInstalUninstalSP* This, CComputerInfo* crComputerInfo)
    {
        if (null == *(CComputerInfo**)((byte*)This + 12))
        {
            CComputerInfo* pMemory = (CComputerInfo*)@new(16u);
            bool bRes = false;
            CComputerInfo* pInfo;

            try
            {
                if (pMemory != null)
                {
                    pInfo = CComputerInfo_Construct(pMemory);
                    bRes = true;
                }
                else
                {
                    pInfo = null;
                    bRes = true;
                }
            }
            finally
            {
                if (!bRes)
                    delete(pMemory);
            }

            *(CComputerInfo**)((byte*)This + 12) = pInfo;
        }

        CComputerInfo_Assign(*(CComputerInfo**)((byte*)This + 12), crComputerInfo);
    }

    internal static uint CWinApp_GetActivateAppMsg(CWinApp* This)
    {
        return 5000u;
    }

    internal static void* CWinApp_GetExtraData(CWinApp* This)
    {
        return null;
    }

    internal static uint CWinApp_GetDefaultValue(CWinApp* This)
    {
        return 0;
    }

    /// <summary>
    /// Each flag test returns the masked bit itself, not 1. With flags 0x24 at offset 172,
    /// IsAutomation returns 0x20, CheckShellCommand returns 4 and the rest return 0, so callers
    /// have to test for nonzero.
    /// </summary>
    internal static int IsAutomation(CWinApp* This)
    {
        return *(int*)((byte*)This + 172) & 0x20;
    }

    internal static int HasPermission(CWinApp* This)
    {
        return *(int*)((byte*)This + 172) & 0x10;
    }

    internal static int IsInvisible(CWinApp* This)
    {
        return *(int*)((byte*)This + 172) & 0x8;
    }

    internal static int CheckShellCommand(CWinApp* This)
    {
        return *(int*)((byte*)This + 172) & 0x4;
    }

    internal static int IsFlag2Set(CWinApp* This)
    {
        return *(int*)((byte*)This + 172) & 0x2;
    }

    internal static int IsFlag1Set(CWinApp* This)
    {
        return *(int*)((byte*)This + 172) & 0x1;
    }

    internal static void CException_GetErrorMessage(CException* This)
    {
    }

    /// <summary>
    /// Forwards to AfxTryCleanup for the exception link.
    /// </summary>
    internal static void AFX_EXCEPTION_LINK_TryCleanup(AFX_EXCEPTION_LINK* This)
    {
        AfxTryCleanup();
    }

    internal static int _AfxInitManaged()
    {
        return 0;
    }

    /// <summary>
    /// Window handles are archived as raw pointer values in chunks of at most 0x1FFFFFFF elements,
    /// and a short read throws endOfFile.
    /// </summary>
    internal static void SerializeElements(CArchive* ar, HWND__** pElements, int nCount)
    {
        // A zero count with a null buffer moves nothing; a nonzero count needs a buffer.
        if (nCount != 0 && pElements == null)
            AfxThrowInvalidArgException();

        uint nRemaining = (uint)nCount;
        HWND__** pData = pElements;

        if ((*(int*)((byte*)ar + 24) & 1) == 0)
        {
            while (nRemaining > 0u)
            {
                uint nChunk = nRemaining >= 536870911u ? 536870911u : nRemaining;
                _AfxWriteArchive(ar, pData, nChunk * (uint)sizeof(HWND__*));
                nRemaining -= nChunk;
                pData = (HWND__**)((byte*)pData + nChunk * (uint)sizeof(HWND__*));
            }
        }
        else
        {
            while (nRemaining > 0u)
            {
                uint nChunk = nRemaining >= 536870911u ? 536870911u : nRemaining;
                uint nBytes = nChunk * (uint)sizeof(HWND__*);

                if (_AfxReadArchive(ar, pData, nBytes) != nBytes)
                {
                    AfxThrowArchiveException(3, 0);
                    return;
                }

                nRemaining -= nChunk;
                pData = (HWND__**)((byte*)pData + nBytes);
            }
        }
    }

    /// <summary>
    /// Same layout and release steps as the other two lists: head at 4, next link in each node's
    /// first field, and blocks at 20.
    /// </summary>
    internal static void CHwndList_FreeNodes(CHwndList* This)
    {
        CHwndList.CNode* pNode = *(CHwndList.CNode**)((byte*)This + 4);

        while (pNode != null)
            pNode = *(CHwndList.CNode**)pNode;

        *(int*)((byte*)This + 12) = 0;
        *(int*)((byte*)This + 16) = 0;
        *(int*)((byte*)This + 8) = 0;
        *(int*)((byte*)This + 4) = 0;

        CPlex_FreeDataChain(*(void**)((byte*)This + 20));
        *(void**)((byte*)This + 20) = null;
    }

    /// <summary>
    /// The sheet's base class is the property sheet; its map adds only the 0x401 handler.
    /// </summary>
    internal static CRuntimeClass* CSPSheet_GetBaseClass()
    {
        return RuntimeClassCBCGPPropertySheet();
    }

    internal static AFX_MSGMAP* CSPSheet_GetMessageMap(CSPSheet* This)
    {
        return GetMessageMapCSPSheet();
    }

    /// <summary>
    /// The message is only posted, so CSPSheet_OnInstalUninstal runs when the sheet's queue is
    /// processed; in Main that happens after the worker has finished.
    /// </summary>
    internal static void CSPSheet_PostInstalUninstal(CSPSheet* This, uint nID, int lParam)
    {
        CBCGPPropertySheet_PostMessageW((CBCGPPropertySheet*)This, nID, lParam);
    }

    /// <summary>
    /// The folder string is kept at 23884. The sheet's own fields run from 23864 to 23960 within
    /// the 23968 bytes that Main allocates.
    /// </summary>
    internal static void CSPSheet_SetSPDllDirPath(CSPSheet* This, ATL.CStringT* rstrSPDllDirPath)
    {
        CString_Assign((ATL.CStringT*)((byte*)This + 23884), rstrSPDllDirPath);
    }

    internal static void CSPSheet_GetSPDllDirPath(CSPSheet* This, ATL.CStringT* rstrSPDllDirPath)
    {
        CString_Assign(rstrSPDllDirPath, (ATL.CStringT*)((byte*)This + 23884));
    }

    internal static int CSPSheet_GetInstalUninstalStatus(CSPSheet* This)
    {
        // Read by Main after the queued results are dispatched, so it reflects the last 0x401
        // message handled.
        return *(int*)((byte*)This + 23888);
    }

    internal static void CSPSheet_SetInstalUninstalStatus(CSPSheet* This, int bResult)
    {
        *(int*)((byte*)This + 23888) = bResult;
    }

    /// <summary>
    /// Server, login and password go to 23892, 23896 and 23900, 4 bytes apart; the
    /// Windows-authentication flag is a single byte at 23904.
    /// </summary>
    internal static void CSPSheet_SetLoginDetails(CSPSheet* This, ATL.CStringT* crstrServerName, ATL.CStringT* crstrLoginName, ATL.CStringT* crstrPassword, [MarshalAs(UnmanagedType.U1)] bool bIsWinAuth)
    {
        CString_Assign((ATL.CStringT*)((byte*)This + 23892), crstrServerName);
        CString_Assign((ATL.CStringT*)((byte*)This + 23896), crstrLoginName);
        CString_Assign((ATL.CStringT*)((byte*)This + 23900), crstrPassword);
        *(bool*)((byte*)This + 23904) = bIsWinAuth;
    }

    internal static void CSPSheet_GetLoginDetails(CSPSheet* This, ATL.CStringT* rstrServerName, ATL.CStringT* rstrLoginName, ATL.CStringT* rstrPassword, bool* rbIsWinAuth)
    {
        CString_Assign(rstrServerName, (ATL.CStringT*)((byte*)This + 23892));
        CString_Assign(rstrLoginName, (ATL.CStringT*)((byte*)This + 23896));
        CString_Assign(rstrPassword, (ATL.CStringT*)((byte*)This + 23900));
        *(byte*)rbIsWinAuth = *((byte*)This + 23904);
    }

    /// <summary>
    /// Returns only the server name; Main uses it to print the result line.
    /// </summary>
    internal static void CSPSheet_GetLoginDetails(CSPSheet* This, ATL.CStringT* rstrServerName)
    {
        CString_Assign(rstrServerName, (ATL.CStringT*)((byte*)This + 23892));
    }

    /// <summary>
    /// Nonzero means install and 0 means uninstall; AddUninstalAssemblies reads this flag from the
    /// sheet through the worker's parent window.
    /// </summary>
    internal static void CSPSheet_SetToInstallUninstal(CSPSheet* This, int blIsToInstall)
    {
        *(int*)((byte*)This + 23908) = blIsToInstall;
    }

    internal static int CSPSheet_IsToInstallUninstal(CSPSheet* This)
    {
        return *(int*)((byte*)This + 23908);
    }

    /// <summary>
    /// The domain, computer, user and password strings sit at 23912 to 23924; Main copies them into
    /// a CComputerInfo for the worker.
    /// </summary>
    internal static void CSPSheet_SetServerDomainDetails(CSPSheet* This, ATL.CStringT* crstrDomainName, ATL.CStringT* crstrDomainCompName, ATL.CStringT* crstrUserName, ATL.CStringT* crstrDomainCompPassword)
    {
        CString_Assign((ATL.CStringT*)((byte*)This + 23912), crstrDomainName);
        CString_Assign((ATL.CStringT*)((byte*)This + 23916), crstrDomainCompName);
        CString_Assign((ATL.CStringT*)((byte*)This + 23920), crstrUserName);
        CString_Assign((ATL.CStringT*)((byte*)This + 23924), crstrDomainCompPassword);
    }

    internal static void CSPSheet_GetServerDomainDetails(CSPSheet* This, ATL.CStringT* rstrDomainName, ATL.CStringT* rstrDomainCompName, ATL.CStringT* rstrUserName, ATL.CStringT* rstrDomainCompPassword)
    {
        CString_Assign(rstrDomainName, (ATL.CStringT*)((byte*)This + 23912));
        CString_Assign(rstrDomainCompName, (ATL.CStringT*)((byte*)This + 23916));
        CString_Assign(rstrUserName, (ATL.CStringT*)((byte*)This + 23920));
        CString_Assign(rstrDomainCompPassword, (ATL.CStringT*)((byte*)This + 23924));
    }

    /// <summary>
    /// Main sets 0 when the domain arguments are given and 1 otherwise.
    /// </summary>
    internal static void CSPSheet_SetLocalServer(CSPSheet* This, int blIsLocalServer)
    {
        *(int*)((byte*)This + 23928) = blIsLocalServer;
    }

    internal static int CSPSheet_IsLocalServer(CSPSheet* This)
    {
        return *(int*)((byte*)This + 23928);
    }

    /// <summary>
    /// Deletes the five images whose indices CSPSheet_Construct stored at 23864 to 23880; the
    /// completion handler calls this.
    /// </summary>
    internal static void CSPSheet_RemoveImage(CSPSheet* This)
    {
        CBCGPPropertySheet_DeleteImage((CBCGPPropertySheet*)This, *(int*)((byte*)This + 23864));
        CBCGPPropertySheet_DeleteImage((CBCGPPropertySheet*)This, *(int*)((byte*)This + 23868));
        CBCGPPropertySheet_DeleteImage((CBCGPPropertySheet*)This, *(int*)((byte*)This + 23872));
        CBCGPPropertySheet_DeleteImage((CBCGPPropertySheet*)This, *(int*)((byte*)This + 23876));
        CBCGPPropertySheet_DeleteImage((CBCGPPropertySheet*)This, *(int*)((byte*)This + 23880));
    }

    /// <summary>
    /// Allocates the summary page's 1680 bytes and constructs it in place; the finally frees the
    /// raw block only if construction throws.
    /// </summary>
    internal static CObject* CSPSummaryPage_CreateObject()
    {
        CSPSummaryPage* pMemory = (CSPSummaryPage*)@new(1680u);
        bool bRes = false;
        CSPSummaryPage* pObject;

        try
        {
            if (pMemory != null)
            {
                pObject = CSPSummaryPage_Construct(pMemory);
                bRes = true;
            }
            else
            {
                pObject = null;
                bRes = true;
            }
        }
        finally
        {
            if (!bRes)
                ___CxxCallUnwindDelDtor(&DeleteMemory, pMemory);
        }

        return (CObject*)pObject;
    }

    internal static CRuntimeClass* CSPSummaryPage_GetBaseClass()
    {
        return RuntimeClassCBCGPPropertyPage();
    }

    internal static void CSPSummaryPage_DoDataExchange(CSPSummaryPage* This, CDataExchange* pDX)
    {
        // Binds dialog control 3001 to the member at offset 496.
        DDX_Control(pDX, 3001, (CWnd*)((byte*)This + 496));
    }

    internal static AFX_MSGMAP* CSPSummaryPage_GetMessageMap(CSPSummaryPage* This)
    {
        return GetMessageMapCSPSummaryPage();
    }

    /// <summary>
    /// Any nonzero flag enables the window, so a masked bit such as 0x20 enables it just as 1 does,
    /// and only 0 disables it.
    /// </summary>
    internal static void CWnd_Enable(CWnd* This, int bEnable)
    {
        if (bEnable != 0)
            CWnd_EnableWindow(This);

        else
            CWnd_DisableWindow(This);
    }

    /// <summary>
    /// The zeroed block already holds the four empty strings at 0, 4, 8 and 12.
    /// </summary>
    internal static CComputerInfo* CComputerInfo_Construct(CComputerInfo* p)
    {
        return p;
    }

    /// <summary>
    /// Returns p unchanged; CreateObject's try and finally guard this call.
    /// </summary>
    internal static CSysazoVisualManager* CSysazoVisualManager_Construct(CSysazoVisualManager* p)
    {
        return p;
    }

    /// <summary>
    /// The brush at 740 and the font at 748 are the ones that OnCtlColor returns and selects.
    /// </summary>
    internal static CSPFinishPage* CSPFinishPage_Construct(CSPFinishPage* p)
    {
        // 0xFFFFFF is white as a COLORREF, and CreatePointFont takes tenths of a point, so 90
        // gives a 9-point font.
        CBrush_CreateSolidBrush((CBrush*)((byte*)p + 740), 0xFFFFFFu);
        CFont_CreatePointFont((CFont*)((byte*)p + 748), 90);

        return p;
    }

    /// <summary>
    /// The server, login and password at 1664 to 1672 start empty and the authentication at 1676
    /// at 0 (Windows). The server list is at 1680, the brush at 1724 and the font at 1732.
    /// </summary>
    internal static CSPInstancePage* CSPInstancePage_Construct(CSPInstancePage* p)
    {
        *(CServerNameList**)((byte*)p + 1680) = (CServerNameList*)@new(28u);
        CBrush_CreateSolidBrush((CBrush*)((byte*)p + 1724), 0xFFFFFFu);
        CFont_CreatePointFont((CFont*)((byte*)p + 1732), 90);

        return p;
    }

    /// <summary>
    /// The brush at 2448 and the font at 2456 are the ones that OnCtlColor returns and selects.
    /// </summary>
    internal static CSPInstanceCompInfo* CSPInstanceCompInfo_Construct(CSPInstanceCompInfo* p)
    {
        CBrush_CreateSolidBrush((CBrush*)((byte*)p + 2448), 0xFFFFFFu);
        CFont_CreatePointFont((CFont*)((byte*)p + 2456), 90);

        return p;
    }

    internal static CSPSummaryPage* CSPSummaryPage_Construct(CSPSummaryPage* p)
    {
        return p;
    }

    /// <summary>
    /// Each map is built once when the type initializes and chains to its base map, so messages
    /// without an entry fall through to the base. This one routes WM_CLOSE (0x10) to
    /// AfxCloseMessageBoxCallBack.
    /// </summary>
    private static readonly AFX_MSGMAP* s_pMessageMapCSysazoMessageBox = AfxNewMessageMap(GetMessageMapCBCGPMessageBox(),
        AfxMsgEntry(0x10u, AfxSig_v, (delegate*<CSysazoMessageBox*, void>)&AfxCloseMessageBoxCallBack));
    /// <summary>
    /// The sheet's only entry routes message 0x401, the one the worker posts, to
    /// CSPSheet_OnInstalUninstal.
    /// </summary>
    private static readonly AFX_MSGMAP* s_pMessageMapCSPSheet = AfxNewMessageMap(GetMessageMapCBCGPPropertySheet(),
        AfxMsgEntry(0x401u, AfxSig_lwl, (delegate*<CSPSheet*, ulong, long, long>)&CSPSheet_OnInstalUninstal));
    /// <summary>
    /// WM_CTLCOLOR (0x19) goes to the page's handler, which returns its white brush.
    /// </summary>
    private static readonly AFX_MSGMAP* s_pMessageMapCSPInstancePage = AfxNewMessageMap(GetMessageMapCBCGPPropertyPage(),
        AfxMsgEntry(0x19u, AfxSig_hDWw, (delegate*<CSPInstancePage*, CDC*, CWnd*, uint, HBRUSH__*>)&CSPInstancePage_OnCtlColor));
    /// <summary>
    /// Besides WM_CTLCOLOR, this page also handles WM_DESTROY (0x2).
    /// </summary>
    private static readonly AFX_MSGMAP* s_pMessageMapCSPInstanceCompInfo = AfxNewMessageMap(GetMessageMapCBCGPPropertyPage(),
        AfxMsgEntry(0x19u, AfxSig_hDWw, (delegate*<CSPInstanceCompInfo*, CDC*, CWnd*, uint, HBRUSH__*>)&CSPInstanceCompInfo_OnCtlColor),
        AfxMsgEntry(0x2u, AfxSig_v, (delegate*<CSPInstanceCompInfo*, void>)&CSPInstanceCompInfo_OnDestroy));
    private static readonly AFX_MSGMAP* s_pMessageMapCSPFinishPage = AfxNewMessageMap(GetMessageMapCBCGPPropertyPage(),
        AfxMsgEntry(0x19u, AfxSig_hDWw, (delegate*<CSPFinishPage*, CDC*, CWnd*, uint, HBRUSH__*>)&CSPFinishPage_OnCtlColor));
    /// <summary>
    /// The summary page adds no entries, so its messages all go to the base property page map.
    /// </summary>
    private static readonly AFX_MSGMAP* s_pMessageMapCSPSummaryPage = AfxNewMessageMap(GetMessageMapCBCGPPropertyPage());

    /// <summary>
    /// The getters hand out the static maps built above; the per-class GetMessageMap functions and
    /// Main's dispatch loop reach the maps through them.
    /// </summary>
    internal static AFX_MSGMAP* GetMessageMapCSysazoMessageBox()
    {
        return s_pMessageMapCSysazoMessageBox;
    }

    internal static AFX_MSGMAP* GetMessageMapCSPSheet()
    {
        return s_pMessageMapCSPSheet;
    }

    internal static AFX_MSGMAP* GetMessageMapCSPInstancePage()
    {
        return s_pMessageMapCSPInstancePage;
    }

    internal static AFX_MSGMAP* GetMessageMapCSPInstanceCompInfo()
    {
        return s_pMessageMapCSPInstanceCompInfo;
    }

    internal static AFX_MSGMAP* GetMessageMapCSPFinishPage()
    {
        return s_pMessageMapCSPFinishPage;
    }

    internal static AFX_MSGMAP* GetMessageMapCSPSummaryPage()
    {
        return s_pMessageMapCSPSummaryPage;
    }

    /// <summary>
    /// The rect arrives by value, and its address is passed so the whole rect is filled with
    /// refColor.
    /// </summary>
    internal static void DrawSheetBackground(CDC* pDC, CRect rect, uint refColor)
    {
        CDC_FillSolidRect(pDC, &rect, refColor);
    }

    internal static CSysazoMessageBox* CSysazoMessageBox_Construct(CSysazoMessageBox* p, CWnd* pParentWnd, ATL.CStringT* rstrText, ATL.CStringT* rstrCaption)
    {
        // 0x10 is MB_ICONERROR.
        CBCGPMessageBox_Construct((CBCGPMessageBox*)p, pParentWnd, rstrText, rstrCaption, 0x10u);

        return p;
    }

    /// <summary>
    /// Used as the exception filter in the SMO steps, so only SMO management, connection and
    /// SqlClient errors are shown; an error from Directory.GetFiles, for example for a folder that
    /// does not exist, is not caught by these filters and propagates.
    /// </summary>
    private static bool IsSqlError(Exception ex)
    {
        return ex is SqlServerManagementException || ex is ConnectionException || ex is Microsoft.Data.SqlClient.SqlException;
    }

    /// <summary>
    /// Shows the error, with the messages of its inner exceptions, in the program's own message
    /// box parented by rpWnd.
    /// </summary>
    internal static void CInstalUninstalSP_ShowError(CWnd* rpWnd, Exception ex)
    {
        ATL.CStringT strText;
        ATL.CStringT strCaption;
        string strMessage = ex.Message;

        // Inner messages are appended with single spaces: outer "A" with inner "B" and innermost
        // "C" gives "A B C".
        for (Exception exInner = ex.InnerException; exInner != null; exInner = exInner.InnerException)
            strMessage += " " + exInner.Message;

        CString_SetString(&strText, strMessage);
        CString_SetString(&strCaption, "Error");
        CSysazoMessageBox* pBox = CSysazoMessageBox_Construct((CSysazoMessageBox*)@new(64u), rpWnd, &strText, &strCaption);
        // DoModal blocks until the box closes, and it gets the box's own map so the WM_CLOSE entry
        // applies; the box is deleted only after that.
        CBCGPMessageBox_DoModal((CBCGPMessageBox*)pBox, AfxGetMessageMap(pBox));
        delete(pBox);
    }

    /// <summary>
    /// The SMO Server of PrepareServer is kept at +24 as a GCHandle, the way gcroot keeps one.
    /// </summary>
    private static Server CInstalUninstalSP_GetServer(CInstalUninstalSP* This)
    {
        // Converts the stored IntPtr back to its handle and target, so PrepareServer must have run
        // on this installer first.
        return (Server)GCHandle.FromIntPtr(*(nint*)((byte*)This + 24)).Target;
    }

    /// <summary>
    /// Authentication 0 is Windows and 1 an SQL login. Windows authentication for a server on a
    /// remote computer runs as the computer info's account (domain\user). CLR integration is
    /// turned on.
    /// </summary>
    internal static void CInstalUninstalSP_PrepareServer(CInstalUninstalSP* This, ushort* rwAuthentication, ATL.CStringT* rstrServerName, ATL.CStringT* rstrUserName, ATL.CStringT* rstrPassword, CWnd* rpWnd)
    {
        ServerConnection connection = new ServerConnection(CString_GetString(rstrServerName));
        // Authentication 0 uses integrated security; any other value switches to an SQL login.
        connection.LoginSecure = *rwAuthentication == 0;

        if (*rwAuthentication != 0)
        {
            connection.Login = CString_GetString(rstrUserName);
            connection.Password = CString_GetString(rstrPassword);
        }

        else if (*(int*)((byte*)This + 8) != (int)ENServerComputerLocation.enThisComputer)
        {
            CComputerInfo* pInfo = *(CComputerInfo**)((byte*)This + 12);
            connection.ConnectAsUser = true;
            connection.ConnectAsUserName = CString_GetString((ATL.CStringT*)pInfo) + "\\" + CString_GetString((ATL.CStringT*)((byte*)pInfo + 8));
            connection.ConnectAsUserPassword = CString_GetString((ATL.CStringT*)((byte*)pInfo + 12));
        }

        Server server = new Server(connection);
        *(nint*)((byte*)This + 24) = GCHandle.ToIntPtr(GCHandle.Alloc(server));

        try
        {
            // Sets the clr enabled option to 1; Alter sends the change to the server.
            server.Configuration.IsSqlClrEnabled.ConfigValue = 1;
            server.Configuration.Alter();
        }
        catch (Exception ex) when (IsSqlError(ex))
        {
            // The error is shown and the method returns normally, so AddUninstalDllSP still goes
            // on to the database and assembly steps.
            CInstalUninstalSP_ShowError(rpWnd, ex);
        }
    }

    /// <summary>
    /// master, which receives the assemblies, is set to trust them.
    /// </summary>
    internal static void CInstalUninstalSP_PrepareDatabase(CInstalUninstalSP* This, ushort* rwAuthentication, ATL.CStringT* rstrServerName, ATL.CStringT* rstrUserName, ATL.CStringT* rstrPassword, CWnd* rpWnd)
    {
        try
        {
            // The connection comes from the Server kept at offset 24, so the credential parameters
            // are not read here.
            Database database = CInstalUninstalSP_GetServer(This).Databases["master"];
            database.Trustworthy = true;
            database.Alter();
        }
        catch (Exception ex) when (IsSqlError(ex))
        {
            CInstalUninstalSP_ShowError(rpWnd, ex);
        }
    }

    /// <summary>
    /// The sheet rpWnd says install or uninstall. Install makes each *.dll of the folder at +4 an
    /// UNSAFE assembly of master named after its file: from its path, which a server on this
    /// computer reads, or from its bytes sent to a remote one. Uninstall drops each such assembly
    /// that exists. True when every DLL went through.
    /// </summary>
    private static bool CInstalUninstalSP_AddUninstalAssemblies(CInstalUninstalSP* This, CWnd* rpWnd, bool blIsRemote)
    {
        try
        {
            Database database = CInstalUninstalSP_GetServer(This).Databases["master"];
            // rpWnd must be the sheet: the worker passes its parent window, which Main set to the
            // sheet.
            int blIsToInstall = CSPSheet_IsToInstallUninstal((CSPSheet*)rpWnd);

            // Only the top level of the folder is searched.
            foreach (string strDllPath in System.IO.Directory.GetFiles(CString_GetString((ATL.CStringT*)((byte*)This + 4)), "*.dll"))
            {
                // The assembly name is the file name without its extension: Foo.Bar.dll gives
                // Foo.Bar.
                string strName = System.IO.Path.GetFileNameWithoutExtension(strDllPath);

                if (blIsToInstall == 0)
                    database.Assemblies[strName]?.Drop();

                else
                {
                    SqlAssembly assembly = new SqlAssembly(database, strName);
                    assembly.AssemblySecurityLevel = AssemblySecurityLevel.Unrestricted;

                    if (blIsRemote)
                        assembly.Create(new string[] { strDllPath });

                    else
                        assembly.Create(strDllPath);
                }
            }

            // Reached only after every file was handled; an SQL error midway stops the loop, and
            // changes already made for earlier files remain.
            return true;
        }
        catch (Exception ex) when (IsSqlError(ex))
        {
            CInstalUninstalSP_ShowError(rpWnd, ex);
            // The error is shown on the sheet before false is returned to the worker.
            return false;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CInstalUninstalSP_AddUninstalOnLocal(CInstalUninstalSP* This, ushort* rwAuthentication, ATL.CStringT* rstrServerName, ATL.CStringT* rstrUserName, ATL.CStringT* rstrPassword, CWnd* rpWnd)
    {
        // Runs the shared assembly step on the local path, where each assembly is created from its
        // file path.
        return CInstalUninstalSP_AddUninstalAssemblies(This, rpWnd, false);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CInstalUninstalSP_AddUninstalOnRemote(CInstalUninstalSP* This, ushort* rwAuthentication, ATL.CStringT* rstrServerName, ATL.CStringT* rstrUserName, ATL.CStringT* rstrPassword, CWnd* rpWnd)
    {
        // Runs the shared assembly step on the remote path, where each assembly is created from
        // the file's bytes.
        return CInstalUninstalSP_AddUninstalAssemblies(This, rpWnd, true);
    }

    /// <summary>
    /// The sheet keeps its five image indices at 23864 to 23880 and the pages that it makes at
    /// 23936 (instance), 23944 (computer info), 23952 (summary) and 23960 (finish).
    /// </summary>
    internal static CSPSheet* CSPSheet_Construct(CSPSheet* p)
    {
        // Image n is added from resource 301 + n and its index stored 4 bytes further on:
        // resources 301 to 305 give the indices at 23864, 23868, 23872, 23876 and 23880 that
        // RemoveImage deletes.
        for (int nImage = 0; nImage < 5; nImage++)
            *(int*)((byte*)p + 23864 + 4 * nImage) = CBCGPPropertySheet_AddImage((CBCGPPropertySheet*)p, 301u + (uint)nImage);

        *(CObject**)((byte*)p + 23936) = CSPInstancePage_CreateObject();
        *(CSPInstanceCompInfo**)((byte*)p + 23944) = CSPInstanceCompInfo_Construct((CSPInstanceCompInfo*)@new(2464u));
        *(CObject**)((byte*)p + 23952) = CSPSummaryPage_CreateObject();
        *(CObject**)((byte*)p + 23960) = CSPFinishPage_CreateObject();
        // The sheet is created only after all four page pointers are stored.
        CBCGPPropertySheet_Create((CBCGPPropertySheet*)p, null);

        return p;
    }

    /// <summary>
    /// The worker's result, posted as WM_USER + 1 with the status in wParam: it is stored, the
    /// images are removed and the finish page is shown.
    /// </summary>
    internal static long CSPSheet_OnInstalUninstal(CSPSheet* This, ulong wParam, long lParam)
    {
        // The status is cut to int, so 1 stays 1 and 0 stays 0.
        CSPSheet_SetInstalUninstalStatus(This, (int)wParam);
        CSPSheet_RemoveImage(This);
        // Calls the finish page's OnSetActive directly through the pointer stored at 23960.
        CSPFinishPage_OnSetActive(*(CSPFinishPage**)((byte*)This + 23960));

        return 0;
    }

    /// <summary>
    /// The worker thread: each server of the list is installed or uninstalled, and its status is
    /// stored and posted to the parent sheet.
    /// </summary>
    internal static uint CAddSPThreadData_ThreadProc(void* pParam)
    {
        CAddSPThreadData* pData = (CAddSPThreadData*)pParam;
        CWnd* pParent = CAddSPThreadData_GetParentWnd(pData);
        // Starts at the head pointer at offset 4 of the list; each node's first field is the next
        // link, and offset 16 of the node holds the server entry.
        CServerNameList.CNode* pNode = *(CServerNameList.CNode**)((byte*)CAddSPThreadData_GetServerNameList(pData) + 4);

        for (; pNode != null; pNode = *(CServerNameList.CNode**)pNode)
        {
            CServerName* pServer = *(CServerName**)((byte*)pNode + 16);
            // Each server gets its own 32-byte installer: folder at 4, location at 8, info at 12
            // and the Server handle at 24.
            CInstalUninstalSP* pInstaller = (CInstalUninstalSP*)@new(32u);
            CComputerInfo* pInfo = CComputerInfo_Construct((CComputerInfo*)@new(16u));
            ushort wAuthentication;
            ATL.CStringT strFolder, strServer, strLogin, strPassword, strAction;

            CAddSPThreadData_GetSPDllDirPath(pData, &strFolder);
            CAddSPThreadData_GetComputerInfo(pData, pInfo);
            CServerName_GetServerNameDetails(pServer, &wAuthentication, &strServer, &strLogin, &strPassword, &strAction);
            CInstalUninstalSP_SetSPDllDirPath(pInstaller, &strFolder);
            CInstalUninstalSP_SetServerComputerLocation(pInstaller, CServerName_GetServerComputerLocation(pServer));
            // The installer keeps its own copy of the computer info, made lazily by
            // SetComputerInfo.
            CInstalUninstalSP_SetComputerInfo(pInstaller, pInfo);

            // The bool result becomes 1 or 0 for both the stored status and the posted message.
            int bStatus = CInstalUninstalSP_AddUninstalDllSP(pInstaller, &wAuthentication, &strServer, &strLogin, &strPassword, pParent) ? 1 : 0;
            CAddSPThreadData_SetInstalUninstalStatus(pData, bStatus);
            // One message is posted per server. With two servers where the first fails and the
            // second succeeds, two messages are queued and the stored status ends as 1.
            CSPSheet_PostInstalUninstal((CSPSheet*)pParent, 0x401u, bStatus);
        }

        // The thread always exits with 0; results travel only through the status field and the
        // posted messages.
        return 0;
    }

    /// <summary>
    /// The start, standing for the user's clicks through the wizard: install|uninstall, the SP DLL
    /// folder, the server, then the login and password of an SQL login, then the domain, computer,
    /// user and password of a remote computer.
    /// </summary>
    internal static int Main(string[] rgArgs)
    {
        // Valid counts are 3, 5, 7 and 9: 3 means Windows authentication on this computer, 5 an
        // SQL login on this computer, 7 Windows authentication on a remote computer and 9 an SQL
        // login on a remote one.
        int nCount = rgArgs.Length;

        if (nCount < 3 || nCount > 9 || nCount % 2 == 0 || (rgArgs[0] != "install" && rgArgs[0] != "uninstall"))
        {
            Console.WriteLine("usage: install|uninstall <SP DLL folder> <server> [<login> <password>] [<domain> <computer> <user> <password>]");
            // Exit code 2 means usage; 0 and 1 at the end mean success and failure.
            return 2;
        }

        bool blIsSqlLogin = nCount == 5 || nCount == 9;
        bool blIsRemote = nCount >= 7;
        // Nine strings at 4 bytes each need 36 bytes, matching the 4-byte string spacing used
        // throughout.
        ATL.CStringT* rgstrArgs = (ATL.CStringT*)@new(36u);

        for (int nArg = 0; nArg < nCount; nArg++)
            CString_SetString(&rgstrArgs[nArg], rgArgs[nArg]);

        // The visual manager is set before the sheet and its pages are created.
        CBCGPVisualManager_SetDefaultManager(CSysazoVisualManager_CreateObject());
        CSPRegDllApp* pApp = (CSPRegDllApp*)@new(176u);
        CSPSheet* pSheet = CSPSheet_Construct((CSPSheet*)@new(23968u));
        // CSPSheet_Construct stored the instance page pointer at offset 23936.
        CSPInstancePage* pPage = *(CSPInstancePage**)((byte*)pSheet + 23936);
        CSPSheet_SetSPDllDirPath(pSheet, &rgstrArgs[1]);
        CSPSheet_SetToInstallUninstal(pSheet, rgArgs[0] == "install" ? 1 : 0);

        // The instance page: the user types the server, login and password and picks the
        // authentication (0 Windows, 1 SQL login), then goes on.
        CBCGPPropertyPage_OnSetActive((CBCGPPropertyPage*)pPage);
        // Control 3015 feeds the server string at 1664, 3006 the login at 1668 and 3005 the
        // password at 1672, the same mapping DoDataExchange uses; Windows authentication leaves
        // login and password empty.
        SetWindowTextW(*(HWND__**)((byte*)CWnd_GetDlgItem((CWnd*)pPage, 3015) + 32), rgArgs[2]);
        SetWindowTextW(*(HWND__**)((byte*)CWnd_GetDlgItem((CWnd*)pPage, 3006) + 32), blIsSqlLogin ? rgArgs[3] : "");
        SetWindowTextW(*(HWND__**)((byte*)CWnd_GetDlgItem((CWnd*)pPage, 3005) + 32), blIsSqlLogin ? rgArgs[4] : "");
        // Checking 3003 for Windows and 3004 for an SQL login makes DDX_Radio read 0 or 1, the
        // same values PrepareServer expects.
        CButton_SetCheck((CButton*)CWnd_GetDlgItem((CWnd*)pPage, 3003), blIsSqlLogin ? 0 : 1);
        CButton_SetCheck((CButton*)CWnd_GetDlgItem((CWnd*)pPage, 3004), blIsSqlLogin ? 1 : 0);

        // A nonzero m_bSaveAndValidate makes the exchange copy the control contents into the
        // page's members.
        CDataExchange dx = new CDataExchange { m_bSaveAndValidate = 1, m_pDlgWnd = (CWnd*)pPage };
        CSPInstancePage_DoDataExchange(pPage, &dx);
        CSPInstancePage_OnRbOption(pPage, (int*)((byte*)pPage + 1676));

        ushort wAuthentication = (ushort)*(int*)((byte*)pPage + 1676);
        ATL.CStringT* pstrServer = (ATL.CStringT*)((byte*)pPage + 1664);
        // The pointer arithmetic relies on server, login and password sitting next to each other
        // at 1664, 1668 and 1672.
        CSPSheet_SetLoginDetails(pSheet, pstrServer, pstrServer + 1, pstrServer + 2, wAuthentication == 0);

        // A server entry is 28 bytes: authentication at 4, four strings from 8 to 20 and the
        // location at 24.
        CServerName* pServer = (CServerName*)@new(28u);
        CServerName_SetServerNameDetails(pServer, &wAuthentication, pstrServer, pstrServer + 1, pstrServer + 2, &rgstrArgs[0]);
        CServerName_SetServerComputerLocation(pServer, blIsRemote ? ENServerComputerLocation.enRemoteComputer : ENServerComputerLocation.enThisComputer);
        CServerNameList_AddTail(CSPInstancePage_GetServerNameList(pPage), pServer);

        if (blIsRemote)
        {
            // The domain details are always the last four arguments: with 7 arguments they are 3
            // to 6, and with 9 they are 5 to 8.
            ATL.CStringT* pstrDomain = &rgstrArgs[nCount - 4];
            CBCGPPropertyPage_OnSetActive(*(CBCGPPropertyPage**)((byte*)pSheet + 23944));
            CSPSheet_SetServerDomainDetails(pSheet, pstrDomain, pstrDomain + 1, pstrDomain + 2, pstrDomain + 3);
            CSPSheet_SetLocalServer(pSheet, 0);
        }

        else
            CSPSheet_SetLocalServer(pSheet, 1);

        CBCGPPropertyPage_OnSetActive(*(CBCGPPropertyPage**)((byte*)pSheet + 23952));

        // The summary page's Finish: the worker gets the sheet, the server list, the folder and the
        // computer info.
        CAddSPThreadData* pData = (CAddSPThreadData*)@new(40u);
        // Copies the sheet's domain details into a computer info through a 16-byte block of four
        // strings.
        CComputerInfo* pInfo = CComputerInfo_Construct((CComputerInfo*)@new(16u));
        ATL.CStringT* rgstrDomain = (ATL.CStringT*)@new(16u);
        CSPSheet_GetServerDomainDetails(pSheet, rgstrDomain, rgstrDomain + 1, rgstrDomain + 2, rgstrDomain + 3);
        CComputerInfo_SetSADetails(pInfo, rgstrDomain, rgstrDomain + 1, rgstrDomain + 2, rgstrDomain + 3);
        CAddSPThreadData_SetParentWnd(pData, (CWnd*)pSheet);
        CAddSPThreadData_SetServerNameList(pData, CSPInstancePage_GetServerNameList(pPage));
        CAddSPThreadData_SetSPDllDirPath(pData, &rgstrArgs[1]);
        CAddSPThreadData_SetComputerInfo(pData, pInfo);
        // Sets the version flag from the major version of the running runtime.
        CAddSPThreadData_SetIsDotNetFrmWrk4p0Exist(pData, Environment.Version.Major >= 4 ? 1 : 0);

        CWinThread* pThread = AfxBeginThread(&CAddSPThreadData_ThreadProc, pData);
        // 0xFFFFFFFF is INFINITE, so Main waits for the worker to finish; the posted results sit
        // in the sheet's queue meanwhile.
        WaitForSingleObject(pThread->m_hThread, 0xFFFFFFFFu);

        tagMSG msg;
        long lResult;

        // Each queued message is dispatched through the sheet's map, so every 0x401 result reaches
        // CSPSheet_OnInstalUninstal and stores its status; the loop stops when no message is left.
        while (PeekMessageW(&msg, *(HWND__**)((byte*)pSheet + 32)) != 0)
            CWnd_OnWndMsg((CWnd*)pSheet, CSPSheet_GetMessageMap(pSheet), msg.message, msg.wParam, msg.lParam, &lResult);

        // Overwrites the page's server string with the copy kept by the sheet.
        CSPSheet_GetLoginDetails(pSheet, pstrServer);
        int bStatus = CSPSheet_GetInstalUninstalStatus(pSheet);
        // Prints, for example, "install on S: succeeded" for server S.
        Console.WriteLine(rgArgs[0] + " on " + CString_GetString(pstrServer) + ": " + (bStatus != 0 ? "succeeded" : "failed"));
        CServerNameList_FreeNodes(CSPInstancePage_GetServerNameList(pPage));

        // Maps the last stored status to exit code 0 on success and 1 on failure.
        return bStatus != 0 ? 0 : 1;
    }
}
