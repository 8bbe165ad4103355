/*
 * Shared enums: message severities numbered from 1 to 3, the states a tree instance can be in, and
 * tree formats with explicit values 0 to 6.
 */
namespace BELLERIA.Runtime
{
    public enum ValidateMessageSeverity
    {
        Error = 1,
        Warning = 2,
        Info = 3,
    }
    
    public enum TreeInstanceState
    {
        NotFound,
        NoData,
        NotXML,
        WellFormed,
        Valid,
    }

    public enum TreeType
    {
        XML = 0,
        CSV = 1,
        RPT = 2,
        TXT = 3,
        XBRL = 4,
        BNK = 5,
        JSON = 6

    }
}
