// Stand-in for the ERP's data API (Interop.SAPbobsCOM.dll): the enumerations that the code uses.
namespace SAPbobsCOM
{
    public enum BoYesNoEnum { tNO = 0, tYES = 1 }

    public enum BoObjectTypes
    {
        oUsers = 12,
        oUserTables = 153,
        oUserFields = 152,
        oUserObjectsMD = 206,
        oUserPermissionTree = 256,
        oUserLanguages = 268,
        BoRecordset = 300,
        BoBridge = 305
    }

    public enum BoDataServerTypes { dst_MSSQL2005 = 4, dst_HANADB = 9 }

    public enum BoSuppLangs { ln_English = 3, ln_German = 9 }

    /// <summary>Field types; the letter that CUFD.TypeID stores is the one given by <see cref="Meta.TypeLetter"/>.</summary>
    public enum BoFieldTypes { db_Alpha = 0, db_Memo = 1, db_Numeric = 2, db_Date = 3, db_Float = 4 }

    /// <summary>Field sub types; each value is the character that CUFD.EditType stores (st_None stores an empty text).</summary>
    public enum BoFldSubTypes { st_None = 0, st_Address = 63, st_Phone = 35, st_Time = 84, st_Rate = 82, st_Sum = 83, st_Price = 80, st_Quantity = 81, st_Percentage = 37, st_Measurement = 77, st_Link = 66, st_Image = 73 }

    public enum BoUTBTableType { bott_Document = 1, bott_DocumentLines = 2, bott_MasterData = 3, bott_MasterDataLines = 4, bott_NoObject = 0, bott_NoObjectAutoIncrement = 5 }

    /// <summary>User-defined object types; the value is what OUDO.TYPE stores ('1' master data, '3' document).</summary>
    public enum BoUDOObjType { boud_MasterData = 1, boud_Customized = 2, boud_Document = 3 }

    public enum BoUPTOptions { bou_FullNone = 0, bou_FullReadNone = 1 }

    public enum BoWfTransOpt { wf_RollBack = 1, wf_Commit = 0 }

    public enum BoOrientationEnum { ortVertical = 0, ortHorizontal = 1 }

    public enum ServiceTypes { MessagesService = 81, ReportLayoutsService = 232, ExtendedTranslationsService = 1320000005 }

    public enum GeneralServiceDataInterfaces { gsGeneralData = 0, gsGeneralDataParams = 1 }

    public enum MessagesServiceDataInterfaces { msdiMessage = 0, msdiMessageHeader = 1 }

    public enum CompanyServiceDataInterfaces { csdiBlob = 7, csdiBlobParams = 8 }

    public enum ReportLayoutCategoryEnum { rlcPLD = 0, rlcCrystal = 1, rlcLegalList = 2, rlcUserDefinedType = 3 }

    public enum ReportLayoutsServiceDataInterfaces { rlsdiDefaultReportParams = 0, rlsdiReportParams = 1, rlsdiReportLayoutParams = 2, rlsdiReportLayout = 3 }

    public enum ExtendedTranslationsServiceDataInterfaces { etsExtendedTranslation = 0, etsExtendedTranslationsParams = 1, etsExtendedTranslationParams = 2 }

    public enum TranslationCategoryEnum { asCRReport = 0, asMenuItem = 1, asEFMItem = 2 }
}
