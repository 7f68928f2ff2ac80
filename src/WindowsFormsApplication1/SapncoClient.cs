/*
 * Looks up the destination named "105" once and caches it; later calls reuse the stored
 * destination, and lookup failures are rethrown to the caller.
 */
using System;
using SAP.Middleware.Connector;

namespace WindowsFormsApplication1
{
    public class SapncoClient
    {
        private RfcDestination _rfcDestination = null;

        public void RegisterRfcDestination()
        {
            try
            {
                if (_rfcDestination == null)
                    _rfcDestination = RfcDestinationManager.GetDestination("105");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
