// Stand-in for the ERP's company API (SAPbobsCOM): the company database (SQL Server or HANA)
// cannot run here, so a query through it fails with a clear error.
using System;

namespace SAPbobsCOM
{
    public enum BoObjectTypes { BoRecordset = 300 }

    public enum BoDataServerTypes { dst_MSSQL2016 = 10, dst_HANADB = 9 }

    public class Company
    {
        public int Version { get; set; } = 1000000;
        public BoDataServerTypes DbServerType { get; set; } = BoDataServerTypes.dst_MSSQL2016;

        public object GetBusinessObject(BoObjectTypes type)
        {
            return new Recordset();
        }
    }

    public class Recordset
    {
        public bool EoF { get { return true; } }
        public int RecordCount { get { return 0; } }
        public Fields Fields { get; } = new Fields();

        public void DoQuery(string query)
        {
            throw new NotSupportedException("The company database is not available in the stand-in client: " + query);
        }

        public void MoveNext()
        {
        }
    }

    public class Fields
    {
        public int Count { get { return 0; } }

        public Field Item(object index)
        {
            throw new IndexOutOfRangeException("Field " + index);
        }
    }

    public class Field
    {
        public object Value { get; set; }
        public string Name { get; set; }
    }
}
