/*
 * Checks DnJftCls and DnUProcApiCls through their public calls. The id stays non-zero until
 * Dispose, and a new object reports "No error". Each DeclareVar result becomes the last error, and
 * Dispose can be called twice.
 */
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
        // The second Dispose belongs to the test: it must not throw.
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

    [Fact]
    public void DeclareVarRecordsItsResultAsTheLastError()
    {
        using var jft = new DnJftCls();
        string msg = null;
        Assert.Equal(DNJFT_RETURN_VALUE.DNJFT_FUNCTION_PASSED, jft.DnJft_DeclareVar(new DNJFT_VAR_DEF { AliasName = "TestAliasA", VarName = "VarA" }));
        Assert.Equal(DNJFT_RETURN_VALUE.DNJFT_FUNCTION_PASSED, jft.DnJft_DeclareVar(new DNJFT_VAR_DEF { AliasName = "TestAliasB", VarName = "VarB" }));
        // After two successful declarations, the last error is DNJFT_FUNCTION_PASSED with the text
        // "No error".
        Assert.Equal(DNJFT_RETURN_VALUE.DNJFT_FUNCTION_PASSED, jft.DnJft_GetLastError(ref msg));
        Assert.Equal("No error", msg);
        // Reusing TestAliasA with another variable name fails with DNJFT_ALIAS_EXISTING. The next
        // GetLastError returns that code, with its name as the message.
        Assert.Equal(DNJFT_RETURN_VALUE.DNJFT_ALIAS_EXISTING, jft.DnJft_DeclareVar(new DNJFT_VAR_DEF { AliasName = "TestAliasA", VarName = "VarC" }));
        Assert.Equal(DNJFT_RETURN_VALUE.DNJFT_ALIAS_EXISTING, jft.DnJft_GetLastError(ref msg));
        Assert.Equal("DNJFT_ALIAS_EXISTING", msg);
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
