using System;
using System.Collections.Generic;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// A record of a user-defined object (EvbetixDI.GetUDODefinition / UpdateUDO): header and
    /// child table lines with their field values.
    /// </summary>
    public class UDODefinition
    {
        public UDOHeaderTableDefinition HeaderTable { get; set; } = new UDOHeaderTableDefinition();
        public List<UDOSlaveTableDefinition> SlaveTables { get; set; } = new List<UDOSlaveTableDefinition>();
        public bool SuccessfullLoaded { get; set; }
        public string ExceptionMessage { get; set; }
    }

    public class UDOHeaderTableDefinition
    {
        public string UDOName { get; set; }
        public SAPbobsCOM.BoUDOObjType UDOType { get; set; }
        public string HeaderTableName { get; set; }
        /// <summary>Key of master data objects.</summary>
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>Key of document objects.</summary>
        public int DocNum { get; set; }
        public int? Series { get; set; }
        public List<UDOData> DataCollection { get; set; } = new List<UDOData>();
    }

    public class UDOSlaveTableDefinition
    {
        public string SlaveTableName { get; set; }
        /// <summary>Fields whose values find the existing line to update.</summary>
        public List<string> CheckFields { get; set; } = new List<string>();
        /// <summary>Line found or updated; -2 for a new line.</summary>
        public int LineId { get; set; }
        public List<UDOData> DataCollection { get; set; } = new List<UDOData>();
    }

    /// <summary>
    /// One field value: field name (U_...), its .NET type and the value.
    /// </summary>
    public class UDOData
    {
        public string Name { get; set; }
        public Type DataType { get; set; }
        public object Value { get; set; }
    }
}
