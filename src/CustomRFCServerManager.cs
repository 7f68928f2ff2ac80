/*
 * Builds server parameters from the shared destination settings plus server entries, then creates
 * and starts an RFC server that dispatches to the listener's annotated function.
 */
using System;
using SAP.Middleware.Connector;

internal class CustomRFCServerManager
{
    private RfcServer _sapHost = null;

    public void InitializeServer()
    {
        Type[] serverFunctions = new Type[] { typeof(CustomRFCServerListener) };
        SAPConfig sapConfig = new SAPConfig();
        RfcConfigParameters parameters = sapConfig.GetParameters("NCO_Server2");
        parameters.Add("PROGRAM_ID", "NCO_Server2");
        // SYSNR comes from the settings, so "00" gives gateway service "sapgw00".
        parameters.Add("GWSERV", "sapgw" + parameters["SYSNR"]);
        parameters.Add("REPOSITORY_DESTINATION", "105");
        _sapHost = RfcServerManager.GetServer(parameters, serverFunctions);
        _sapHost.Start();
    }
}
