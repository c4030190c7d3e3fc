using Xunit;

public unsafe class HelperTests
{
    [Fact]
    public void GetPtrInArrayThrowsOutsideTheCount()
    {
        CWndArray* pArray = (CWndArray*)Module1.@new(32u);
        Module1.CWndArray_SetSize(pArray, 2, -1);

        Assert.True(Module1.GetPtrInArray(pArray, 1) == *(CWnd***)((byte*)pArray + 16) + 1);
        Assert.Throws<CInvalidArgException>(() => Module1.GetPtrInArray(pArray, 2));
        Assert.Throws<CInvalidArgException>(() => Module1.GetPtrInArray(pArray, -1));
    }

    [Fact]
    public void RectInflatesDeflatesAndMeasures()
    {
        CRect rect;
        tagRECT delta = new tagRECT { left = 1, top = 2, right = 3, bottom = 4 };
        Module1.CRect_Construct(&rect, 10, 20, 110, 70);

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
}
