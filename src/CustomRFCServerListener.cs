/*
 * Receives calls to one RFC server function and writes the incoming function's text form to the
 * console through an instance helper.
 */
using System;
using SAP.Middleware.Connector;

internal class CustomRFCServerListener
{

    void WriteReply(Object sender, String message)
    {
        Console.WriteLine(message);
    }

    [RfcServerFunction(Name = "Z_FUNCTION_TO_LISTEN_TO")]
    public static void ZfunctionToListenTo(RfcServerContext myServerContext, IRfcFunction myFunction)
    {
        new CustomRFCServerListener().WriteReply(myServerContext, myFunction.ToString());
    }
}
