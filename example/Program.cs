/*
 * Shows the DnJft wrapper in use. It reads the object's id and last error, declares variables and
 * reads the last error again. It then disposes the object, reads the id once more, and finally
 * prints a DnUProcApiCls error message inside a using block.
 */
using System;
using DnJft;

/* The library's example: makes a DnJftCls and a DnUProcApiCls and prints what each call gives. */
var jft = new DnJftCls();
uint id = 0;
string msg = null;
Console.WriteLine($"DnJft_GetDnJftClsId: {jft.DnJft_GetDnJftClsId(ref id)}, id {id}");
Console.WriteLine($"DnJft_GetLastError: {jft.DnJft_GetLastError(ref msg)}, \"{msg}\"");
Console.WriteLine($"DnJft_DeclareVar Speed as SPD: {jft.DnJft_DeclareVar(new DNJFT_VAR_DEF { AliasName = "SPD", VarName = "Speed" })}");
Console.WriteLine($"DnJft_DeclareVar Mode as MOD: {jft.DnJft_DeclareVar(new DNJFT_VAR_DEF { AliasName = "MOD", VarName = "Mode" })}");
// SPD is already taken by Speed, so this call and the last-error read after it show the
// duplicate-alias result.
Console.WriteLine($"DnJft_DeclareVar Size as SPD: {jft.DnJft_DeclareVar(new DNJFT_VAR_DEF { AliasName = "SPD", VarName = "Size" })}");
Console.WriteLine($"DnJft_GetLastError: {jft.DnJft_GetLastError(ref msg)}, \"{msg}\"");
jft.Dispose();
// The return code is ignored; only the id written after Dispose is printed.
jft.DnJft_GetDnJftClsId(ref id);
Console.WriteLine($"after Dispose: id {id}");

using (var uproc = new DnUProcApiCls())
{
    Console.WriteLine($"DnUProcApi_GetErrorMessage: {uproc.DnUProcApi_GetErrorMessage(ref msg)}, \"{msg}\"");
}
