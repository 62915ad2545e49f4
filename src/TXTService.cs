/*
 * Serves text-file source data through TXTDAL, reading everything from TXTOpenParams, and the
 * ConditionParams argument is never used.
 */
using CnasSynchronusIDAL;
using CnasSynchrousModel;
using System.Collections.Generic;
using System.Data;

namespace CnasSynchronusDAL
{
    public class TXTService : ITXTService, ISourceDataBaseService<TXTOpenParams, ConditionParams>
    {
        public Dictionary<string, DataTable> GetInstrumentData(TXTOpenParams t)
        {
            Dictionary<string, DataTable> pairs = new Dictionary<string, DataTable>();
            // The column read is wrapped under the single key "txt", so callers get a one-entry
            // dictionary.
            pairs.Add("txt", TXTDAL.ReadTxtFileColumn(t));
            return pairs;
        }

        public DataTable GetInstrumentDataByDate(TXTOpenParams t, ConditionParams u)
        {
            return TXTDAL.ReadTxtFileData(t);
        }

        public DataTable GetInstrumentDataStruct(TXTOpenParams t, ConditionParams u)
        {
            return TXTDAL.ReadTxtFileColumn(t);
        }
    }
}
