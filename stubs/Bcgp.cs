// Stand-in for BCGControlBar Pro: its property sheet and page, its visual managers and its message
// box, with only the members that the module calls, working on the MFC stand-in's windows and DCs.

using System.Collections.Generic;
using System.Runtime.InteropServices;

internal struct CBCGPPropertySheet
{
}

internal struct CBCGPPropertyPage
{
}

internal struct CBCGPVisualManagerVS2012
{
}

internal struct CBCGPVisualManager2013
{
}

/// <summary>
/// The module clears the int at +40.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct CBCGPToolTipParams
{
}

internal struct CBCGPHeaderCtrl
{
}

internal struct CBCGPGridCtrl
{
}

internal struct CBCGPButton
{
}

internal struct CBCGPMessageBox
{
}

internal unsafe partial class Module1
{
    internal static readonly Dictionary<nint, List<uint>> s_mapSheetImages = new Dictionary<nint, List<uint>>();
    internal static CObject* s_pDefaultVisualManager;

    /// <summary>
    /// The framework's static runtime classes and base message maps, made on first use.
    /// </summary>
    private static class BcgpStatics
    {
        internal static readonly CRuntimeClass* pClassPropertyPage = NewRuntimeClass("CBCGPPropertyPage");
        internal static readonly CRuntimeClass* pClassPropertySheet = NewRuntimeClass("CBCGPPropertySheet");
        internal static readonly CRuntimeClass* pClassVisualManager = NewRuntimeClass("CBCGPVisualManager2013");
        internal static readonly CRuntimeClass* pClassMessageBox = NewRuntimeClass("CBCGPMessageBox");
        internal static readonly AFX_MSGMAP* pMapPropertyPage = AfxNewMessageMap(null);
        internal static readonly AFX_MSGMAP* pMapPropertySheet = AfxNewMessageMap(null);
        internal static readonly AFX_MSGMAP* pMapMessageBox = AfxNewMessageMap(null);
    }

    private static CRuntimeClass* NewRuntimeClass(string strClassName)
    {
        CRuntimeClass* pClass = (CRuntimeClass*)@new((uint)sizeof(CRuntimeClass));
        pClass->m_lpszClassName = (byte*)Marshal.StringToHGlobalAnsi(strClassName);
        return pClass;
    }

    internal static CRuntimeClass* RuntimeClassCBCGPPropertyPage()
    {
        return BcgpStatics.pClassPropertyPage;
    }

    internal static CRuntimeClass* RuntimeClassCBCGPPropertySheet()
    {
        return BcgpStatics.pClassPropertySheet;
    }

    internal static CRuntimeClass* RuntimeClassVisualManagerBase()
    {
        return BcgpStatics.pClassVisualManager;
    }

    internal static CRuntimeClass* RuntimeClassMessageBoxBase()
    {
        return BcgpStatics.pClassMessageBox;
    }

    internal static AFX_MSGMAP* GetMessageMapCBCGPPropertyPage()
    {
        return BcgpStatics.pMapPropertyPage;
    }

    internal static AFX_MSGMAP* GetMessageMapCBCGPPropertySheet()
    {
        return BcgpStatics.pMapPropertySheet;
    }

    internal static AFX_MSGMAP* GetMessageMapCBCGPMessageBox()
    {
        return BcgpStatics.pMapMessageBox;
    }

    internal static void CBCGPVisualManager_SetDefaultManager(CObject* pManager)
    {
        s_pDefaultVisualManager = pManager;
    }

    internal static int CBCGPPropertySheet_Create(CBCGPPropertySheet* This, CWnd* pParentWnd)
    {
        WndCreate(This, WndHandle(pParentWnd), 0);
        return 1;
    }

    /// <summary>
    /// Adds a bitmap to the sheet's image list and returns its index. Indices stay valid when
    /// other images are deleted.
    /// </summary>
    internal static int CBCGPPropertySheet_AddImage(CBCGPPropertySheet* This, uint nIDBitmap)
    {
        lock (s_lock)
        {
            if (!s_mapSheetImages.TryGetValue((nint)This, out List<uint> rgImages))
                s_mapSheetImages[(nint)This] = rgImages = new List<uint>();

            rgImages.Add(nIDBitmap);
            return rgImages.Count - 1;
        }
    }

    internal static void CBCGPPropertySheet_DeleteImage(CBCGPPropertySheet* This, int nIndex)
    {
        lock (s_lock)
            s_mapSheetImages[(nint)This][nIndex] = 0;
    }

    internal static void CBCGPPropertySheet_PostMessageW(CBCGPPropertySheet* This, uint message, int wParam)
    {
        WndPostMessage(WndHandle(This), message, (ulong)wParam, 0);
    }

    internal static int CBCGPPropertyPage_OnSetActive(CBCGPPropertyPage* This)
    {
        if (WndHandle(This) == null)
            WndCreate(This, null, 0);

        return 1;
    }

    /// <summary>
    /// The themed page paints its controls' backgrounds: the DC is set to opaque mode, and no
    /// brush of its own is returned.
    /// </summary>
    internal static HBRUSH__* CBCGPPropertyPage_OnCtlColor(CBCGPPropertyPage* This, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        CDC_SetBkMode(pDC, 2);
        return null;
    }

    internal static void CBCGPVisualManagerVS2012_OnFillHeaderCtrlBackground(CBCGPVisualManagerVS2012* This, CBCGPHeaderCtrl* pCtrl, CDC* pDC, CRect* rect, int bIsPressed, int bIsHighlighted)
    {
        CDC_FillSolidRect(pDC, rect, bIsPressed != 0 || bIsHighlighted != 0 ? 0xF7E4CCu : 0xF5F5F5u);
    }

    internal static int CBCGPVisualManager2013_OnFillGridFilterButton(CBCGPVisualManager2013* This, CBCGPGridCtrl* pCtrl, CDC* pDC, CRect rect, int bPressed)
    {
        CDC_FillSolidRect(pDC, &rect, bPressed != 0 ? 0xF7E4CCu : 0xFFFFFFu);
        return 1;
    }

    /// <summary>
    /// The message box keeps its parent at +40, its text at +48, its caption at +52 and its style
    /// at +56, after the window handle at +32.
    /// </summary>
    internal static CBCGPMessageBox* CBCGPMessageBox_Construct(CBCGPMessageBox* This, CWnd* pParentWnd, ATL.CStringT* lpszText, ATL.CStringT* lpszCaption, uint nStyle)
    {
        *(CWnd**)((byte*)This + 40) = pParentWnd;
        CString_Assign((ATL.CStringT*)((byte*)This + 48), lpszText);
        CString_Assign((ATL.CStringT*)((byte*)This + 52), lpszCaption);
        *(uint*)((byte*)This + 56) = nStyle;
        return This;
    }

    /// <summary>
    /// There is no one to click here: the box shows its caption and text on standard output, then
    /// closes through WM_CLOSE (16) in the box's message map.
    /// </summary>
    internal static int CBCGPMessageBox_DoModal(CBCGPMessageBox* This, AFX_MSGMAP* pMap)
    {
        long lResult = 0;

        WndCreate(This, WndHandle(*(CWnd**)((byte*)This + 40)), 0);
        System.Console.WriteLine(CString_GetString((ATL.CStringT*)((byte*)This + 52)) + ": " + CString_GetString((ATL.CStringT*)((byte*)This + 48)));
        CWnd_OnWndMsg((CWnd*)This, pMap, 16u, 0, 0, &lResult);
        return 1;
    }
}
