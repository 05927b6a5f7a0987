/*
 * Data-contract enum naming views and stored procedures; numbering starts at 1, so default 0 names
 * no member.
 */
using System;
using System.Runtime.Serialization;

namespace DBTFCommons.Data
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/DBTFCommons.Data")]
    public enum CodeType
    {
        [EnumMember]
        View = 1,
        [EnumMember]
        StoredProcedure = 2,
    }
}
