/*
 * Tracks transaction IDs in one static list shared by all instances, so a TID is accepted only
 * while it is not already recorded.
 */
using System;
using System.Collections.Generic;
using SAP.Middleware.Connector;

namespace WindowsFormsApplication1
{
    public class SapncoTidHandler : ITransactionIDHandler
    {
        static private List<String> tids = new List<String>();
        public bool CheckTransactionID(RfcServerContextInfo serverContext, RfcTID tid)
        {
            lock (tids)
            {
                // A TID already in the list returns false, so the call is treated as already
                // handled.
                if (tids.Contains(tid.TID))
                {
                    return false;
                }
                else
                {
                    tids.Add(tid.TID);
                    return true;
                }
            }
        }

        public void ConfirmTransactionID(RfcServerContextInfo serverContext, RfcTID tid)
        {
            lock (tids)
            {
                // Removing the TID lets the same ID pass a later check again.
                tids.Remove(tid.TID);
            }
        }

        public void Commit(RfcServerContextInfo serverContext, RfcTID tid)
        {
            lock (tids)
            {
                // Commit succeeds only for a TID recorded by CheckTransactionID and not yet
                // confirmed or rolled back.
                if (!tids.Contains(tid.TID))
                {
                    throw new Exception("tid " + tid.TID + " doesn't exist, hence it cannot be committed");
                }
            }
        }

        public void Rollback(RfcServerContextInfo serverContext, RfcTID tid)
        {
            tids.Remove(tid.TID);
        }
    }
}
