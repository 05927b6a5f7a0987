using System;
using System.Runtime.Serialization;

namespace DBTFCommons.Data
{
    /// <summary>
    /// A flags enum in which TablesAndProcedures is exactly Tables | Procedures (1 | 2 = 3). Any new
    /// member must take the next unused bit (4, 8, ...), and TablesAndProcedures must be updated to include it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/DBTFCommons.Data")]
    [Flags]
    public enum SearchScope
    {
        [EnumMember]
        Tables = 1,
        [EnumMember]
        Procedures = 2,
        [EnumMember]
        TablesAndProcedures = 3
    }
}
