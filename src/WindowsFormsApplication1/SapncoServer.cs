/*
 * Creates and starts an RFC server whose functions come from the IDoc handler class, and wires in
 * error handlers, a transaction-ID handler and a subscriber that prints each received IDoc.
 * Handlers are attached before Start so calls arriving right after start already see them. The
 * error handler assembles a description of the failure and throws it.
 */
using System;
using System.Collections.Generic;
using SAP.Middleware.Connector;

namespace WindowsFormsApplication1
{
    public class SapncoServer
    {
        private RfcServer _rfcServer = null;

        public void RegisterRfcServer()
        {
            try
            {
                Type[] serverFunctions = new Type[] { typeof(SAPServerHandler) };
                // The server is created once per instance, and a second call reuses it.
                if (_rfcServer == null)
                    _rfcServer = RfcServerManager.GetServer("NCO_Server1", serverFunctions);

                //you can also add error event handlers
                _rfcServer.RfcServerError += new RfcServerErrorEventHandler(OnRfcServerError);
                _rfcServer.RfcServerApplicationError += new RfcServerErrorEventHandler(OnRfcServerError);
                // Transactional calls are screened by this handler's shared TID list.
                _rfcServer.TransactionIDHandler = new SapncoTidHandler();

                // The event is static, so this subscription ties the handler class's IDoc results
                // to this instance's printer.
                SAPServerHandler.IDocEndReceiveCompleteEvent += SAPServerHandler_IDocEndReceiveCompleteEvent;
                _rfcServer.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SAPServerHandler_IDocEndReceiveCompleteEvent(Dictionary<string, List<string>> diclist)
        {
            foreach (KeyValuePair<string, List<string>> idoc in diclist)
            {
                // Prints one line per document with segments joined by " | ", for example "IDoc
                // 42: A | B".
                Console.WriteLine(String.Format("IDoc {0}: {1}", idoc.Key, String.Join(" | ", idoc.Value)));
            }
        }

        private static void OnRfcServerError(Object server, RfcServerErrorEventArgs errorEventData)
        {
            string errorMessage = string.Empty;
            RfcServer theServer = server as RfcServer;
            RfcServerApplicationException appError = errorEventData.Error as RfcServerApplicationException;
            // An application exception means the handler function itself failed; anything else is
            // reported as a server error.
            if (appError != null)
            {
                errorMessage += String.Format("RfcServerApplicationError occured in RFC server {0} :", theServer.Name);
            }
            else
            {
                errorMessage += String.Format("RfcServerError occured in RFC server {0} :", theServer.Name);
            }
            // Caller system and function name are added only when context info is present.
            if (errorEventData.ServerContextInfo != null)
            {
                errorMessage += String.Format("RFC Caller System ID: {0} ", errorEventData.ServerContextInfo.SystemAttributes.SystemID);
                errorMessage += String.Format("RFC function Name: {0} ", errorEventData.ServerContextInfo.FunctionName);
            }
            errorMessage += String.Format("Error type: {0}", errorEventData.Error.GetType().Name);
            errorMessage += String.Format("Error message: {0}", errorEventData.Error.Message);
            // Inner exception details are added only for application errors.
            if (appError != null && appError.InnerException != null)
            {
                errorMessage += String.Format("Inner exception type: {0}", appError.InnerException.GetType().Name);
                errorMessage += String.Format("Inner exception message: {0}", appError.InnerException.Message);
            }

            // The collected text is raised as a plain Exception out of the event handler.
            throw new Exception(errorMessage);
        }
    }
}
