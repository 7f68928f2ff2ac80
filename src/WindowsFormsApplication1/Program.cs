/*
 * Registers the SAPConfig destination configuration, sets up the client destination, the RFC
 * server and the custom server manager, then keeps the process alive until Enter is read.
 */
using System;
using SAP.Middleware.Connector;

namespace WindowsFormsApplication1
{
    static class Program
    {
        static void Main()
        {
            RfcDestinationManager.RegisterDestinationConfiguration(new SAPConfig());
            new SapncoClient().RegisterRfcDestination();
            new SapncoServer().RegisterRfcServer();
            new CustomRFCServerManager().InitializeServer();
            Console.WriteLine("The RFC servers are running. Press Enter to stop.");
            Console.ReadLine();
        }
    }
}
