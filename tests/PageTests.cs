/*
 * Drives the instance, finish, summary and computer info pages and the sheet through Module1,
 * reading page fields and control handles at fixed byte offsets into each object. Each page test
 * creates its page and calls OnSetActive before touching any control. Only then does it run data
 * exchange, colouring or message dispatch, and it checks the fields or Module1's window and DC
 * tables.
 */
using Xunit;

public unsafe class PageTests
{
    /// <summary>
    /// A flag of 0 copies fields into the controls and 1 copies controls back into the fields; the
    /// page itself serves as the dialog window.
    /// </summary>
    private static CDataExchange Exchange(void* pDlg, int bSave)
    {
        return new CDataExchange { m_bSaveAndValidate = bSave, m_pDlgWnd = (CWnd*)pDlg };
    }

    /// <summary>
    /// Reads the handle at offset 32 of the control object and maps its window record's enabled
    /// flag to 1 or 0.
    /// </summary>
    private static int IsEnabled(CWnd* pDlg, int nID)
    {
        return Module1.WndFind(*(HWND__**)((byte*)Module1.CWnd_GetDlgItem(pDlg, nID) + 32)).blEnabled ? 1 : 0;
    }

    [Fact]
    public void InstancePageExchangesItsTextsAndChoiceBothWays()
    {
        CSPInstancePage* pPage = (CSPInstancePage*)Module1.CSPInstancePage_CreateObject();
        Module1.CBCGPPropertyPage_OnSetActive((CBCGPPropertyPage*)pPage);
        // The strings at 1664, 1668 and 1672 and the int at 1676 are what the exchange moves; 1668
        // stays unset so its saved value can only come from control 3006.
        Module1.CString_SetString((ATL.CStringT*)((byte*)pPage + 1664), "srv");
        Module1.CString_SetString((ATL.CStringT*)((byte*)pPage + 1672), "pw");
        *(int*)((byte*)pPage + 1676) = 1;

        CDataExchange dxLoad = Exchange(pPage, 0);
        Module1.CSPInstancePage_DoDataExchange(pPage, &dxLoad);
        // Overwriting the field and the choice after the load leaves the controls as the only
        // source: the save brings back srv, sa, pw and choice 1.
        Module1.CString_SetString((ATL.CStringT*)((byte*)pPage + 1664), "");
        *(int*)((byte*)pPage + 1676) = 5;
        Module1.SetWindowTextW(*(HWND__**)((byte*)Module1.CWnd_GetDlgItem((CWnd*)pPage, 3006) + 32), "sa");
        CDataExchange dxSave = Exchange(pPage, 1);
        Module1.CSPInstancePage_DoDataExchange(pPage, &dxSave);

        Assert.Equal("srv", Module1.CString_GetString((ATL.CStringT*)((byte*)pPage + 1664)));
        Assert.Equal("sa", Module1.CString_GetString((ATL.CStringT*)((byte*)pPage + 1668)));
        Assert.Equal("pw", Module1.CString_GetString((ATL.CStringT*)((byte*)pPage + 1672)));
        Assert.Equal(1, *(int*)((byte*)pPage + 1676));

        // Clearing button 3004 and saving again turns the choice from 1 into -1.
        Module1.CButton_SetCheck((CButton*)Module1.CWnd_GetDlgItem((CWnd*)pPage, 3004), 0);
        Module1.CSPInstancePage_DoDataExchange(pPage, &dxSave);
        Assert.Equal(-1, *(int*)((byte*)pPage + 1676));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void AuthenticationChoiceEnablesLoginAndPasswordForSqlLoginOnly(int nChoice)
    {
        CSPInstancePage* pPage = (CSPInstancePage*)Module1.CSPInstancePage_CreateObject();
        Module1.CBCGPPropertyPage_OnSetActive((CBCGPPropertyPage*)pPage);

        // The choice goes in by pointer; 0 leaves controls 3005 and 3006 disabled and 1 enables
        // both, so IsEnabled's result equals the choice.
        Module1.CSPInstancePage_OnRbOption(pPage, &nChoice);

        Assert.Equal(nChoice, IsEnabled((CWnd*)pPage, 3005));
        Assert.Equal(nChoice, IsEnabled((CWnd*)pPage, 3006));
    }

    [Fact]
    public void PagesColourTheirControlsWithTheirOwnBrushAndFont()
    {
        CSPInstancePage* pPage = (CSPInstancePage*)Module1.CSPInstancePage_CreateObject();
        Module1.CBCGPPropertyPage_OnSetActive((CBCGPPropertyPage*)pPage);
        CDC dc = new CDC { m_hDC = Module1.GetDC(null) };
        CWnd* pLabel = Module1.CWnd_GetDlgItem((CWnd*)pPage, -1);
        CWnd* pEdit = Module1.CWnd_GetDlgItem((CWnd*)pPage, 3015);

        // For code 1 on the edit, no font is selected, background mode becomes 1 and the page's
        // brush at offset 1728 comes back; for code 6 on the label (ID -1) the font at 1736 is
        // selected.
        HBRUSH__* hBrush = Module1.CSPInstancePage_OnCtlColor(pPage, &dc, pEdit, 1u);
        Assert.Equal(0, Module1.s_mapDCs[(nint)dc.m_hDC].hSelected);
        Assert.Equal(1, Module1.s_mapDCs[(nint)dc.m_hDC].nBkMode);
        Assert.True(hBrush != null && hBrush == *(HBRUSH__**)((byte*)pPage + 1728));

        Module1.CSPInstancePage_OnCtlColor(pPage, &dc, pLabel, 6u);
        Assert.Equal(*(nint*)((byte*)pPage + 1736), Module1.s_mapDCs[(nint)dc.m_hDC].hSelected);
    }

    [Fact]
    public void FinishAndSummaryPagesBindTheirControls()
    {
        CSPFinishPage* pFinish = (CSPFinishPage*)Module1.CSPFinishPage_CreateObject();
        CSPSummaryPage* pSummary = (CSPSummaryPage*)Module1.CSPSummaryPage_CreateObject();
        Assert.Equal(1, Module1.CSPFinishPage_OnSetActive(pFinish));
        Module1.CBCGPPropertyPage_OnSetActive((CBCGPPropertyPage*)pSummary);

        CDataExchange dxFinish = Exchange(pFinish, 0);
        CDataExchange dxSummary = Exchange(pSummary, 0);
        Module1.CSPFinishPage_DoDataExchange(pFinish, &dxFinish);
        Module1.CSPSummaryPage_DoDataExchange(pSummary, &dxSummary);

        // The load exchange binds the members at offsets 496 and 612 of the finish page and 496 of
        // the summary page to IDs 3014, 3009 and 3001, and looking up 3014 returns that member
        // itself.
        Assert.Equal(3014, Module1.CWnd_GetDlgCtrlID((CWnd*)((byte*)pFinish + 496)));
        Assert.Equal(3009, Module1.CWnd_GetDlgCtrlID((CWnd*)((byte*)pFinish + 612)));
        Assert.Equal(3001, Module1.CWnd_GetDlgCtrlID((CWnd*)((byte*)pSummary + 496)));
        Assert.True(Module1.CWnd_GetDlgItem((CWnd*)pFinish, 3014) == (CWnd*)((byte*)pFinish + 496));
    }

    [Fact]
    public void SheetHandlesThePostedResultThroughItsMessageMap()
    {
        // The sheet occupies a 23968-byte block, with its finish page pointer at offset 23960.
        CSPSheet* pSheet = Module1.CSPSheet_Construct((CSPSheet*)Module1.@new(23968u));
        HWND__* hSheet = *(HWND__**)((byte*)pSheet + 32);
        CSPFinishPage* pFinish = *(CSPFinishPage**)((byte*)pSheet + 23960);
        tagMSG msg;
        long lResult;

        // Posting only queues message 0x401: the status stays 0 until PeekMessageW takes it and
        // the sheet's message map handles it.
        Module1.CSPSheet_PostInstalUninstal(pSheet, 0x401u, 1);
        Assert.Equal(0, Module1.CSPSheet_GetInstalUninstalStatus(pSheet));
        Assert.Equal(1, Module1.PeekMessageW(&msg, hSheet));
        Assert.Equal(1, Module1.CWnd_OnWndMsg((CWnd*)pSheet, Module1.CSPSheet_GetMessageMap(pSheet), msg.message, msg.wParam, msg.lParam, &lResult));

        // Dispatch empties the queue, sets the status to 1, leaves all five image entries zero and
        // keeps the finish page's window.
        Assert.Equal(0, Module1.PeekMessageW(&msg, hSheet));
        Assert.Equal(1, Module1.CSPSheet_GetInstalUninstalStatus(pSheet));
        Assert.Equal(new uint[5], Module1.s_mapSheetImages[(nint)pSheet]);
        Assert.NotNull(Module1.WndFind(*(HWND__**)((byte*)pFinish + 32)));
    }

    [Fact]
    public void ComputerInfoPageBindsItsControlAndGoesWithItsWindow()
    {
        CSPSheet* pSheet = Module1.CSPSheet_Construct((CSPSheet*)Module1.@new(23968u));
        CSPInstanceCompInfo* pPage = *(CSPInstanceCompInfo**)((byte*)pSheet + 23944);
        Module1.CBCGPPropertyPage_OnSetActive((CBCGPPropertyPage*)pPage);
        CDataExchange dx = Exchange(pPage, 0);
        Module1.CSPInstanceCompInfo_DoDataExchange(pPage, &dx);
        HWND__* hControl = *(HWND__**)((byte*)pPage + 496 + 32);
        long lResult = 0;

        Assert.Equal(3018, Module1.CWnd_GetDlgCtrlID((CWnd*)((byte*)pPage + 496)));
        // Message 2 through the page's map clears the page's handle and drops the bound control's
        // window, so that handle is read beforehand.
        Assert.Equal(1, Module1.CWnd_OnWndMsg((CWnd*)pPage, Module1.CSPInstanceCompInfo_GetMessageMap(pPage), 2u, 0, 0, &lResult));
        Assert.True(*(HWND__**)((byte*)pPage + 32) == null);
        Assert.Null(Module1.WndFind(hControl));
    }
}
