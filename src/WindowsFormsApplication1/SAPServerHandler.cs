/*
 * Holds static RFC server functions that the connector finds by their annotated names. The IDoc
 * function groups incoming data segments by document number and passes the result to subscribers
 * through a static event. The other functions fill export values from fixed text or from an
 * imported value.
 */
using SAP.Middleware.Connector;
using System.Collections.Generic;

namespace WindowsFormsApplication1
{
    //example of RFC server function/method
    public class SAPServerHandler
    {
        public delegate void IDocReceiveEventHandler(Dictionary<string, List<string>> diclist);
        public static event IDocReceiveEventHandler IDocEndReceiveCompleteEvent;

        [RfcServerFunction(Name = "IDOC_INBOUND_ASYNCHRONOUS", Default = false)]
        public static void IDOC_INBOUND_ASYNCHRONOUS(RfcServerContext context, IRfcFunction function)
        {
            // Maps each document number to the SDATA strings of its data records, in table order.
            Dictionary<string, List<string>> diclist = new Dictionary<string, List<string>>();
            string docnumber = string.Empty;
            IRfcTable ediDC40 = function.GetTable("IDOC_CONTROL_REC_40");
            foreach (IRfcStructure element in ediDC40)
            {
                docnumber = element.GetValue("DOCNUM").ToString();
                // A repeated DOCNUM in the control table makes Add throw.
                diclist.Add(docnumber, new List<string>());
            }

            IRfcTable ediDD40 = function.GetTable("IDOC_DATA_REC_40");
            foreach (IRfcStructure element in ediDD40)
            {
                string sdata = element.GetValue("SDATA").ToString();
                // Each data record's DOCNUM must already be a key from the control table, or the
                // indexer throws.
                diclist[element.GetValue("DOCNUM").ToString()].Add(sdata);
            }

            // Raised only when something is subscribed, and subscribers run synchronously inside
            // this call.
            if (IDocEndReceiveCompleteEvent != null)
                IDocEndReceiveCompleteEvent(diclist);
        }

        [RfcServerFunction(Name = "STFC_CONNECTION", Default = false)]
        public static void StfcConnection(RfcServerContext context, IRfcFunction function)
        {
            function.SetValue("ECHOTEXT", "HYD ECHOTEXT");
            function.SetValue("RESPTEXT", "HYD RESPTEXT");
        }

        [RfcServerFunction(Name = "ZHYD_NCOTEST", Default = false)]
        public static void ZHYD_NCOTEST(RfcServerContext context, IRfcFunction function)
        {
            string MATNR = function.GetValue("MATNR").ToString();
            // Prefixes the imported value, so MATNR "100" becomes "HYD100".
            function.SetValue("OMATNR", "HYD" + MATNR);
        }

        [RfcServerFunction(Name = "ZHYD_NCOTEST1", Default = false)]
        public static void ZHYD_NCOTEST1(RfcServerContext context, IRfcFunction function)
        {
            string MATNR = function.GetValue("MATNR").ToString();
            function.SetValue("OMATNR", "HYD" + MATNR);
        }
    }
}
