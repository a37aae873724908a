using DnJft;
using Xunit;

public class DnJftClsTests
{
    [Fact]
    public void IdIsNonZeroUntilDispose()
    {
        var jft = new DnJftCls();
        uint id = 0;
        Assert.Equal(DNJFT_RETURN_VALUE.DNJFT_FUNCTION_PASSED, jft.DnJft_GetDnJftClsId(ref id));
        Assert.NotEqual(0u, id);
        jft.Dispose();
        jft.DnJft_GetDnJftClsId(ref id);
        Assert.Equal(0u, id);
        jft.Dispose();
    }

    [Fact]
    public void NewObjectHasNoLastError()
    {
        using var jft = new DnJftCls();
        string msg = null;
        Assert.Equal(DNJFT_RETURN_VALUE.DNJFT_FUNCTION_PASSED, jft.DnJft_GetLastError(ref msg));
        Assert.Equal("No error", msg);
    }
}

public class DnUProcApiClsTests
{
    [Fact]
    public void NewObjectHasNoErrorMessageAndDisposesTwice()
    {
        var uproc = new DnUProcApiCls();
        string msg = null;
        Assert.Equal(DNJFT_UPROCAPI_RETURN_VALUE.DNJFT_UPROC_OK, uproc.DnUProcApi_GetErrorMessage(ref msg));
        Assert.Equal("No error", msg);
        uproc.Dispose();
        uproc.Dispose();
    }
}
