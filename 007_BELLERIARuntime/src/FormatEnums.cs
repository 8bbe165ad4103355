/*
 * Declares the data kinds and the format choices for date, numeric and string values; the number
 * prefixes in member names only label them, while each enum value comes from declaration order.
 */
namespace BELLERIA.Runtime
{
    /// <summary>
    /// Declared order gives String 0, Date 1, Numeric 2.
    /// </summary>
    public enum rtDataTypeEnum
    {
        String,
        Date,
        Numeric,
    }

    /// <summary>
    /// Values start at 0, so each member's value is one less than its prefix: _1_Date_YMD_Full is 0
    /// and _35_Date_DMY_Abbrev is 34.
    /// </summary>
    public enum rtenumDateFormats
    {
        _1_Date_YMD_Full,
        _2_Date_DMY_Full,
        _3_Date_MDY_Full,
        _4_Date_YMD_Short,
        _5_Date_DMY_Short,
        _6_Date_MDY_Short,
        _7_Date_YMD_Full_Dot,
        _8_Date_DMY_Full_Dot,
        _9_Date_MDY_Full_Dot,
        _10_Date_YMD_Short_Dot,
        _11_Date_DMY_Short_Dot,
        _12_Date_MDY_Short_Dot,
        _13_Date_YMD_Full_Slash,
        _14_Date_DMY_Full_Slash,
        _15_Date_MDY_Full_Slash,
        _16_Date_YMD_Short_Slash,
        _17_Date_DMY_Short_Slash,
        _18_Date_MDY_Short_Slash,
        _19_Year_Full,
        _20_Year_Short,
        _21_Month,
        _22_Date,
        _23_Date_YD_Julian,
        _24_Date_YD_Julian_Dot,
        _25_Date_YD_Julian_Slash,
        _26_Date_MD,
        _27_Time_HMS,
        _28_Time_SMH,
        _29_Time_HMS_Colon,
        _30_Time_SMH_Colon,
        _31_Time_HM,
        _32_Time_HM_Colon,
        _33_Time_MH_Colon,
        _34_Hour,
        _35_Date_DMY_Abbrev,
    }

    /// <summary>
    /// Same offset as the date formats: _1_LeftZeroPadding_Integer is 0 and
    /// _22_RightSpacePadding_Float_CommaSplit is 21; members 2 to 4, 7 to 9, 13 to 15 and 18 to 20
    /// share a name apart from the prefix, so only the prefix tells them apart.
    /// </summary>
    public enum rtenumNumericFormats
    {
        _1_LeftZeroPadding_Integer,
        _2_LeftZeroPadding_IntegerOrFloat,
        _3_LeftZeroPadding_IntegerOrFloat,
        _4_LeftZeroPadding_IntegerOrFloat,
        _5_LeftZeroPadding_Float_DotSplit,
        _6_LeftZeroPadding_Float_CommaSplit,
        _7_LeftSpacePadding_IntegerOrFloat,
        _8_LeftSpacePadding_IntegerOrFloat,
        _9_LeftSpacePadding_IntegerOrFloat,
        _10_LeftSpacePadding_Float_DotSplit,
        _11_LeftSpacePadding_Float_CommaSplit,
        _12_RightZeroPadding_Integer,
        _13_RightZeroPadding_IntegerOrFloat,
        _14_RightZeroPadding_IntegerOrFloat,
        _15_RightZeroPadding_IntegerOrFloat,
        _16_RightZeroPadding_Float_DotSplit,
        _17_RightZeroPadding_Float_CommaSplit,
        _18_RightSpacePadding_IntegerOrFloat,
        _19_RightSpacePadding_IntegerOrFloat,
        _20_RightSpacePadding_IntegerOrFloat,
        _21_RightSpacePadding_Float_DotSplit,
        _22_RightSpacePadding_Float_CommaSplit,
    }

    /// <summary>
    /// Here the prefixes start at 0, so prefix and value agree: _0_NoPadding is 0 and
    /// _4_RightAlignPaddingSpace is 4.
    /// </summary>
    public enum rtenumStringFormats
    {
        _0_NoPadding,
        _1_LeftAlignPaddingZero,
        _2_LeftAlignPaddingSpace,
        _3_RightAlignPaddingZero,
        _4_RightAlignPaddingSpace,
    }
}
