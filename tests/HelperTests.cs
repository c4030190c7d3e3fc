using Xunit;

public unsafe class HelperTests
{
    [Fact]
    public void GetPtrInArrayThrowsOutsideTheCount()
    {
        CWndArray* pArray = (CWndArray*)Module1.@new(32u);
        // A growth of -1 leaves the growth at +24 untouched. This call sets the count at +8 to 2
        // and allocates the buffer at +16 with null elements.
        Module1.CWndArray_SetSize(pArray, 2, -1);

        Assert.True(Module1.GetPtrInArray(pArray, 1) == *(CWnd***)((byte*)pArray + 16) + 1);
        // Index 2 equals the count, so it is just out of range, and -1 is negative; both must
        // throw.
        Assert.Throws<CInvalidArgException>(() => Module1.GetPtrInArray(pArray, 2));
        Assert.Throws<CInvalidArgException>(() => Module1.GetPtrInArray(pArray, -1));
    }

    [Fact]
    public void RectInflatesDeflatesAndMeasures()
    {
        CRect rect;
        tagRECT delta = new tagRECT { left = 1, top = 2, right = 3, bottom = 4 };
        Module1.CRect_Construct(&rect, 10, 20, 110, 70);

        // Inflating subtracts the left and top deltas and adds the right and bottom ones: 10-1=9,
        // 20-2=18, 110+3=113, 70+4=74. That gives a width of 113-9=104 and a height of 74-18=56.
        Module1.CRect_InflateRect(&rect, &delta);
        Assert.Equal((9, 18, 113, 74), (rect.left, rect.top, rect.right, rect.bottom));
        Assert.Equal(104, Module1.CRect_Width(&rect));
        Assert.Equal(56, Module1.CRect_Height(&rect));

        Module1.CRect_DeflateRect(&rect, &delta);
        Assert.Equal((10, 20, 110, 70), (rect.left, rect.top, rect.right, rect.bottom));
    }

    [Fact]
    public void VisualManagerOverridesAndApplyLookFillTheDC()
    {
        CSysazoVisualManager* pManager = (CSysazoVisualManager*)Module1.CSysazoVisualManager_CreateObject();
        // GetDC registers a fresh CDCState. A fill records only its last rect and colour, so each
        // check reads the state just after its own call.
        CDC dc = new CDC { m_hDC = Module1.GetDC(null) };
        CBCGPToolTipParams toolTip;
        *(int*)((byte*)&toolTip + 40) = 1;
        CRect rect = new CRect { left = 1, top = 2, right = 30, bottom = 40 };

        Assert.Equal(1, Module1.CSysazoVisualManager_OnFillTooltip(pManager, &toolTip, 0u));
        Assert.Equal(0, *(int*)((byte*)&toolTip + 40));
        Assert.Equal(0, Module1.CSysazoVisualManager_AreFlatGridFilterButtons(pManager));
        Assert.Equal(0u, Module1.CSysazoVisualManager_GetDisabledTextColor(pManager, 1));
        Assert.Equal(1, Module1.CSysazoVisualManager_OnFillGridFilterButton(pManager, null, &dc, rect, 0));
        Assert.Equal(30, Module1.s_mapDCs[(nint)dc.m_hDC].rectFill.right);

        CRect header = new CRect { left = 5, top = 6, right = 7, bottom = 8 };
        Module1.CSysazoVisualManager_OnFillHeaderCtrlBackground(pManager, null, &dc, &header, 0, 0);
        Assert.Equal(7, Module1.s_mapDCs[(nint)dc.m_hDC].rectFill.right);

        Module1.CSPRegDllApp_ApplyLook(null, &dc, rect, 0x123456u);
        Assert.Equal((30, 0x123456u), (Module1.s_mapDCs[(nint)dc.m_hDC].rectFill.right, Module1.s_mapDCs[(nint)dc.m_hDC].clrFill));
    }

    [Fact]
    public void WindowHelpersCreateByIdAndSetFontCheckAndEnabling()
    {
        CSPFinishPage* pFinish = (CSPFinishPage*)Module1.CSPFinishPage_CreateObject();
        CDialog* pDialog = (CDialog*)Module1.@new(40u);
        // The page must get its window first, or the dialog's parent handle would be null.
        Assert.Equal(1, Module1.CSPFinishPage_OnSetActive(pFinish));
        Assert.Equal(1, Module1.CDialog_Create(pDialog, 3000u, (CWnd*)pFinish));
        CWnd* pButton = Module1.CWnd_GetDlgItem((CWnd*)pDialog, 3003);
        Module1.CWndState state = Module1.WndFind(*(HWND__**)((byte*)pButton + 32));

        Assert.Equal((nint)(*(HWND__**)((byte*)pFinish + 32)), Module1.WndFind(*(HWND__**)((byte*)pDialog + 32)).hParent);
        // The font object sits at +748 of the page, so its handle is at +752, 4 bytes in.
        Module1.CWnd_SetFont(pButton, (CFont*)((byte*)pFinish + 748), 1);
        Assert.Equal(*(nint*)((byte*)pFinish + 752), state.hFont);
        Module1.CWnd_SetFont(pButton, null, 1);
        Assert.Equal(0, state.hFont);
        Module1.CButton_SetCheck((CButton*)pButton, 1);
        Assert.Equal(1, state.nCheck);
        Module1.CWnd_DisableWindow(pButton);
        Assert.False(state.blEnabled);
        Module1.CWnd_EnableWindow(pButton);
        Assert.True(state.blEnabled);
    }

    [Fact]
    public void AppFlagsAreTheMaskedBits()
    {
        CWinApp app;
        *(int*)((byte*)&app + 172) = 0x2A;

        // 0x2A has bits 0x20, 0x8 and 0x2 set. The helpers return the masked bit itself rather
        // than 1, and a clear bit gives 0.
        Assert.Equal((0x20, 0, 0x8, 0, 0x2, 0), (Module1.IsAutomation(&app), Module1.HasPermission(&app), Module1.IsInvisible(&app), Module1.CheckShellCommand(&app), Module1.IsFlag2Set(&app), Module1.IsFlag1Set(&app)));
        Assert.Equal(5000u, Module1.CWinApp_GetActivateAppMsg(&app));
    }
}
