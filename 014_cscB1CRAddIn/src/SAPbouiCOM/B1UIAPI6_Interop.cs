/*
 * Declares the COM interfaces and enums that the add-in uses to call the SAPbouiCOM and SAPbobsCOM
 * libraries. Every type has a GuidAttribute and a TypeIdentifierAttribute, so the runtime treats
 * it as equivalent to the type with the same scope and identifier in any other assembly. An object
 * obtained through one assembly's copy can therefore be passed to code built against another copy.
 * The interfaces are ComImport with no bodies, so every call goes to the COM object.
 * DispIdAttribute fixes the dispatch id for late-bound calls, and member order fixes the vtable
 * slot for early-bound calls, so neither may change. Enum values are the integers that actually
 * cross the boundary.
 */
namespace SAPbouiCOM
{

  #region Enums
  /// <summary>
  /// The click kind passed to IItem.Click; values 0 to 5 go across as plain integers, so adding or
  /// renumbering a member changes what the COM side receives.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("6048236a-956d-498d-a6f1-9c81c13ab6e8", "SAPbouiCOM.BoCellClickType")]
  [global::System.Runtime.InteropServices.GuidAttribute("28104D59-F277-4A25-9C3D-CDE62E3059EC")]
  public enum BoCellClickType
  {
    ct_Regular = 0,
    ct_Double = 1,
    ct_Linked = 2,
    ct_Collapsed = 3,
    ct_Right = 4,
    ct_RightNoBlocking = 5,
  }
  #endregion

  #region Interfaces
  /// <summary>
  /// DefaultMember("Specific") makes Specific the member that reflection-based late binding uses
  /// when it is given no member name, for example InvokeMember with an empty name.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
  [global::System.Runtime.InteropServices.GuidAttribute("97702124-F229-4A00-A798-7FC584049EF9")]
  [global::System.Runtime.InteropServices.ComImportAttribute()]
  [global::System.Reflection.DefaultMember("Specific")]
  public interface IItem
  {
    /// <summary>
    /// The value comes back as IDispatch typed as object, so callers must cast it to the interface
    /// they expect; that cast is a QueryInterface and throws InvalidCastException when the object
    /// does not implement the interface.
    /// </summary>
    object Specific
    {
      [global::System.Runtime.InteropServices.DispIdAttribute(0)]
      [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
      get;
    }

    /// <summary>
    /// When ClickType is omitted, ct_Regular is used, and C# compiles that default into each
    /// calling site, so changing it here does not change callers that are already built.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(200)]
    void Click([global::System.Runtime.InteropServices.In] SAPbouiCOM.BoCellClickType ClickType = BoCellClickType.ct_Regular);
  }
  /// <summary>
  /// Entry interface with one string-based Connect and two integer-keyed lookups; the string goes
  /// across as a BSTR, and the ints go across unchanged.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
  [global::System.Runtime.InteropServices.GuidAttribute("DC263C9F-9666-495A-AD08-93528E590982")]
  [global::System.Runtime.InteropServices.ComImportAttribute()]
  public interface IEvbetixGuiApi
  {
    /// <summary>
    /// ConnectionStr is marshalled as a BSTR, and a null C# string arrives as a null BSTR rather
    /// than an empty one.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(1)]
    void Connect([global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string ConnectionStr);
    
    /// <summary>
    /// Omitting AppId sends -1; the result is marshalled as an interface pointer and wrapped in the
    /// Application type.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(2)]
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
    SAPbouiCOM.Application GetApplication([global::System.Runtime.InteropServices.In] int AppId = -1);
    
    /// <summary>
    /// Takes a process id and returns an int; no marshalling attributes are needed because both
    /// sides are plain 32-bit integers.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(6)]
    int GetAppIdFromProcessId([global::System.Runtime.InteropServices.In] int ProcessId);
  }
  /// <summary>
  /// Same simple name as SAPbobsCOM.ICompany below, but it is a different interface with its own
  /// GUID, so code that imports both namespaces must qualify the name.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
  [global::System.Runtime.InteropServices.GuidAttribute("195BCB8E-4D2F-4950-947C-9E3523929229")]
  [global::System.Runtime.InteropServices.ComImportAttribute()]
  public interface ICompany
  {
    /// <summary>
    /// Cookie goes out as a BSTR, and the returned BSTR is converted into a managed string, after
    /// which the marshaller frees the native copy.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(10)]
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
    string GetConnectionContext([global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Cookie);
  }
  #endregion
}
namespace SAPbobsCOM
{

  #region Enums
  /// <summary>
  /// Two-value orientation selector, numbered 0 and 1.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.BoOrientationEnum")]
  [global::System.Runtime.InteropServices.GuidAttribute("1D3A8430-82D8-4065-AF31-256FDC70CC22")]
  public enum BoOrientationEnum
  {
    ortVertical = 0,
    ortHorizontal = 1,
  }
  /// <summary>
  /// wf_Commit is 0 and wf_RollBack is 1, so default(BoWfTransOpt), or an enum field that was never
  /// assigned, means commit when it is handed to ICompany.EndTransaction.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.BoWfTransOpt")]
  [global::System.Runtime.InteropServices.GuidAttribute("03CD9D32-EB3B-4BB3-B28D-195AD0B032E9")]
  public enum BoWfTransOpt
  {
    wf_RollBack = 1,
    wf_Commit = 0,
  }
  /// <summary>
  /// tNO is 0, so an unassigned field reads as tNO; a bool must be mapped explicitly, as b ? tYES :
  /// tNO, because C# has no cast from bool to an enum.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.BoYesNoEnum")]
  [global::System.Runtime.InteropServices.GuidAttribute("2BB4DFED-2B33-5CE2-F4A8-A4335A82E224")]
  public enum BoYesNoEnum
  {
    tNO = 0,
    tYES = 1,
  }
  /// <summary>
  /// Selector values 0 to 15 with no gaps; only the number reaches the COM side, so the member
  /// names are free but the values are not.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.CompanyServiceDataInterfaces")]
  [global::System.Runtime.InteropServices.GuidAttribute("3ABEC889-E41B-4602-84C7-A3F2CBF75E03")]
  public enum CompanyServiceDataInterfaces
  {
    csdiCompanyInfo = 0,
    csdiAdminInfo = 1,
    csdiPeriodCategory = 2,
    csdiPeriodCategoryParams = 3,
    csdiFinancePeriod = 4,
    csdiFinancePeriods = 5,
    csdiFinancePeriodParams = 6,
    csdiBlob = 7,
    csdiBlobParams = 8,
    csdiPathAdmin = 9,
    csdiUserLicenseParams = 10,
    csdiDecimalData = 11,
    csdiItemPriceParams = 12,
    csdiItemPriceReturnParams = 13,
    csdiAdvancedGLAccountParams = 14,
    csdiAdvancedGLAccountReturnParams = 15,
  }
  /// <summary>
  /// Three selector values, 0 to 2, for the extended translations data interfaces.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.ExtendedTranslationsServiceDataInterfaces")]
  [global::System.Runtime.InteropServices.GuidAttribute("BE8AC076-B0E3-45C8-A398-999DCC004AFD")]
  public enum ExtendedTranslationsServiceDataInterfaces
  {
    etsExtendedTranslation = 0,
    etsExtendedTranslationsParams = 1,
    etsExtendedTranslationParams = 2,
  }
  /// <summary>
  /// Four layout category values, 0 to 3; the integer is what goes across the boundary.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.ReportLayoutCategoryEnum")]
  [global::System.Runtime.InteropServices.GuidAttribute("672F255C-405C-4996-9B8E-42EE740CF885")]
  public enum ReportLayoutCategoryEnum
  {
    rlcPLD = 0,
    rlcCrystal = 1,
    rlcLegalList = 2,
    rlcUserDefinedType = 3,
  }
  /// <summary>
  /// Five selector values, 0 to 4, for the report layouts data interfaces.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.ReportLayoutsServiceDataInterfaces")]
  [global::System.Runtime.InteropServices.GuidAttribute("39738303-E813-42B3-885D-217ACE2DC3E9")]
  public enum ReportLayoutsServiceDataInterfaces
  {
    rlsdiDefaultReportParams = 0,
    rlsdiReportParams = 1,
    rlsdiReportLayoutParams = 2,
    rlsdiReportLayout = 3,
    rlsdiReportLayoutPrintParams = 4,
  }
  /// <summary>
  /// Values are sparse, not sorted, and range from 25 up to 1980000001, which still fits in an int
  /// because int.MaxValue is 2147483647. Enum.GetValues returns them in value order, not in the
  /// declaration order used here.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.ServiceTypes")]
  [global::System.Runtime.InteropServices.GuidAttribute("3C32A378-6229-4F47-B618-A15FFD6BA1F9")]
  public enum ServiceTypes
  {
    MessagesService = 81,
    SeriesService = 35,
    ReportLayoutsService = 232,
    FormPreferencesService = 41,
    AccountsService = 1001,
    BusinessPartnersService = 1002,
    UserMenuService = 2002,
    ApprovalStagesService = 120,
    AlertManagementService = 80,
    ApprovalTemplatesService = 121,
    ReportFilterService = 180,
    ExternalCallsService = 10000020,
    ProjectsService = 63,
    BankStatementsService = 10000003,
    CustomsDeclarationService = 283,
    AlternativeItemsService = 107,
    AccountCategoryService = 238,
    BOEDocumentTypesService = 267,
    BOEPortfoliosService = 268,
    BOEInstructionsService = 269,
    CountriesService = 129,
    SalesOpportunityInterestsSetupService = 98,
    SalesOpportunitySourcesSetupService = 100,
    SalesOpportunityCompetitorsSetupService = 109,
    SalesOpportunityReasonsSetupService = 102,
    PredefinedTextsService = 215,
    BusinessPartnerPropertiesService = 44,
    ServiceCallStatusService = 167,
    ServiceCallProblemTypesService = 169,
    DepartmentsService = 119,
    EmployeeRolesSetupService = 172,
    BranchesService = 118,
    ServiceCallTypesService = 168,
    ServiceCallOriginsService = 192,
    ServiceCallSolutionStatusService = 188,
    CashDiscountsService = 133,
    DimensionsService = 251,
    DNFCodeSetupService = 140000041,
    ProfitCentersService = 61,
    NCMCodesSetupService = 257,
    DunningTermsService = 196,
    DistributionRulesService = 62,
    FinancialYearsService = 10000073,
    SectionsService = 10000074,
    CertificateSeriesService = 10000075,
    NatureOfAssesseesService = 10000077,
    MaterialRevaluationFIFOService = 1006,
    StatesService = 130,
    PaymentBlocksService = 159,
    BankChargesAllocationCodesService = 239,
    MaterialGroupsService = 256,
    ServiceGroupsService = 255,
    CheckLinesService = 27,
    CreditLinesService = 72,
    BOELinesService = 181,
    DepositsService = 25,
    ChangeLogsService = 130000000,
    ApprovalRequestsService = 122,
    DeductionTaxSubGroupsService = 530000000,
    EmployeeTransfersService = 480000001,
    GTIsService = 1230000004,
    CockpitsService = 1210000000,
    TaxWebSitesService = 1160000000,
    CashFlowLineItemsService = 242,
    TaxCodeDeterminationsService = 540000005,
    ReportTypesService = 10000196,
    ActivitiesService = 1007,
    AccrualTypesService = 540000048,
    CostCenterTypesService = 540000042,
    ElectronicFileFormatsService = 410000005,
    DashboardPackagesService = 1210000008,
    NFModelsService = 540000056,
    ExternalReconciliationsService = 26,
    BrazilNumericIndexersService = 540000066,
    BrazilStringIndexersService = 540000065,
    BrazilFuelIndexersService = 540000067,
    BrazilBeverageIndexersService = 540000068,
    BlanketAgreementsService = 1250000025,
    LandedCostsService = 69,
    ExtendedTranslationsService = 1320000005,
    KPIsService = 1320000000,
    TargetGroupsService = 1320000002,
    CampaignsService = 1320000012,
    PartnersSetupsService = 108,
    JournalEntryDocumentTypeService = 1560000001,
    EmployeeIDTypeService = 1560000000,
    TransactionCodesService = 45,
    LegalDataService = 540000073,
    ServiceTaxPostingService = 1520000001,
    BatchNumberDetailsService = 10000044,
    SerialNumberDetailsService = 10000045,
    OccurrenceCodesService = 1320000032,
    RetornoCodesService = 1320000028,
    BrazilMultiIndexersService = 1720000001,
    DepreciationTypePoolsService = 1470000004,
    DepreciationTypesService = 1470000000,
    DeterminationCriteriasService = 1470000048,
    GLAccountAdvancedRulesService = 1470000057,
    WarehouseSublevelCodesService = 10000205,
    BinLocationAttributesService = 10000204,
    BinLocationFieldsService = 10000203,
    BinLocationsService = 10000206,
    EnhancedDiscountGroupsService = 1470000077,
    DepreciationAreasService = 1470000003,
    FAAccountDeterminationsService = 1470000002,
    AssetClassesService = 1470000032,
    AssetCapitalizationService = 1470000049,
    AssetCapitalizationCreditMemoService = 1470000060,
    AssetTransferService = 1470000090,
    AssetManualDepreciationService = 1470000075,
    AssetRetirementService = 1470000094,
    BarCodesService = 1470000062,
    UnitOfMeasurementGroupsService = 10000197,
    UnitOfMeasurementsService = 10000199,
    FixedAssetItemsService = 1470000074,
    AssetDepreciationGroupsService = 1470000220,
    AssetGroupsService = 1470000046,
    AttributeGroupsService = 1470000226,
    IntrastatConfigurationService = 1470000035,
    IntegrationPackagesConfigureService = 1470000264,
    EmployeePositionService = 210,
    TerminationReasonService = 174,
    EmployeeStatusService = 173,
    MaterialRevaluationSNBService = 1980000001,
    TrackingNotesService = 1980000009,
    InventoryPostingsService = 10000071,
    InventoryCountingsService = 1470000065,
    InventoryOpeningBalancesService = 310000001,
    EmailGroupsService = 234000004,
    NFTaxCategoriesService = 264,
    GovPayCodesService = 243000001,
    TaxCodeDeterminationsTCDService = 266,
    FiscalPrinterService = 541,
    POSDailySummaryService = 231000008,
    CycleCountDeterminationsService = 1470000092,
    ServiceCallProblemSubTypesService = 234000015,
    PaymentCalculationService = 1470000079,
    TaxInvoiceReportService = 245,
    WorkflowTaskService = 1620000000,
    CampaignResponseTypeService = 242000000,
    WitholdingTaxDefinitionService = 234000019,
    ElectronicCommunicationActionService = 1470000073,
    ResourcesService = 290,
    ResourcePropertiesService = 291,
    ResourceGroupsService = 292,
    ResourceCapacitiesService = 1350000008,
    ProjectManagementConfigurationService = 234000026,
    ProjectManagementTimeSheetService = 234000024,
    ProjectManagementService = 234000021,
    ElectronicCommunicationActionsService = 1730000002,
    RecurringTransactionService = 540000043,
    ValueMappingCommunicationService = 254000010,
    ValueMappingService = 254000008,
    ExpenseTypeService = 242000007,
    MobileAddOnSettingService = 480000003,
    ActivityRecipientListsService = 234000033,
    MobileAppService = 242000018,
    RouteStagesService = 296,
    RoutingDateCalculationService = 256007001,
    CostElementService = 256000006,
    InternalReconciliationsService = 1004,
    IndiaSacCodeService = 254000014,
    QueryAuthGroupService = 410000341,
    UserGroupService = 231000000,
    SensitiveDataAccessService = 256000009,
    TransportationDocumentService = 254000017,
  }
  /// <summary>
  /// Three translation categories, 0 to 2.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fc8030be-f5d2-4b8e-8f92-44228fe30090", "SAPbobsCOM.TranslationCategoryEnum")]
  [global::System.Runtime.InteropServices.GuidAttribute("C9FC2947-5C93-4DDB-826B-9830C03DAA1D")]
  public enum TranslationCategoryEnum
  {
    asCRReport = 0,
    asMenuItem = 1,
    asEFMItem = 2,
  }
  #endregion

  #region Interfaces
  /// <summary>
  /// Connection settings are properties with separate get and put entries under one DISPID.
  /// Connect, Disconnect, GetLastError and the transaction calls act on the state that those
  /// properties and earlier calls leave on the same object.
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
  [global::System.Runtime.InteropServices.GuidAttribute("3BA8DAED-5B33-4CE4-A4B8-B4308D86E524")]
  [global::System.Runtime.InteropServices.ComImportAttribute()]
  public interface ICompany
  {
    /// <summary>
    /// Connect has no parameters, so server, database and credentials can only reach it through the
    /// properties on this same object. It returns an int, while a failing HRESULT still surfaces as
    /// a COMException.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(1)]
    int Connect();
    
    /// <summary>
    /// The getter and setter share DISPID 2, as a COM property get and put do; every read-write
    /// property below follows the same pattern.
    /// </summary>
    string Server { [global::System.Runtime.InteropServices.DispIdAttribute(2)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; [global::System.Runtime.InteropServices.DispIdAttribute(2)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]set; }
    
    string CompanyDB { [global::System.Runtime.InteropServices.DispIdAttribute(4)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; [global::System.Runtime.InteropServices.DispIdAttribute(4)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]set; }
    
    /// <summary>
    /// Read-only: only a getter is declared, so assigning CompanyName does not compile.
    /// </summary>
    string CompanyName { [global::System.Runtime.InteropServices.DispIdAttribute(6)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; }
    
    string UserName { [global::System.Runtime.InteropServices.DispIdAttribute(10)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; [global::System.Runtime.InteropServices.DispIdAttribute(10)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]set; }
    
    /// <summary>
    /// Password is passed both ways as a plain BSTR, so the managed side holds it as an ordinary
    /// immutable string.
    /// </summary>
    string Password { [global::System.Runtime.InteropServices.DispIdAttribute(11)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; [global::System.Runtime.InteropServices.DispIdAttribute(11)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]set; }
    
    /// <summary>
    /// Read-only flag; the bool is marshalled as a COM VARIANT_BOOL.
    /// </summary>
    bool Connected { [global::System.Runtime.InteropServices.DispIdAttribute(12)]get; }
    
    /// <summary>
    /// Returns IDispatch typed as object; the concrete interface depends on the BoObjectTypes value
    /// passed in, and the caller must cast to match.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(14)]
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)]
    object GetBusinessObject(SAPbobsCOM.BoObjectTypes Object);
    
    [global::System.Runtime.InteropServices.DispIdAttribute(17)]
    void Disconnect();
    
    /// <summary>
    /// The lower-case property name is the one declared for DISPID 18.
    /// </summary>
    SAPbobsCOM.BoSuppLangs language { [global::System.Runtime.InteropServices.DispIdAttribute(18)]get; [global::System.Runtime.InteropServices.DispIdAttribute(18)][param: global::System.Runtime.InteropServices.In]set; }
    
    /// <summary>
    /// Both results come back through out parameters, so callers must declare an int and a string
    /// to receive them; errMsg is converted from a BSTR that the marshaller then frees.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(19)]
    void GetLastError([global::System.Runtime.InteropServices.Out] out int errCode, [global::System.Runtime.InteropServices.Out, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string errMsg);
    /// <summary>
    /// StartTransaction and EndTransaction bracket a unit of work; InTransaction reports whether a
    /// transaction is open.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(20)]
    void StartTransaction();
    /// <summary>
    /// The endType value decides the outcome; as noted on BoWfTransOpt, 0 commits and 1 rolls back.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(21)]
    void EndTransaction(SAPbobsCOM.BoWfTransOpt endType);
    /// <summary>
    /// Boolean setting with its own DISPID, 23, passed as VARIANT_BOOL.
    /// </summary>
    bool UseTrusted { [global::System.Runtime.InteropServices.DispIdAttribute(23)]get; [global::System.Runtime.InteropServices.DispIdAttribute(23)][param: global::System.Runtime.InteropServices.In]set; }
    
    /// <summary>
    /// Returns a Recordset interface pointer, not IDispatch, so no cast is needed.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(24)]
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
    SAPbobsCOM.Recordset GetCompanyList();
    bool InTransaction { [global::System.Runtime.InteropServices.DispIdAttribute(31)]get; }
    
    /// <summary>
    /// Database credentials are kept apart from UserName and Password, with their own DISPIDs 32
    /// and 33, and must be set separately.
    /// </summary>
    string DbUserName { [global::System.Runtime.InteropServices.DispIdAttribute(32)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; [global::System.Runtime.InteropServices.DispIdAttribute(32)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]set; }
    
    string DbPassword { [global::System.Runtime.InteropServices.DispIdAttribute(33)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; [global::System.Runtime.InteropServices.DispIdAttribute(33)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]set; }
    
    /// <summary>
    /// Returns a BSTR that is converted to a managed string; the method takes no arguments.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(34)]
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
    string GetContextCookie();
    /// <summary>
    /// conStr goes out as a BSTR, and the int result is passed back unchanged.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(35)]
    int SetEvbetixLoginContext([global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string conStr);
    
    /// <summary>
    /// Typed as BoDataServerTypes, so only that enum's integer values go across.
    /// </summary>
    SAPbobsCOM.BoDataServerTypes DbServerType { [global::System.Runtime.InteropServices.DispIdAttribute(36)]get; [global::System.Runtime.InteropServices.DispIdAttribute(36)][param: global::System.Runtime.InteropServices.In]set; }
    
    /// <summary>
    /// Read-write string setting under DISPID 38, marshalled as a BSTR.
    /// </summary>
    string LicenseServer { [global::System.Runtime.InteropServices.DispIdAttribute(38)][return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]get; [global::System.Runtime.InteropServices.DispIdAttribute(38)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]set; }
    
    /// <summary>
    /// Returns a CompanyService interface pointer directly.
    /// </summary>
    [global::System.Runtime.InteropServices.DispIdAttribute(46)]
    [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
    SAPbobsCOM.CompanyService GetCompanyService();
  }
  #endregion
}
