using System;
using SAP.Middleware.Connector;

internal class CustomRFCServerManager
{
    private RfcServer _sapHost = null;

    public void InitializeServer()
    {
        Type[] serverFunctions = new Type[] { typeof(CustomRFCServerListener) };
        SAPConfig sapConfig = new SAPConfig();
        _sapHost = RfcServerManager.GetServer(sapConfig.GetParameters("NCO_Server2"), serverFunctions);
        _sapHost.Start();
    }
}
