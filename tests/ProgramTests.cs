/*
 * Runs the program's entry point once, in the static constructor with the console streams
 * redirected, then drives the stub gateway over HTTP and checks the JSON answers and what the
 * handlers write to stdout and stderr. All tests share one listener and the same captured writers,
 * so assertions search the accumulated text rather than exact output. The last test exercises the
 * TID handler directly.
 */
using System;
using System.IO;
using System.Net.Http;
using SAP.Middleware.Connector;
using WindowsFormsApplication1;
using Xunit;

public class ProgramTests
{
    private static readonly StringWriter output = new StringWriter();
    private static readonly StringWriter error = new StringWriter();
    private static readonly HttpClient client = new HttpClient();

    static ProgramTests()
    {
        Console.SetOut(output);
        Console.SetError(error);
        // Empty input makes ReadLine return at once, so Main returns while the listener task
        // started by RfcServer.Start keeps serving in the background.
        Console.SetIn(new StringReader(""));
        typeof(SapncoServer).Assembly.EntryPoint.Invoke(null, null);
    }

    private static string Call(string json)
    {
        // Port 3300 is the stub's 3300 plus SYSNR, so these tests rely on the configured system
        // number parsing to 0.
        return client.PostAsync("http://127.0.0.1:3300/", new StringContent(json)).Result.Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void FunctionsAnswer()
    {
        string answer = Call("{\"FUNCTION\":\"STFC_CONNECTION\"}");
        Assert.Contains("\"ECHOTEXT\":\"HYD ECHOTEXT\"", answer);
        Assert.Contains("\"RESPTEXT\":\"HYD RESPTEXT\"", answer);
        Assert.Contains("\"OMATNR\":\"HYD4711\"", Call("{\"FUNCTION\":\"ZHYD_NCOTEST\",\"MATNR\":\"4711\"}"));
        Assert.Contains("\"OMATNR\":\"HYD4712\"", Call("{\"FUNCTION\":\"ZHYD_NCOTEST1\",\"MATNR\":\"4712\"}"));
    }

    [Fact]
    public void ErrorsReachTheErrorHandler()
    {
        // MATNR is left out, so the handler is expected to fail; the stub turns the exception into
        // an ERROR answer and raises RfcServerApplicationError, whose handler writes to stderr.
        Assert.Contains("ERROR", Call("{\"FUNCTION\":\"ZHYD_NCOTEST\"}"));
        Assert.Contains("RfcServerApplicationError occured in RFC server NCO_Server1", error.ToString());
        Assert.Contains("ERROR", Call("{\"FUNCTION\":\"Z_NOT_SERVED\"}"));
        Assert.Contains("RfcServerError occured", error.ToString());
    }

    [Fact]
    public void IDocIsShown()
    {
        Call("{\"FUNCTION\":\"IDOC_INBOUND_ASYNCHRONOUS\",\"TID\":\"0A1B2C3D\",\"IDOC_CONTROL_REC_40\":[{\"DOCNUM\":\"1234\"},{\"DOCNUM\":\"1235\"}],"
            + "\"IDOC_DATA_REC_40\":[{\"DOCNUM\":\"1234\",\"SDATA\":\"E1MARAM 4711\"},{\"DOCNUM\":\"1234\",\"SDATA\":\"E1MAKTM Bolt\"},"
            + "{\"DOCNUM\":\"1235\",\"SDATA\":\"E1MARAM 4712\"}]}");
        Assert.Contains("IDoc 1234: E1MARAM 4711 | E1MAKTM Bolt", output.ToString());
        Assert.Contains("IDoc 1235: E1MARAM 4712", output.ToString());
    }

    [Fact]
    public void ListenerWritesTheCall()
    {
        Call("{\"FUNCTION\":\"Z_FUNCTION_TO_LISTEN_TO\",\"PARTNER\":\"0815\",\"TEXT\":\"hello\"}");
        Assert.Contains("\"PARTNER\":\"0815\",\"TEXT\":\"hello\"", output.ToString());
    }

    [Fact]
    public void TidHandlerRules()
    {
        SapncoTidHandler handler = new SapncoTidHandler();
        RfcTID tid = new RfcTID("TEST0001");
        Assert.True(handler.CheckTransactionID(null, tid));
        Assert.False(handler.CheckTransactionID(null, tid));
        handler.ConfirmTransactionID(null, tid);
        Assert.True(handler.CheckTransactionID(null, tid));
        // Assert.Throws matches the exact type Exception, not a subclass; TEST0002 was never
        // checked before this commit.
        Assert.Throws<Exception>(() => handler.Commit(null, new RfcTID("TEST0002")));
    }
}
