/*
 * Supplies one fixed set of connection settings whatever destination name is requested, since the
 * name argument is never read, and offers no change notifications.
 */
using SAP.Middleware.Connector;

public class SAPConfig : IDestinationConfiguration
{
    public bool ChangeEventsSupported()
    {
        return false;
    }

    public RfcConfigParameters GetParameters(string destinationName)
    {
        RfcConfigParameters parms = new RfcConfigParameters();
        parms.Add("NAME", "125");
        parms.Add("MSHOST", "172.16.43.41");
        parms.Add("GWHOST", "sapgateway.example");
        parms.Add("CLIENT", "125");
        parms.Add("GROUP", "PUBLIC");
        parms.Add("USER", "sapuser");
        parms.Add("PASSWD", "<PASSWORD>");
        // Also read by the server manager to build the gateway service name.
        parms.Add("SYSNR", "00");
        parms.Add("LANG", "EN");
        parms.Add("POOL_SIZE", "5");

        return parms;
    }

    public event RfcDestinationManager.ConfigurationChangeHandler ConfigurationChanged;
}
