/*
 * Writes a two-element window array and then two handles into one archive, and reads them back in
 * the same order. The remaining tests check that a read past the data and a null buffer throw.
 * Page server-name lists are also emptied twice.
 */
using Xunit;

public unsafe class StorageTests
{
    [Fact]
    public void WindowArrayAndHandlesRoundTripThroughTheArchive()
    {
        CWndArray* pStored = (CWndArray*)Module1.@new(32u);
        // Sizing to two before writing gives GetPtrInArray slots 0 and 1.
        Module1.CWndArray_SetSize(pStored, 2, -1);
        *Module1.GetPtrInArray(pStored, 0) = (CWnd*)0x1122334455667788;
        *Module1.GetPtrInArray(pStored, 1) = (CWnd*)0x0102030405060708;
        HWND__** rghStored = stackalloc HWND__*[] { (HWND__*)0x7FFF00001111, (HWND__*)0x7FFF00002222 };
        CArchive* pAr = (CArchive*)Module1.@new((uint)sizeof(CArchive));

        Module1.CWndArray_Serialize(pStored, pAr);
        Module1.SerializeElements(pAr, rghStored, 2);

        CWndArray* pLoaded = (CWndArray*)Module1.@new(32u);
        HWND__** rghLoaded = (HWND__**)Module1.@new(16u);
        // Mode 1 and position 0 switch the same buffer to loading from its start, so the array and
        // handles come back in writing order.
        pAr->m_nMode = 1;
        pAr->m_nPos = 0;
        Module1.CWndArray_Serialize(pLoaded, pAr);
        Module1.SerializeElements(pAr, rghLoaded, 2);

        // The loaded array's count, read at offset 8, must be 2.
        Assert.Equal(2, *(int*)((byte*)pLoaded + 8));
        Assert.True(*Module1.GetPtrInArray(pLoaded, 0) == (CWnd*)0x1122334455667788);
        Assert.True(*Module1.GetPtrInArray(pLoaded, 1) == (CWnd*)0x0102030405060708);
        Assert.True(rghLoaded[0] == rghStored[0] && rghLoaded[1] == rghStored[1]);

        // With both records already read, a further read throws an archive exception with cause 3.
        Assert.Equal(3, Assert.Throws<CArchiveException>(() => Module1.SerializeElements(pAr, (CServerName**)rghLoaded, 1)).m_cause);
        Assert.Throws<CInvalidArgException>(() => Module1.SerializeElements(pAr, (CBCGPButton**)null, 1));
    }

    [Fact]
    public void FreeNodesEmptiesTheListAndFreesItsChainOnce()
    {
        CSPInstancePage* pPage = (CSPInstancePage*)Module1.CSPInstancePage_CreateObject();
        CServerNameList* pList = Module1.CSPInstancePage_GetServerNameList(pPage);
        Module1.CServerNameList_AddTail(pList, (CServerName*)Module1.@new(28u));
        Module1.CServerNameList_AddTail(pList, (CServerName*)Module1.@new(28u));

        // The second call finds the list already empty, so the two nodes are freed by the first
        // call only.
        Module1.CServerNameList_FreeNodes(pList);
        Module1.CServerNameList_FreeNodes(pList);

        // The pointers at offsets 4, 12 and 20 must all be null after the frees.
        Assert.True(*(void**)((byte*)pList + 4) == null && *(void**)((byte*)pList + 12) == null);
        Assert.True(*(void**)((byte*)pList + 20) == null);
    }
}
