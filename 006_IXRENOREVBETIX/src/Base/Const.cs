/*
 * Names SAP Business One menu IDs and form IDs as public string constants on one class, grouped by
 * module through name prefixes such as ADMI, FINA, SALE, PURC, BANK and INVE. The class holds no
 * methods or state, so nothing has to be called or set up first. Each value is a decimal number
 * written as text and is matched by ordinal string equality, so "1282" matches but " 1282" or
 * "01282" does not. Being const, each value is copied into every assembly that reads it, so a
 * change here reaches callers only once they are rebuilt. Some form names share one value, and
 * some strings are both a menu ID and a form ID.
 */
namespace IXRENOR.EVBETIX.Base {
    /// <summary>
    /// Holds nothing but constants. C# lets a const be read only through the type name, as in
    /// Const.B1MENU_ADD, and never through an instance, so creating a Const object gives access to
    /// nothing. Every value is a string rather than an int, so code that needs numeric order or
    /// arithmetic on an ID has to parse it first. Parsing succeeds on each value here, because each
    /// one is all digits and the largest, "591001", fits easily in an int.
    /// </summary>
    public class Const {
        #region B1 Menu ID
        /// <summary>
        /// The search-function IDs sit just above B1MENU_SEARCH_FUNCTION_MENU, which is declared
        /// much further down with "7424". SEARCH is 7425 and DEFINE is 7426, and
        /// B1MENU_SEARCH_FIELD in the next region takes 7427. So these four related IDs are
        /// consecutive numbers even though their declarations are far apart. To find every constant
        /// near one ID, search the file for the value rather than relying on declaration order.
        /// </summary>
        public const string B1MENU_SEARCH_FUNCTION_SEARCH = "7425";
        public const string B1MENU_SEARCH_FUNCTION_DEFINE = "7426";
        /// <summary>
        /// The account segmentation ID 8461 is declared here, away from its numeric neighbours.
        /// B1MENU_ADMI_DEFINE_ADDRESS_FORMATS (8460) and B1MENU_ADMI_DEFINE_WITHHOLDING_TAX (8463)
        /// are declared among the administration definitions in the next region, so the 84xx block
        /// is split across two regions.
        /// </summary>
        public const string B1MENU_ADMI_DEFINE_ACCOUNT_SEGMENTATION = "8461";
        /// <summary>
        /// The eight window entries follow one pattern: each value is 1030 plus the number in its
        /// name. B1MENU_WINDOW_01 is 1031 and B1MENU_WINDOW_08 is 1038, and B1MENU_MAIN_MENU is
        /// declared near the end with "1030" itself. The pattern is proven only for these eight
        /// names. An index computed from such an ID has to go through int.Parse, because the values
        /// are strings.
        /// </summary>
        public const string B1MENU_WINDOW_01 = "1031";
        public const string B1MENU_WINDOW_02 = "1032";
        public const string B1MENU_WINDOW_03 = "1033";
        public const string B1MENU_WINDOW_04 = "1034";
        public const string B1MENU_WINDOW_05 = "1035";
        public const string B1MENU_WINDOW_06 = "1036";
        public const string B1MENU_WINDOW_07 = "1037";
        public const string B1MENU_WINDOW_08 = "1038";
        #endregion

        #region B1 Form ID
        /// <summary>
        /// This region is titled Form ID, but only these first three constants carry the B1FORM
        /// prefix; everything after them in the region is a B1MENU value. Rely on the prefix, not
        /// the region title, to tell a form ID from a menu ID. Form and menu IDs for the same name
        /// differ: this form is "999999" while B1MENU_ABOUT_SAP_BUSINESS_ONE at the end of the
        /// region is "257".
        /// </summary>
        public const string B1FORM_ABOUT_SAP_BUSINESS_ONE = "999999";
        public const string B1FORM_CHOOSE_BP = "10096";
        /// <summary>
        /// The query generator has two distinct IDs: this form value "115" and
        /// B1MENU_QUERY_GENERATOR "4102", declared further down next to B1MENU_QUERY_WIZARD "4103".
        /// A check against one of them never matches the other.
        /// </summary>
        public const string B1FORM_QUERY_GENERATOR = "115";
        /// <summary>
        /// The file menu entries mostly use the 5xx range, from 512 for the group to 526 for exit.
        /// The save-as-draft entry (5907) is declared inside this group but lies far outside that
        /// range. So a range test such as "between 512 and 526" would miss it, while matching each
        /// constant by name does not.
        /// </summary>
        public const string B1MENU_FILE_MENU = "512";
        public const string B1MENU_CLOSE_EVBETIX = "514";
        public const string B1MENU_SAVE_AS_DRAFT = "5907";
        public const string B1MENU_PAGE_SETUP = "518";
        public const string B1MENU_PRINT_PREVIEW = "519";
        /// <summary>
        /// "520" is both this menu ID and the form value B1FORM_ADMI_CHECK_DOCUMENT_NUMBERING in
        /// the last region. A bare "520" therefore identifies nothing until the caller knows
        /// whether it came from a menu or from a form. Comparing it against the wrong family of
        /// constants gives a false match.
        /// </summary>
        public const string B1MENU_PRINT = "520";
        /// <summary>
        /// The send group shows that entries declared together need not share a number range. The
        /// group itself and its message entry are 3336 and 3337, while e-mail, SMS and fax jump to
        /// 6657, 6658 and 6659.
        /// </summary>
        public const string B1MENU_SEND_MENU = "3336";
        public const string B1MENU_SEND_MESSAGE = "3337";
        public const string B1MENU_EMAIL = "6657";
        public const string B1MENU_SMS = "6658";
        public const string B1MENU_FAX = "6659";
        /// <summary>
        /// The export entries span 7168 to 7174, but declaration order is not numeric order.
        /// MSEXCEL (7169) and MSWORD (7170) follow the group, then the file sub-group (7171) and
        /// TEXT (7172). XML (7174) is declared before IMAGE (7173). The numbers are fixed by the
        /// values themselves, not by their position in this list.
        /// </summary>
        public const string B1MENU_EXPORT_TO_MENU = "7168";
        public const string B1MENU_EXPORT_TO_FILE_MENU = "7171";
        public const string B1MENU_TEXT = "7172";
        public const string B1MENU_XML = "7174";
        public const string B1MENU_IMAGE = "7173";
        public const string B1MENU_EXPORT_TO_MSEXCEL = "7169";
        public const string B1MENU_EXPORT_TO_MSWORD = "7170";
        public const string B1MENU_LAUNCH_APPLICATION = "523";
        public const string B1MENU_LOCK_SCREEN = "524";
        public const string B1MENU_EXIT = "526";
        /// <summary>
        /// Each edit entry is one above the line before it: UNDO is 768 + 1 = 769, and the run
        /// continues to SELECT_ALL at 768 + 7 = 775. This is one of the few groups where
        /// declaration order and numeric order agree all the way through.
        /// </summary>
        public const string B1MENU_EDIT_MENU = "768";
        public const string B1MENU_UNDO = "769";
        public const string B1MENU_REDO = "770";
        public const string B1MENU_CUT = "771";
        public const string B1MENU_COPY = "772";
        public const string B1MENU_PASTE = "773";
        public const string B1MENU_DELETE = "774";
        public const string B1MENU_SELECT_ALL = "775";
        /// <summary>
        /// The view group's value (40960) shares no range with its entries, which are 6913, 7427,
        /// 15874, 1297 and 1298. The last two continue the row-operation run of the data group
        /// declared just below.
        /// </summary>
        public const string B1MENU_VIEW_MENU = "40960";
        public const string B1MENU_USERDEFINED_FIELDS = "6913";
        public const string B1MENU_SEARCH_FIELD = "7427";
        public const string B1MENU_DEBUG_INFORMATION = "15874";
        public const string B1MENU_RESTORE_COLUMN_WIDTH = "1297";
        public const string B1MENU_LEGEND = "1298";
        /// <summary>
        /// The data group runs from 1280 upward. Find through duplicate take 1281 to 1287 in
        /// declared order. The four navigation entries are declared first, next, previous, last,
        /// but are numbered next 1288, previous 1289, first 1290, last 1291. Compare them only
        /// through these names, never by assuming first is the smallest.
        /// </summary>
        public const string B1MENU_DATA_MENU = "1280";
        public const string B1MENU_FIND = "1281";
        public const string B1MENU_ADD = "1282";
        public const string B1MENU_FIRST_DATA_RECORD = "1290";
        public const string B1MENU_NEXT_RECORD = "1288";
        public const string B1MENU_PREVIOUS_RECORD = "1289";
        public const string B1MENU_LAST_DATA_RECORD = "1291";
        public const string B1MENU_REMOVE = "1283";
        public const string B1MENU_CANCEL = "1284";
        public const string B1MENU_RESTORE = "1285";
        public const string B1MENU_CLOSE_TRANSACTION = "1286";
        public const string B1MENU_DUPLICATE = "1287";
        /// <summary>
        /// The row operations continue the data-group run without a gap: add row 1292, delete row
        /// 1293, duplicate row 1294, copy from above 1295 and copy from below 1296. Restore column
        /// width (1297) and legend (1298), declared under the view group, carry the same run on.
        /// </summary>
        public const string B1MENU_ADD_ROW = "1292";
        public const string B1MENU_DELETE_ROW = "1293";
        public const string B1MENU_DUPLICATE_ROW = "1294";
        public const string B1MENU_COPY_FROM_CELL_ABOVE = "1295";
        public const string B1MENU_COPY_FROM_CELL_BELOW = "1296";
        /// <summary>
        /// Many group values ending in _MENU sit in the 435xx range, from modules 43520 up to
        /// restore 43574. The range alone does not mark a group: B1MENU_ADMI_DEFINE_PREDEFINED_TEXT
        /// is 43571 without being one. B1MENU_ADVANCED is 43775 and lies outside the run entirely.
        /// </summary>
        public const string B1MENU_ADVANCED_MENU = "43572";
        public const string B1MENU_ADVANCED = "43775";
        public const string B1MENU_SORT_TABLE = "4869";
        public const string B1MENU_GOTO_MENU = "5888";
        public const string B1MENU_GOTO = "6143";
        public const string B1MENU_MODULES_MENU = "43520";
        /// <summary>
        /// The administration group is 3328. Choose company (3329), exchange rates (3333) and
        /// alerts management (3338) sit just above it, and the authorization entries 3332, 3340,
        /// 3341 and 3342 share that range. The other administration entries below use unrelated
        /// ranges such as 8192, 8448 and 11264.
        /// </summary>
        public const string B1MENU_ADMI_ADMINISTRATION_MENU = "3328";
        public const string B1MENU_ADMI_CHOOSE_COMPANY = "3329";
        public const string B1MENU_ADMI_DEFINE_FOREIGN_CURRENCY_EXCHANGE_RATES = "3333";
        /// <summary>
        /// The system initialization block starts at 8192 and runs company details 8193, general
        /// settings 8194, document numbering 8195, document settings 8196 and print preferences
        /// 8197. Nearby values belong to other groups declared elsewhere in the file: GL account
        /// determination 8199, GL opening balance 8200, add-on manager 8201 and administration
        /// 8202.
        /// </summary>
        public const string B1MENU_ADMI_SYSTEM_INITIALIZATION_MENU = "8192";
        public const string B1MENU_ADMI_COMPANY_DETAILS = "8193";
        public const string B1MENU_ADMI_GENERAL_SETTINGS = "8194";
        public const string B1MENU_ADMI_AUTHORIZATIONS_MENU = "43521";
        public const string B1MENU_ADMI_GENERAL_AUTHORIZATION = "3332";
        public const string B1MENU_ADMI_ADDITIONAL_AUTHORIZATION_CREATOR = "3342";
        public const string B1MENU_ADMI_DATA_OWNERSHIP_AUTHORIZATIONS = "3340";
        public const string B1MENU_ADMI_DATA_OWNERSHIP_EXCEPTIONS = "3341";
        public const string B1MENU_ADMI_DOCUMENT_NUMBERING = "8195";
        public const string B1MENU_ADMI_DOCUMENT_SETTINGS = "8196";
        public const string B1MENU_ADMI_PRINT_PREFERENCES = "8197";
        public const string B1MENU_ADMI_OPENING_BALANCES_MENU = "43522";
        public const string B1MENU_ADMI_GL_ACCOUNTS_OPENING_BALANCE = "8200";
        /// <summary>
        /// The two opening-balance entries share a group but not a range: the GL one is 8200 and
        /// the business partner one is 2564, next to the business partner master data menu entries
        /// 2561 and 2563. Their form IDs in the last region, "168" and "922", are unrelated to
        /// either menu value.
        /// </summary>
        public const string B1MENU_ADMI_BUSINESS_PARTNERS_OPENING_BALANCE = "2564";
        public const string B1MENU_ADMI_DEFINITIONS_MENU = "43525";
        /// <summary>
        /// The general definitions group is 8448, and the 8449–8466 block is spread across several
        /// definition groups rather than kept in this one. Users take 8449 here, but currencies
        /// 8450 and indexes 8451 sit under financials, and payment terms 8452 under business
        /// partners. Change password (4128), territories (8713) and predefined text (43571) are
        /// outside the block altogether.
        /// </summary>
        public const string B1MENU_ADMI_GENERAL_MENU = "8448";
        public const string B1MENU_ADMI_DEFINE_USERS = "8449";
        public const string B1MENU_ADMI_CHANGE_PASSWORD = "4128";
        public const string B1MENU_ADMI_DEFINE_SALES_EMPLOYEES = "8454";
        public const string B1MENU_ADMI_DEFINE_TERRITORIES = "8713";
        public const string B1MENU_ADMI_DEFINE_COMMISSION_GROUPS = "8453";
        public const string B1MENU_ADMI_DEFINE_PREDEFINED_TEXT = "43571";
        public const string B1MENU_ADMI_FINANCIALS_MENU = "43526";
        /// <summary>
        /// This entry (4116) and B1MENU_FINA_EDIT_CHART_OF_ACCOUNTS (1538) are two different menu
        /// IDs, yet both form constants for editing the chart of accounts hold "751". Code reacting
        /// to the menu needs both IDs; code reacting to the form needs only one value, and it
        /// cannot tell which menu opened it.
        /// </summary>
        public const string B1MENU_ADMI_EDIT_CHART_OF_ACCOUNTS = "4116";
        public const string B1MENU_ADMI_GL_ACCOUNT_DETERMINATION = "8199";
        public const string B1MENU_ADMI_DEFINE_CURRENCIES = "8450";
        public const string B1MENU_ADMI_DEFINE_INDEXES = "8451";
        public const string B1MENU_ADMI_DEFINE_TRANSACTION_CODES = "8455";
        public const string B1MENU_ADMI_DEFINE_PROJECTS = "8457";
        public const string B1MENU_ADMI_DEFINE_PERIOD_INDICATORS = "8210";
        public const string B1MENU_ADMI_DEFINE_DOUBTFUL_DEBTS = "8464";
        /// <summary>
        /// The tax group is 15616, but its three entries are taken from the general definitions
        /// block (8458, 8463 and 8466), not from the 156xx range.
        /// </summary>
        public const string B1MENU_ADMI_TAX_MENU = "15616";
        public const string B1MENU_ADMI_DEFINE_TAX_GROUPS = "8458";
        public const string B1MENU_ADMI_DEFINE_WITHHOLDING_TAX = "8463";
        public const string B1MENU_ADMI_DEFINE_TAX_DECLARATION_BOXES = "8466";
        /// <summary>
        /// The sales opportunity definitions are consecutive: the group is 17152, and sales stages,
        /// partners, competitors and relationships take 17153 through 17156 in declared order.
        /// </summary>
        public const string B1MENU_ADMI_SALES_OPPORTUNITIES_MENU = "17152";
        public const string B1MENU_ADMI_DEFINE_SALES_STAGES = "17153";
        public const string B1MENU_ADMI_DEFINE_PARTNERS = "17154";
        public const string B1MENU_ADMI_DEFINE_COMPETITORS = "17155";
        public const string B1MENU_ADMI_DEFINE_RELATIONSHIPS = "17156";
        public const string B1MENU_ADMI_PURCHASING_MENU = "43527";
        public const string B1MENU_ADMI_DEFINE_LANDED_COSTS = "8456";
        public const string B1MENU_ADMI_BUSINESS_PARTNERS_MENU = "43528";
        public const string B1MENU_ADMI_DEFINE_COUNTRIES = "8459";
        public const string B1MENU_ADMI_DEFINE_ADDRESS_FORMATS = "8460";
        public const string B1MENU_ADMI_DEFINE_CUSTOMER_GROUPS = "10753";
        public const string B1MENU_ADMI_DEFINE_VENDOR_GROUPS = "10754";
        public const string B1MENU_ADMI_DEFINE_BUSINESS_PARTNER_PROPERTIES = "10755";
        public const string B1MENU_ADMI_DEFINE_BUSINESS_PARTNER_PRIORITIES = "10765";
        public const string B1MENU_ADMI_DEFINE_DUNNING_LEVELS = "10766";
        public const string B1MENU_ADMI_DEFINE_DUNNING_TERMS = "10769";
        public const string B1MENU_ADMI_DEFINE_PAYMENT_TERMS = "8452";
        public const string B1MENU_ADMI_DEFINE_PAYMENT_BLOCKS = "10767";
        /// <summary>
        /// Banking definitions run from the group value 11264 through credit vendors at 11269 in
        /// declared order. Payment methods break the run with 16897, one above
        /// B1MENU_BANK_PAYMENT_SYSTEM_MENU (16896) further down, so this ID lies numerically among
        /// the payment-system entries.
        /// </summary>
        public const string B1MENU_ADMI_BANKING_MENU = "11264";
        public const string B1MENU_ADMI_DEFINE_BANKS = "11265";
        public const string B1MENU_ADMI_DEFINE_CREDIT_CARDS = "11266";
        public const string B1MENU_ADMI_DEFINE_CREDIT_CARD_PAYMENT = "11267";
        public const string B1MENU_ADMI_DEFINE_CREDIT_CARD_PAYMENT_METHODS= "11268";
        public const string B1MENU_ADMI_DEFINE_CREDIT_VENDORS = "11269";
        public const string B1MENU_ADMI_DEFINE_PAYMENT_METHODS = "16897";
        /// <summary>
        /// Inventory definitions run 11521 to 11530 and then 11532. The missing 11531 is
        /// B1MENU_INVE_DEFINE_ALTERNATIVE_ITEMS, declared under item management, so the numeric run
        /// crosses group boundaries here as well.
        /// </summary>
        public const string B1MENU_ADMI_INVENTORY_MENU = "11520";
        public const string B1MENU_ADMI_DEFINE_ITEM_GROUPS = "11521";
        public const string B1MENU_ADMI_DEFINE_ITEM_PROPERTIES = "11522";
        public const string B1MENU_ADMI_DEFINE_WAREHOUSES = "11523";
        public const string B1MENU_ADMI_DEFINE_LENGTH_AND_WIDTH_UOM = "11524";
        public const string B1MENU_ADMI_DEFINE_WEIGHT_UOM = "11525";
        public const string B1MENU_ADMI_DEFINE_CUSTOMS_GROUPS = "11526";
        public const string B1MENU_ADMI_DEFINE_MANUFACTURERS = "11527";
        public const string B1MENU_ADMI_DEFINE_SHIPPING_TYPES = "11528";
        public const string B1MENU_ADMI_DEFINE_LOCATIONS = "11529";
        public const string B1MENU_ADMI_DEFINE_INVENTORY_CYCLES = "11530";
        public const string B1MENU_ADMI_DEFINE_PACKAGE_TYPES = "11532";
        public const string B1MENU_ADMI_SERVICE_MENU = "43529";
        public const string B1MENU_ADMI_CONTRACT_TEMPLATES = "3601";
        public const string B1MENU_ADMI_DEFINE_QUEUES = "8712";
        /// <summary>
        /// The data import/export group (43530) holds two sub-groups with ranges of their own:
        /// import 8960 with Excel 8961, transactions 8962 and comprehensive import 8967, then
        /// export 9216 with 9217.
        /// </summary>
        public const string B1MENU_ADMI_DATA_IMPORTEXPORT_MENU = "43530";
        public const string B1MENU_ADMI_DATA_IMPORT_MENU = "8960";
        public const string B1MENU_ADMI_IMPORT_FROM_EXCEL = "8961";
        public const string B1MENU_ADMI_IMPORT_TRANSACTIONS_FROM_SAP_BUSINESS_ONE = "8962";
        public const string B1MENU_ADMI_COMPREHENSIVE_IMPORT = "8967";
        public const string B1MENU_ADMI_DATA_EXPORT_MENU = "9216";
        public const string B1MENU_ADMI_EXPORT_TRANSACTIONS_TO_SAP_BUSINESS_ONE = "9217";
        /// <summary>
        /// The utilities group is 8704 with period-end closing 8705, year transfer 8706 and update
        /// control report 8709. The restore wizard (8707) and the service entries for queues (8712)
        /// and territories (8713) are interleaved in the same range, while check document numbering
        /// lies far away at 13062.
        /// </summary>
        public const string B1MENU_ADMI_UTILITIES_MENU = "8704";
        public const string B1MENU_ADMI_PERIODEND_CLOSING = "8705";
        public const string B1MENU_ADMI_YEAR_TRANSFER = "8706";
        public const string B1MENU_ADMI_UPDATE_CONTROL_REPORT = "8709";
        public const string B1MENU_ADMI_CHECK_DOCUMENT_NUMBERING = "13062";
        /// <summary>
        /// Apart from the wizard (8707), the restore entries run 9473 to 9483 in exactly the
        /// declared order, one per line. For example, the chart of accounts is 9473, costing is
        /// 9473 + 5 = 9478, and stored procedures close the run at 9473 + 10 = 9483.
        /// </summary>
        public const string B1MENU_ADMI_RESTORE_MENU = "43574";
        public const string B1MENU_ADMI_RESTORE_WIZARD = "8707";
        public const string B1MENU_ADMI_RESTORE_CHART_OF_ACCOUNTS = "9473";
        public const string B1MENU_ADMI_RESTORE_GL_ACCOUNT_AND_BUSINESS_PARTNER_BALANCES = "9474";
        public const string B1MENU_ADMI_RESTORE_ITEM_BALANCES = "9475";
        public const string B1MENU_ADMI_RESTORE_NUMBERING_FILE = "9476";
        public const string B1MENU_ADMI_RESTORE_OPEN_CHECK_BALANCES = "9477";
        public const string B1MENU_ADMI_RESTORE_COSTING = "9478";
        public const string B1MENU_ADMI_RESTORE_BUDGET_BALANCES = "9479";
        public const string B1MENU_ADMI_RESTORE_BUDGET_SCENARIOS = "9480";
        public const string B1MENU_ADMI_RESTORE_BATCH_ACCUMULATORS = "9481";
        public const string B1MENU_ADMI_RESTORE_SYSTEM_REPORTS = "9482";
        public const string B1MENU_ADMI_RESTORE_STORED_PROCEDURES = "9483";
        /// <summary>
        /// The approval entries are consecutive: the group is 14848, and stages, templates, status
        /// report and decision report take 14849 through 14852.
        /// </summary>
        public const string B1MENU_ADMI_APPROVAL_PROCEDURES_MENU = "14848";
        public const string B1MENU_ADMI_DEFINE_APPROVAL_STAGES = "14849";
        public const string B1MENU_ADMI_DEFINE_APPROVAL_TEMPLATES = "14850";
        public const string B1MENU_ADMI_APPROVAL_STATUS_REPORT = "14851";
        public const string B1MENU_ADMI_APPROVAL_DECISION_REPORT = "14852";
        /// <summary>
        /// License and add-on groups sit next to each other at 43524 and 43523, while their entries
        /// use the 82xx system range: license administration 8208, identifier generator 8209,
        /// add-on manager 8201 and administration 8202.
        /// </summary>
        public const string B1MENU_ADMI_LICENSE_MENU = "43524";
        public const string B1MENU_ADMI_LICENSE_ADMINISTRATION = "8208";
        public const string B1MENU_ADMI_ADDON_IDENTIFIER_GENERATOR = "8209";
        public const string B1MENU_ADMI_ADDONS_MENU = "43523";
        public const string B1MENU_ADMI_ADDON_MANAGER = "8201";
        public const string B1MENU_ADMI_ADDON_ADMINISTRATION = "8202";
        public const string B1MENU_ADMI_ALERTS_MANAGEMENT = "3338";
        /// <summary>
        /// The financials group is 1536, and its entries sit mostly in 1537–1552 but not in
        /// declared order. Reverse transactions (1552) is declared before exchange rate differences
        /// (1545). The gaps 1544, 1547 and 1548 are taken by the transaction journal report and the
        /// two open items lists declared in other groups.
        /// </summary>
        public const string B1MENU_FINA_FINANCIALS_MENU = "1536";
        public const string B1MENU_FINA_CHART_OF_ACCOUNTS = "1537";
        public const string B1MENU_FINA_EDIT_CHART_OF_ACCOUNTS = "1538";
        public const string B1MENU_FINA_JOURNAL_ENTRY = "1540";
        public const string B1MENU_FINA_JOURNAL_VOUCHERS = "1541";
        public const string B1MENU_FINA_POSTING_TEMPLATES = "1542";
        public const string B1MENU_FINA_RECURRING_POSTINGS = "1543";
        public const string B1MENU_FINA_REVERSE_TRANSACTIONS = "1552";
        public const string B1MENU_FINA_EXCHANGE_RATE_DIFFERENCES = "1545";
        public const string B1MENU_FINA_CONVERSION_DIFFERENCES = "1546";
        public const string B1MENU_FINA_FINANCIAL_REPORT_TEMPLATES = "1551";
        /// <summary>
        /// Two budget groups exist: this one at 10496 with scenarios, distribution methods and
        /// definition at 10497 to 10499, and B1MENU_FINA_BUDGET_MENU2 at 10240 for the budget
        /// reports. The trailing 2 only keeps the names apart; the values are unrelated.
        /// </summary>
        public const string B1MENU_FINA_BUDGET_MENU = "10496";
        public const string B1MENU_FINA_BUDGET_SCENARIOS = "10497";
        public const string B1MENU_FINA_DEFINE_BUDGET_DISTRIBUTION_METHODS = "10498";
        public const string B1MENU_FINA_DEFINE_BUDGET = "10499";
        /// <summary>
        /// Cost accounting is fully consecutive: the group is 1792 and its four entries take 1793
        /// through 1796 in declared order.
        /// </summary>
        public const string B1MENU_FINA_COST_ACCOUNTING_MENU = "1792";
        public const string B1MENU_FINA_DEFINE_PROFIT_CENTERS = "1793";
        public const string B1MENU_FINA_DEFINE_DISTRIBUTION_RULES = "1794";
        public const string B1MENU_FINA_TABLE_OF_PROFIT_CENTERS_AND_DISTRIBUTION_RULES = "1795";
        public const string B1MENU_FINA_PROFIT_CENTER_REPORT = "1796";
        /// <summary>
        /// The financial reports branch under this group repeats report names that appear again
        /// without the FINA prefix under B1MENU_REPORTS_MENU further down. Each pair has two
        /// separate IDs, such as the general ledger at 13058 here and 1618 there, so code handling
        /// a report from either menu tree has to check both constants.
        /// </summary>
        public const string B1MENU_FINA_FINANCIAL_REPORTS_MENU = "43531";
        public const string B1MENU_FINA_ACCOUNTING_MENU = "13056";
        public const string B1MENU_FINA_GL_ACCOUNTS_AND_BUSINESS_PARTNERS = "13057";
        public const string B1MENU_FINA_GENERAL_LEDGER = "13058";
        /// <summary>
        /// The aging entries are 4098 and 4099. The value between the group (4096) and them, 4097,
        /// belongs to B1MENU_SALE_OPEN_ITEMS_LIST, so a range test over 4096 to 4099 would also
        /// catch that sales entry.
        /// </summary>
        public const string B1MENU_FINA_AGING_MENU = "4096";
        public const string B1MENU_FINA_CUSTOMER_RECEIVABLES_AGING = "4098";
        public const string B1MENU_FINA_VENDOR_LIABILITIES_AGING = "4099";
        public const string B1MENU_FINA_TRANSACTION_JOURNAL_REPORT = "1544";
        public const string B1MENU_FINA_TRANSACTION_REPORT_BY_PROJECTS = "13064";
        public const string B1MENU_FINA_DOCUMENT_JOURNAL = "13065";
        /// <summary>
        /// No fixed offset links these tax reports to their top-level twins. The tax report is
        /// 13068 here and 1628 there, a difference of 11440, but the reconciliation report is 13084
        /// against 1643, a difference of 11441. Every pair has to be listed by name; neither ID can
        /// be derived from the other.
        /// </summary>
        public const string B1MENU_FINA_TAX_MENU = "43532";
        public const string B1MENU_FINA_TAX_REPORT = "13068";
        public const string B1MENU_FINA_EU_SALES_REPORT = "13069";
        public const string B1MENU_FINA_WITHHOLDING_TAX_REPORT = "13074";
        public const string B1MENU_FINA_TAX_RECONCILIATION_REPORT = "13084";
        public const string B1MENU_FINA_TAX_DECLARATION_BOX_REPORT = "13081";
        /// <summary>
        /// The financial statements group is 9728, with balance sheet, trial balance and profit and
        /// loss at 9729 to 9731. Cash flow, declared with them, is 4101. The comparison and budget
        /// groups that follow use 1648–1651 and 10240–10243 with a budget report at 4608.
        /// </summary>
        public const string B1MENU_FINA_FINANCIAL_MENU = "9728";
        public const string B1MENU_FINA_BALANCE_SHEET = "9729";
        public const string B1MENU_FINA_TRIAL_BALANCE = "9730";
        public const string B1MENU_FINA_PROFIT_AND_LOSS_STATEMENT = "9731";
        public const string B1MENU_FINA_CASH_FLOW = "4101";
        public const string B1MENU_FINA_COMPARISON_MENU = "1648";
        public const string B1MENU_FINA_BALANCE_SHEET_COMPARISON = "1649";
        public const string B1MENU_FINA_TRIAL_BALANCE_COMPARISON = "1650";
        public const string B1MENU_FINA_PROFIT_AND_LOSS_STATEMENT_COMPARISON = "1651";
        public const string B1MENU_FINA_BUDGET_MENU2 = "10240";
        public const string B1MENU_FINA_BUDGET_REPORT = "4608";
        public const string B1MENU_FINA_BALANCE_SHEET_BUDGET_REPORT = "10241";
        public const string B1MENU_FINA_TRIAL_BALANCE_BUDGET_REPORT = "10242";
        public const string B1MENU_FINA_PROFIT_AND_LOSS_STATEMENT_BUDGET_REPORT = "10243";
        /// <summary>
        /// The opportunity reports use 2568 to 2580 out of declared order, and their top-level
        /// twins use 2680 to 2692 with no common offset. For instance, the forecast report maps
        /// 2578 to 2684, a difference of 106, while the forecast over time report maps 2580 to
        /// 2692, a difference of 112.
        /// </summary>
        public const string B1MENU_OPPO_SALES_OPPORTUNITIES_MENU = "2560";
        public const string B1MENU_OPPO_SALES_OPPORTUNITY = "2566";
        public const string B1MENU_OPPO_SALES_OPPORTUNITIES_REPORTS_MENU = "43533";
        public const string B1MENU_OPPO_OPPORTUNITIES_FORECAST_REPORT = "2578";
        public const string B1MENU_OPPO_OPPORTUNITIES_FORECAST_OVER_TIME_REPORT = "2580";
        public const string B1MENU_OPPO_OPPORTUNITIES_STATISTICS_REPORT = "2579";
        public const string B1MENU_OPPO_OPPORTUNITIES_REPORT = "2577";
        public const string B1MENU_OPPO_STAGE_ANALYSIS = "2568";
        public const string B1MENU_OPPO_SOURCE_DISTRIBUTION_OVER_TIME_REPORT = "2574";
        public const string B1MENU_OPPO_WON_OPPORTUNITIES_REPORT = "2569";
        public const string B1MENU_OPPO_LOST_OPPORTUNITIES_REPORT = "2573";
        public const string B1MENU_OPPO_MY_OPEN_OPPORTUNITIES_REPORT = "2575";
        public const string B1MENU_OPPO_MY_CLOSED_OPPORTUNITIES_REPORT = "2576";
        public const string B1MENU_OPPO_OPPORTUNITIES_PIPELINE = "2570";
        /// <summary>
        /// The sales document IDs start from the group value 2048 but do not follow declaration
        /// order. Quotation through reserve invoice are 2049 to 2056, while the down payment
        /// request (2079) and down payment invoice (2071) are declared among them. The matching
        /// form IDs in the last region, such as "149" for the quotation and "133" for the invoice,
        /// cannot be computed from these menu values.
        /// </summary>
        public const string B1MENU_SALE_SALES_AR_MENU = "2048";
        public const string B1MENU_SALE_SALES_QUOTATION = "2049";
        public const string B1MENU_SALE_SALES_ORDER = "2050";
        public const string B1MENU_SALE_DELIVERY = "2051";
        public const string B1MENU_SALE_RETURNS = "2052";
        public const string B1MENU_SALE_AR_DOWN_PAYMENT_REQUEST = "2079";
        public const string B1MENU_SALE_AR_DOWN_PAYMENT_INVOICE = "2071";
        public const string B1MENU_SALE_AR_INVOICE = "2053";
        public const string B1MENU_SALE_AR_INVOICE_PAYMENT = "2054";
        public const string B1MENU_SALE_AR_CREDIT_MEMO = "2055";
        public const string B1MENU_SALE_AR_RESERVE_INVOICE = "2056";
        public const string B1MENU_SALE_AUTOMATIC_SUMMARY_WIZARD = "2059";
        public const string B1MENU_SALE_DOCUMENT_DRAFTS = "2061";
        public const string B1MENU_SALE_DOCUMENT_PRINTING = "2058";
        public const string B1MENU_SALE_DUNNING_WIZARD = "2063";
        public const string B1MENU_SALE_SALES_REPORTS_MENU = "12800";
        public const string B1MENU_SALE_SALES_ANALYSIS = "12801";
        public const string B1MENU_SALE_OPEN_ITEMS_LIST = "4097";
        /// <summary>
        /// Purchasing mirrors sales 256 higher for its first entries: the group is 2048 + 256 =
        /// 2304, and purchase order through AP credit memo take 2305 to 2309. Later entries break
        /// the pattern, with the AP down payment request at 2330 and the reserve invoice at 2314,
        /// so the offset holds only for those first five.
        /// </summary>
        public const string B1MENU_PURC_PURCHASING_AP_MENU = "2304";
        public const string B1MENU_PURC_PURCHASE_ORDER = "2305";
        public const string B1MENU_PURC_GOODS_RECEIPT_PO = "2306";
        public const string B1MENU_PURC_GOODS_RETURNS = "2307";
        public const string B1MENU_PURC_AP_DOWN_PAYMENT_REQUEST = "2330";
        public const string B1MENU_PURC_AP_DOWN_PAYMENT_INVOICE = "2317";
        public const string B1MENU_PURC_AP_INVOICE = "2308";
        public const string B1MENU_PURC_AP_CREDIT_MEMO = "2309";
        public const string B1MENU_PURC_AP_RESERVE_INVOICE = "2314";
        public const string B1MENU_PURC_LANDED_COSTS = "2310";
        public const string B1MENU_PURC_DOCUMENT_DRAFTS = "2313";
        public const string B1MENU_PURC_DOCUMENT_PRINTING = "2312";
        public const string B1MENU_PURC_PURCHASING_REPORTS_MENU = "43534";
        public const string B1MENU_PURC_PURCHASE_ANALYSIS = "12802";
        /// <summary>
        /// Three different menu IDs name an open items list: this purchasing one (1547),
        /// B1MENU_SALE_OPEN_ITEMS_LIST (4097) and B1MENU_OPEN_ITEMS_LIST (1548). The sales and
        /// purchasing form constants both hold "152", so the form value alone does not tell which
        /// menu opened the list.
        /// </summary>
        public const string B1MENU_PURC_OPEN_ITEMS_LIST = "1547";
        /// <summary>
        /// The business partner reports here have separate top-level twins with different IDs: my
        /// activities 10771 against 10772, inactive customers 14338 against 1714, and dunning
        /// history 2068 against 2069. B1MENU_CALENDAR (10770) sits right next to the first pair,
        /// though it is declared under the window group.
        /// </summary>
        public const string B1MENU_BP_BUSINESS_PARTNERS_MENU = "43535";
        public const string B1MENU_BP_BUSINESS_PARTNER_MASTER_DATA = "2561";
        public const string B1MENU_BP_ACTIVITY = "2563";
        public const string B1MENU_BP_BUSINESS_PARTNER_REPORTS_MENU = "43536";
        public const string B1MENU_BP_MY_ACTIVITIES = "10771";
        public const string B1MENU_BP_ACTIVITIES_OVERVIEW = "2565";
        public const string B1MENU_BP_INACTIVE_CUSTOMERS = "14338";
        public const string B1MENU_BP_DUNNING_HISTORY_REPORT = "2068";
        /// <summary>
        /// Banking spreads over several ranges: incoming payments around 2816–2833, deposits at
        /// 14592–14595, the payment system at 16896–16899 and bank statements at 11008–11012. Only
        /// the deposit block is consecutive in declared order, so a range test cannot stand in for
        /// listing the entries.
        /// </summary>
        public const string B1MENU_BANK_BANKING_MENU = "43537";
        public const string B1MENU_BANK_INCOMING_PAYMENTS_MENU = "2816";
        public const string B1MENU_BANK_INCOMING_PAYMENTS = "2817";
        public const string B1MENU_BANK_CHECK_FUND = "2823";
        public const string B1MENU_BANK_CREDIT_CARD_MANAGEMENT = "2824";
        public const string B1MENU_BANK_CREDIT_CARD_SUMMARY = "2828";
        /// <summary>
        /// This report (2832) and B1MENU_BANK_PAYMENT_DRAFTS_REPORT2 (2831) are two menu IDs for
        /// one report name under incoming and outgoing payments. Both form constants for the
        /// report, the one here and the REPORT2 one, hold "655".
        /// </summary>
        public const string B1MENU_BANK_PAYMENT_DRAFTS_REPORT = "2832";
        public const string B1MENU_BANK_DEPOSITS_MENU = "14592";
        public const string B1MENU_BANK_DEPOSIT = "14593";
        public const string B1MENU_BANK_POSTDATED_CHECK_DEPOSIT = "14594";
        public const string B1MENU_BANK_POSTDATED_CREDIT_VOUCHER_DEPOSIT = "14595";
        public const string B1MENU_BANK_OUTGOING_PAYMENTS_MENU = "43538";
        public const string B1MENU_BANK_OUTGOING_PAYMENTS = "2818";
        public const string B1MENU_BANK_CHECKS_FOR_PAYMENT = "2820";
        public const string B1MENU_BANK_VOIDING_CHECKS_FOR_PAYMENT = "2822";
        public const string B1MENU_BANK_PAYMENT_DRAFTS_REPORT2 = "2831";
        public const string B1MENU_BANK_CHECKS_FOR_PAYMENT_DRAFTS = "2821";
        public const string B1MENU_BANK_BILL_OF_EXCHANGE_MENU = "43539";
        public const string B1MENU_BANK_PAYMENT_SYSTEM_MENU = "16896";
        public const string B1MENU_BANK_PAYMENT_WIZARD = "16899";
        public const string B1MENU_BANK_DEFINE_PAYMENT_RUN_DEFAULTS = "16898";
        public const string B1MENU_BANK_BANK_STATEMENTS_AND_RECONCILIATIONS_MENU = "11008";
        public const string B1MENU_BANK_PROCESS_EXTERNAL_BANK_STATEMENT = "11009";
        public const string B1MENU_BANK_RECONCILIATION = "11010";
        public const string B1MENU_BANK_LINK_INVOICES_TO_PAYMENTS = "2833";
        public const string B1MENU_BANK_MANAGE_PREVIOUS_RECONCILIATIONS = "11011";
        public const string B1MENU_BANK_CHECK_AND_RESTORE_FORMER_RECONCILIATIONS = "11012";
        public const string B1MENU_BANK_DOCUMENT_PRINTING = "2829";
        /// <summary>
        /// Inventory entries are scattered: item master data is 3073 next to the group's 3072,
        /// while serial numbers use 12032–12034, batches 12288–12290, catalog numbers 12545–12547
        /// and pick and pack 16640–16642. Each sub-range is consecutive in declared order, but the
        /// sub-ranges themselves are unrelated.
        /// </summary>
        public const string B1MENU_INVE_INVENTORY_MENU = "3072";
        public const string B1MENU_INVE_ITEM_MASTER_DATA = "3073";
        public const string B1MENU_INVE_ITEM_MANAGEMENT_MENU = "15872";
        public const string B1MENU_INVE_SERIAL_NUMBERS_MENU = "12032";
        public const string B1MENU_INVE_SERIAL_NUMBERS_MANAGEMENT = "12033";
        public const string B1MENU_INVE_SERIAL_NUMBER_DETAILS = "12034";
        public const string B1MENU_INVE_BATCHES_MENU = "12288";
        public const string B1MENU_INVE_BATCH_MANAGEMENT = "12289";
        public const string B1MENU_INVE_BATCH_DETAILS = "12290";
        public const string B1MENU_INVE_DEFINE_ALTERNATIVE_ITEMS = "11531";
        public const string B1MENU_INVE_DEFINE_BUSINESS_PARTNER_CATALOG_NUMBERS = "12545";
        public const string B1MENU_INVE_GLOBAL_UPDATE_TO_BUSINESS_PARTNER_CATALOG_NUMBERS = "12546";
        public const string B1MENU_INVE_UPDATE_STOCK_METHOD = "12547";
        public const string B1MENU_INVE_INVENTORY_TRANSACTIONS_MENU = "43540";
        public const string B1MENU_INVE_GOODS_RECEIPT = "3078";
        public const string B1MENU_INVE_GOODS_ISSUE = "3079";
        public const string B1MENU_INVE_STOCK_TRANSFER = "3080";
        public const string B1MENU_INVE_INITIAL_QUANTITIES_INVENTORY_TRACKING_AND_STOCK_POSTING = "3081";
        public const string B1MENU_INVE_CYCLE_COUNT_RECOMMENDATIONS = "3085";
        public const string B1MENU_INVE_MATERIAL_REVALUATION = "3086";
        public const string B1MENU_INVE_PRICE_LISTS_MENU = "43541";
        public const string B1MENU_INVE_PRICE_LISTS = "3076";
        public const string B1MENU_INVE_DEFINE_HIERARCHIES_AND_EXPANSIONS = "11781";
        public const string B1MENU_INVE_SPECIAL_PRICES_MENU = "11776";
        public const string B1MENU_INVE_SPECIAL_PRICES_FOR_BUSINESS_PARTNERS = "11777";
        public const string B1MENU_INVE_COPY_SPECIAL_PRICES_TO_SELECTION_CRITERIA = "11778";
        public const string B1MENU_INVE_UPDATE_SPECIAL_PRICES_GLOBALLY = "11779";
        public const string B1MENU_INVE_DEFINE_DISCOUNT_GROUPS = "11780";
        /// <summary>
        /// The INVE and PROD groups each have an "update parent item prices globally" entry, here
        /// 11782 and under production 4358. The shared name does not mean a shared ID, so code
        /// handling either entry has to match both constants.
        /// </summary>
        public const string B1MENU_INVE_UPDATE_PARENT_ITEM_PRICES_GLOBALLY = "11782";
        public const string B1MENU_INVE_PICK_AND_PACK_MENU = "16640";
        public const string B1MENU_INVE_PICK_AND_PACK_MANAGER = "16641";
        public const string B1MENU_INVE_PICK_LIST = "16642";
        public const string B1MENU_INVE_INVENTORY_REPORTS_MENU = "1760";
        public const string B1MENU_INVE_ITEMS_LIST = "1761";
        public const string B1MENU_INVE_LAST_PRICES_REPORT = "1713";
        public const string B1MENU_INVE_INACTIVE_ITEMS = "1715";
        public const string B1MENU_INVE_ITEM_QUERY = "3075";
        public const string B1MENU_INVE_INVENTORY_POSTING_LIST_BY_ITEM = "1762";
        public const string B1MENU_INVE_INVENTORY_STATUS = "1763";
        public const string B1MENU_INVE_INVENTORY_IN_WAREHOUSE_REPORT = "1764";
        public const string B1MENU_INVE_INVENTORY_VALUATION_REPORT = "1765";
        public const string B1MENU_INVE_SERIAL_NUMBERS_TRANSACTIONS_REPORT = "1779";
        public const string B1MENU_INVE_BATCH_NUMBER_TRANSACTIONS_REPORT = "1747";
        /// <summary>
        /// Production IDs are not in declared order. The bill of materials is 4353, the production
        /// order 4369 with receipt 4370 and issue 4371, and work order, recommendations and update
        /// prices fall between at 4354, 4356 and 4358. The two production reports fill the
        /// remaining gaps, 4355 and 4357, and MRP continues from 4360.
        /// </summary>
        public const string B1MENU_PROD_PRODUCTION_MENU = "4352";
        public const string B1MENU_PROD_DEFINE_BILL_OF_MATERIALS = "4353";
        public const string B1MENU_PROD_PRODUCTION_ORDER = "4369";
        public const string B1MENU_PROD_RECEIPT_FROM_PRODUCTION = "4370";
        public const string B1MENU_PROD_ISSUE_FOR_PRODUCTION = "4371";
        public const string B1MENU_PROD_WORK_ORDER = "4354";
        public const string B1MENU_PROD_PRODUCTION_RECOMMENDATIONS = "4356";
        public const string B1MENU_PROD_UPDATE_PARENT_ITEM_PRICES_GLOBALLY = "4358";
        public const string B1MENU_PROD_PRODUCTION_REPORTS_MENU = "43542";
        public const string B1MENU_PROD_BILL_OF_MATERIALS_REPORT = "4357";
        public const string B1MENU_PROD_OPEN_WORK_ORDERS_REPORT = "4355";
        public const string B1MENU_MRP_MRP_MENU = "43543";
        public const string B1MENU_MRP_DEFINE_FORECASTS = "4360";
        public const string B1MENU_MRP_MRP_WIZARD = "4361";
        public const string B1MENU_MRP_ORDER_RECOMMENDATION_REPORT = "4368";
        /// <summary>
        /// The service reports and their top-level twins swap ranges for some entries. The customer
        /// equipment report is 3596 here but 7692 under the top-level service group, while the
        /// service monitor is 7691 here and 3595 there. Keep each pair as two literal constants;
        /// never derive one from the other.
        /// </summary>
        public const string B1MENU_SERV_SERVICE_MENU = "3584";
        public const string B1MENU_SERV_SERVICE_CALL = "3587";
        public const string B1MENU_SERV_CUSTOMER_EQUIPMENT_CARD = "3591";
        public const string B1MENU_SERV_SERVICE_CONTRACT = "3585";
        public const string B1MENU_SERV_SOLUTIONS_KNOWLEDGE_BASE = "3589";
        public const string B1MENU_SERV_SERVICE_REPORTS_MENU = "7680";
        public const string B1MENU_SERV_SERVICE_CALLS = "7684";
        public const string B1MENU_SERV_SERVICE_CALLS_BY_QUEUE = "7698";
        public const string B1MENU_SERV_RESPONSE_BY_ASSIGNEE_REPORT = "7699";
        public const string B1MENU_SERV_AVERAGE_CLOSURE_TIME = "7693";
        public const string B1MENU_SERV_SERVICE_CONTRACTS = "7682";
        public const string B1MENU_SERV_CUSTOMER_EQUIPMENT_REPORT = "3596";
        public const string B1MENU_SERV_SERVICE_MONITOR = "7691";
        public const string B1MENU_SERV_MY_SERVICE_CALLS = "7689";
        public const string B1MENU_SERV_MY_OPEN_SERVICE_CALLS = "7688";
        public const string B1MENU_SERV_MY_OVERDUE_SERVICE_CALLS = "7690";
        /// <summary>
        /// The human resources group is 43544 with employee master data at 3590. Its reports use
        /// 7694 to 7696, and the top-level twins use 3598 to 3600, with the absence report and the
        /// phone book swapped in numeric order relative to their declaration.
        /// </summary>
        public const string B1MENU_HUMA_HUMAN_RESOURCES_MENU = "43544";
        public const string B1MENU_HUMA_EMPLOYEE_MASTER_DATA = "3590";
        public const string B1MENU_HUMA_HUMAN_RESOURCES_REPORTS_MENU = "16128";
        public const string B1MENU_HUMA_EMPLOYEE_LIST = "7694";
        public const string B1MENU_HUMA_ABSENCE_REPORT = "7696";
        public const string B1MENU_HUMA_PHONE_BOOK = "7695";
        /// <summary>
        /// From here the top-level report tree repeats module reports under names without the
        /// module prefix, each with its own ID. For example, B1MENU_TRIAL_BALANCE is 13314 while
        /// B1MENU_FINA_TRIAL_BALANCE is 9730. Dropping or adding a prefix when choosing a constant
        /// selects a different menu entry.
        /// </summary>
        public const string B1MENU_REPORTS_MENU = "43545";
        public const string B1MENU_FINANCIALS_MENU = "43546";
        public const string B1MENU_ACCOUNTING_MENU = "43547";
        public const string B1MENU_GL_ACCOUNTS_AND_BUSINESS_PARTNERS = "1617";
        public const string B1MENU_GENERAL_LEDGER = "1618";
        public const string B1MENU_AGING_MENU = "43548";
        public const string B1MENU_CUSTOMER_RECEIVABLES_AGING = "4112";
        public const string B1MENU_VENDOR_LIABILITIES_AGING = "4113";
        public const string B1MENU_TRANSACTION_JOURNAL_REPORT = "4114";
        public const string B1MENU_TRANSACTION_REPORT_BY_PROJECTS = "1624";
        public const string B1MENU_DOCUMENT_JOURNAL = "1625";
        public const string B1MENU_TAX_MENU = "43549";
        public const string B1MENU_TAX_REPORT = "1628";
        public const string B1MENU_EU_SALES_REPORT = "1629";
        public const string B1MENU_WITHHOLDING_TAX_REPORT = "1634";
        public const string B1MENU_TAX_RECONCILIATION_REPORT = "1643";
        public const string B1MENU_TAX_DECLARATION_BOX_REPORT = "1641";
        public const string B1MENU_FINANCIAL_MENU = "43550";
        public const string B1MENU_BALANCE_SHEET = "13313";
        public const string B1MENU_TRIAL_BALANCE = "13314";
        public const string B1MENU_PROFIT_AND_LOSS_STATEMENT = "13315";
        public const string B1MENU_CASH_FLOW = "4115";
        public const string B1MENU_COMPARISON_MENU = "43551";
        public const string B1MENU_BALANCE_SHEET_COMPARISON = "9985";
        public const string B1MENU_TRIAL_BALANCE_COMPARISON = "9986";
        public const string B1MENU_PROFIT_AND_LOSS_STATEMENT_COMPARISON = "9987";
        public const string B1MENU_BUDGET_MENU = "43552";
        public const string B1MENU_BUDGET_REPORT = "4624";
        public const string B1MENU_BALANCE_SHEET_BUDGET_REPORT = "1681";
        public const string B1MENU_TRIAL_BALANCE_BUDGET_REPORT = "1682";
        public const string B1MENU_PROFIT_AND_LOSS_STATEMENT_BUDGET_REPORT = "1683";
        public const string B1MENU_SALES_OPPORTUNITIES_MENU = "43553";
        public const string B1MENU_OPPORTUNITIES_FORECAST_REPORT = "2684";
        public const string B1MENU_OPPORTUNITIES_FORECAST_OVER_TIME_REPORT = "2692";
        public const string B1MENU_OPPORTUNITIES_STATISTICS_REPORT = "2689";
        public const string B1MENU_OPPORTUNITIES_REPORT = "2683";
        public const string B1MENU_STAGE_ANALYSIS = "2680";
        public const string B1MENU_SOURCE_DISTRIBUTION_OVER_TIME_REPORT = "2686";
        public const string B1MENU_WON_OPPORTUNITIES_REPORT = "2681";
        public const string B1MENU_LOST_OPPORTUNITIES_REPORT = "2685";
        public const string B1MENU_MY_OPEN_OPPORTUNITIES_REPORT = "2690";
        public const string B1MENU_MY_CLOSED_OPPORTUNITIES_REPORT = "2691";
        public const string B1MENU_OPPORTUNITIES_PIPELINE = "2682";
        /// <summary>
        /// The top-level sales and purchasing reports reuse neither module's IDs: the open items
        /// list is 1548, sales analysis 1697 and purchase analysis 1698. The module entries are
        /// 4097, 12801 and 12802 for sales and 1547 and 12802 for purchasing.
        /// </summary>
        public const string B1MENU_SALES_AND_PURCHASING_MENU = "43554";
        public const string B1MENU_OPEN_ITEMS_LIST = "1548";
        public const string B1MENU_SALES_ANALYSIS = "1697";
        public const string B1MENU_PURCHASE_ANALYSIS = "1698";
        public const string B1MENU_BUSINESS_PARTNERS_MENU = "43555";
        public const string B1MENU_MY_ACTIVITIES = "10772";
        public const string B1MENU_ACTIVITIES_OVERVIEW = "4118";
        public const string B1MENU_INACTIVE_CUSTOMERS = "1714";
        public const string B1MENU_DUNNING_HISTORY_REPORT = "2069";
        public const string B1MENU_SERVICE_MENU = "43556";
        public const string B1MENU_SERVICE_CALLS = "3588";
        public const string B1MENU_SERVICE_CALLS_BY_QUEUE = "3602";
        public const string B1MENU_RESPONSE_BY_ASSIGNEE_REPORT = "3603";
        public const string B1MENU_AVERAGE_CLOSURE_TIME = "3597";
        public const string B1MENU_SERVICE_CONTRACTS = "3586";
        public const string B1MENU_CUSTOMER_EQUIPMENT_REPORT = "7692";
        public const string B1MENU_SERVICE_MONITOR = "3595";
        public const string B1MENU_MY_SERVICE_CALLS = "3593";
        public const string B1MENU_MY_OPEN_SERVICE_CALLS = "3592";
        public const string B1MENU_MY_OVERDUE_SERVICE_CALLS = "3594";
        /// <summary>
        /// The top-level inventory reports sit mostly at 14081–14085 and 14337–14339 against
        /// 1761–1765 and 1713–1715 under INVE. The serial and batch transaction reports move into
        /// the serial and batch ranges instead, at 12035 and 12291, one past their management
        /// blocks.
        /// </summary>
        public const string B1MENU_INVENTORY_MENU = "14080";
        public const string B1MENU_ITEMS_LIST = "14081";
        public const string B1MENU_LAST_PRICES_REPORT = "14337";
        public const string B1MENU_INACTIVE_ITEMS = "14339";
        public const string B1MENU_ITEM_QUERY = "4119";
        public const string B1MENU_INVENTORY_POSTING_LIST_BY_ITEM = "14082";
        public const string B1MENU_INVENTORY_STATUS = "14083";
        public const string B1MENU_INVENTORY_IN_WAREHOUSE_REPORT = "14084";
        public const string B1MENU_INVENTORY_VALUATION_REPORT = "14085";
        public const string B1MENU_SERIAL_NUMBERS_TRANSACTIONS_REPORT = "12035";
        public const string B1MENU_BATCH_NUMBER_TRANSACTIONS_REPORT = "12291";
        public const string B1MENU_PRODUCTION_MENU = "43557";
        public const string B1MENU_OPEN_WORK_ORDERS_REPORT = "4120";
        public const string B1MENU_BILL_OF_MATERIALS_REPORT = "4121";
        public const string B1MENU_HUMAN_RESOURCES_MENU = "43558";
        public const string B1MENU_EMPLOYEE_LIST = "3598";
        public const string B1MENU_ABSENCE_REPORT = "3600";
        public const string B1MENU_PHONE_BOOK = "3599";
        /// <summary>
        /// The query entries and the tools group share the 41xx and 48xx ranges. Query generator
        /// 4102 and wizard 4103 sit below the tools group at 4864, whose entries run from queries
        /// manager 4865 to registration wizard 4879. Form settings (5890) and print layout designer
        /// (5895) fall outside that run.
        /// </summary>
        public const string B1MENU_QUERY_GENERATOR = "4102";
        public const string B1MENU_QUERY_WIZARD = "4103";
        public const string B1MENU_TOOLS_MENU = "4864";
        public const string B1MENU_PRINT_LAYOUT_DESIGNER = "5895";
        public const string B1MENU_FORM_SETTINGS = "5890";
        public const string B1MENU_CHANGE_LOG = "4876";
        public const string B1MENU_QUERIES_MENU = "43573";
        public const string B1MENU_QUERIES_MANAGER = "4865";
        public const string B1MENU_QUERY_PRINT_LAYOUT = "4868";
        /// <summary>
        /// The system queries are consecutive: the group is 5120, and its sixteen entries take 5121
        /// through 5136 in exactly declared order, so the n-th entry is 5120 + n. For example, the
        /// MRP pegging report is the thirteenth and equals 5133.
        /// </summary>
        public const string B1MENU_SYSTEM_QUERIES_MENU = "5120";
        public const string B1MENU_CHECKS_FOR_PAYMENT_IN_DATE_CROSS_SECTION_REPORT = "5121";
        public const string B1MENU_CUSTOMER_RECEIVABLES_BY_CUSTOMER_CROSSSECTION = "5122";
        public const string B1MENU_CUSTOMERS_CREDIT_LIMIT_DEVIATION = "5123";
        public const string B1MENU_LOCATE_EXCEPTIONAL_DISCOUNT_IN_INVOICE = "5124";
        public const string B1MENU_LOCATE_EXTERNALINTERNAL_RECON_BY_EXACT_AMOUNT = "5125";
        public const string B1MENU_LOCATE_EXTERNALINTERNAL_RECON_BY_EXACT_SUM = "5126";
        public const string B1MENU_LOCATE_EXTERNALINTERNAL_RECON_BY_VALUE_DATE = "5127";
        public const string B1MENU_LOCATE_EXTERNALINTERNAT_RECON_BY_TRANS_NO = "5128";
        public const string B1MENU_LOCATE_JOURNAL_TRANSACTION_BY_AMOUNT_RANGE = "5129";
        public const string B1MENU_LOCATE_JOURNAL_TRANSACTION_BY_FC_AMOUNT_RANGE = "5130";
        public const string B1MENU_LOCATE_RECON_IN_BANK_STATEMENT_BY_ROW_NO = "5131";
        public const string B1MENU_LOCATE_RECONROW_IN_BANK_STATEMENTS_BY_EXACT_AMOUNT = "5132";
        public const string B1MENU_MRP_PEGGING_REPORT = "5133";
        public const string B1MENU_PRODUCTION_ORDER_REPORT = "5134";
        public const string B1MENU_SP_COMMISSION_BY_INVOICES_IN_POSTING_DATE_CROSSSECTION = "5135";
        public const string B1MENU_TRANSACTIONS_RECEIVED_FROM_VOUCHER_REPORT = "5136";
        /// <summary>
        /// The user queries group is 53248, and the three entries that follow take 53249 to 53251
        /// in declared order. B1MENU_EMPTY at 53505 lies outside that run, and the two group values
        /// between them, "132417" and "591001", have six digits, unlike every other group value in
        /// this file.
        /// </summary>
        public const string B1MENU_USER_QUERIES_MENU = "53248";
        public const string B1MENU_EVBETIX_FACTORY_MENU = "132417";
        public const string B1MENU_GETTIME = "53249";
        public const string B1MENU_LIIKEKUMPPANIT = "53250";
        public const string B1MENU_TUOTTEET = "53251";
        /// <summary>
        /// This identifier contains the letter Ä. C# accepts Unicode letters in identifiers, but
        /// the source file must keep an encoding that preserves it, or the name will no longer
        /// match where it is used.
        /// </summary>
        public const string B1MENU_YLEISTÄ_MENU = "591001";
        public const string B1MENU_EMPTY = "53505";
        /// <summary>
        /// The user menu, shortcuts and user-defined fields groups take 43567 to 43569, but their
        /// entries come from other ranges: add to user menu 4877 and organize 4878, shortcuts 6400
        /// and customize 4871, manage user fields 4875 and the 6913–6915 run.
        /// B1MENU_USERDEFINED_FIELDS, declared under the view group, is the 6913 that starts that
        /// run.
        /// </summary>
        public const string B1MENU_USER_MENU_MENU = "43567";
        public const string B1MENU_ADD_TO_USER_MENU = "4877";
        public const string B1MENU_ORGANIZE = "4878";
        public const string B1MENU_USER_SHORTCUTS_MENU = "43568";
        public const string B1MENU_SHORTCUTS_MENU = "6400";
        public const string B1MENU_CUSTOMIZE = "4871";
        public const string B1MENU_SEARCH_FUNCTION_MENU = "7424";
        public const string B1MENU_USERDEFINED_FIELDS_MENU = "43569";
        public const string B1MENU_MANAGE_USER_FIELDS = "4875";
        public const string B1MENU_FIRST_FIELD = "6914";
        public const string B1MENU_SETTINGS = "6915";
        /// <summary>
        /// Two constants name user tables with unrelated values: this group at 51200, whose four
        /// entries take 51201 to 51204 in declared order, and B1MENU_USER_TABLES at 47617 under the
        /// default forms group (47616).
        /// </summary>
        public const string B1MENU_USER_TABLES_MENU = "51200";
        public const string B1MENU_PFZ_TB1_MELDATEC_TAULU_1 = "51201";
        public const string B1MENU_USRTBL1_USRTBL1 = "51202";
        public const string B1MENU_USRTBL2_USRTBL2 = "51203";
        public const string B1MENU_USRTBL4_USRTBL3 = "51204";
        public const string B1MENU_USERDEFINED_OBJECTS_MENU = "43570";
        public const string B1MENU_REGISTRATION_WIZARD = "4879";
        public const string B1MENU_DEFAULT_FORMS_MENU = "47616";
        public const string B1MENU_USER_TABLES = "47617";
        /// <summary>
        /// The window group is 1024 with cascade 1025 and close all 1026. The messages overview
        /// (1029) and main menu (1030) lead into the B1MENU_WINDOW_01..08 run at 1031–1038 declared
        /// at the top of the file.
        /// </summary>
        public const string B1MENU_WINDOW_MENU = "1024";
        public const string B1MENU_CASCADE = "1025";
        public const string B1MENU_CLOSE_ALL = "1026";
        /// <summary>
        /// The colour entries are consecutive in declared order: the group is 5632, classic is 5632
        /// + 1 = 5633, and brown closes the run at 5632 + 9 = 5641.
        /// </summary>
        public const string B1MENU_COLOR_MENU = "5632";
        public const string B1MENU_CLASSIC = "5633";
        public const string B1MENU_GRAY = "5634";
        public const string B1MENU_VIOLET = "5635";
        public const string B1MENU_BLUE = "5636";
        public const string B1MENU_GREEN = "5637";
        public const string B1MENU_YELLOW = "5638";
        public const string B1MENU_ORANGE = "5639";
        public const string B1MENU_RED = "5640";
        public const string B1MENU_BROWN = "5641";
        public const string B1MENU_MAIN_MENU = "1030";
        public const string B1MENU_MESSAGESALERT_OVERVIEW = "1029";
        public const string B1MENU_CALENDAR = "10770";
        /// <summary>
        /// The help entries are 272, 275 and 276, with about at 257, all far from the group value
        /// 43564. The about screen's form value is "999999", declared at the top of the previous
        /// region.
        /// </summary>
        public const string B1MENU_HELP_MENU = "43564";
        public const string B1MENU_HELP = "272";
        public const string B1MENU_CONTEXT_HELP = "275";
        public const string B1MENU_HELP_SETTINGS = "276";
        public const string B1MENU_ABOUT_SAP_BUSINESS_ONE = "257";
        #endregion

        #region B1 Form ID
        /// <summary>
        /// Form IDs have no numeric relation to the menu IDs for the same name. Choose company is
        /// menu 3329 but form "820", and exchange rates are menu 3333 but form "866". Form values
        /// also overlap menu values, as "520" shows, so compare a form value only against B1FORM
        /// constants.
        /// </summary>
        public const string B1FORM_ADMI_CHOOSE_COMPANY = "820";
        public const string B1FORM_ADMI_DEFINE_FOREIGN_CURRENCY_EXCHANGE_RATES = "866";
        public const string B1FORM_ADMI_COMPANY_DETAILS = "136";
        public const string B1FORM_ADMI_GENERAL_SETTINGS = "138";
        public const string B1FORM_ADMI_AUTHORIZATIONS = "951";
        public const string B1FORM_ADMI_ADDITIONAL_AUTHORIZATION_CREATOR = "60750";
        public const string B1FORM_ADMI_DATA_OWNERSHIP_AUTHORIZATIONS = "60214";
        public const string B1FORM_ADMI_DATA_OWNERSHIP_EXCEPTIONS = "60215";
        public const string B1FORM_ADMI_DOCUMENT_NUMBERING = "172";
        public const string B1FORM_ADMI_DOCUMENT_SETTINGS = "228";
        public const string B1FORM_ADMI_PRINT_PREFERENCES = "183";
        public const string B1FORM_ADMI_GL_ACCOUNTS_OPENING_BALANCE = "168";
        public const string B1FORM_ADMI_BUSINESS_PARTNERS_OPENING_BALANCE_SELECTION_CRITERIA = "922";
        public const string B1FORM_ADMI_DEFINE_USERS = "20700";
        public const string B1FORM_ADMI_CHANGE_PASSWORD = "20701";
        public const string B1FORM_ADMI_DEFINE_SALES_EMPLOYEES = "666";
        public const string B1FORM_ADMI_DEFINE_TERRITORIES = "60205";
        public const string B1FORM_ADMI_DEFINE_COMMISSION_GROUPS = "664";
        public const string B1FORM_ADMI_PREDEFINED_TEXT = "60071";
        public const string B1FORM_ADMI_EDIT_CHART_OF_ACCOUNTS = "751";
        public const string B1FORM_ADMI_GL_ACCOUNT_DETERMINATION = "350";
        public const string B1FORM_ADMI_DEFINE_CURRENCIES = "148";
        public const string B1FORM_ADMI_DEFINE_INDEXES = "865";
        public const string B1FORM_ADMI_DEFINE_TRANSACTION_CODES = "710";
        public const string B1FORM_ADMI_DEFINE_PROJECTS = "711";
        public const string B1FORM_ADMI_DEFINE_PERIOD_INDICATORS = "65100";
        public const string B1FORM_ADMI_DEFINE_DOUBTFUL_DEBTS = "8018";
        public const string B1FORM_ADMI_DEFINE_TAX_GROUPS = "895";
        public const string B1FORM_ADMI_DEFINE_WITHHOLDING_TAX_CODES = "65015";
        public const string B1FORM_ADMI_DEFINE_TAX_DECLARATION_BOXES = "65070";
        public const string B1FORM_ADMI_DEFINE_SALES_STAGES = "733";
        public const string B1FORM_ADMI_DEFINE_PARTNERS = "735";
        public const string B1FORM_ADMI_DEFINE_COMPETITORS = "736";
        public const string B1FORM_ADMI_DEFINE_RELATIONSHIPS = "60173";
        public const string B1FORM_ADMI_DEFINE_LANDED_COSTS = "898";
        public const string B1FORM_ADMI_DEFINE_COUNTRIES = "941";
        public const string B1FORM_ADMI_DEFINE_ADDRESS_FORMATS = "419";
        public const string B1FORM_ADMI_DEFINE_CUSTOMER_GROUPS = "174";
        public const string B1FORM_ADMI_DEFINE_VENDOR_GROUPS = "247";
        public const string B1FORM_ADMI_DEFINE_BUSINESS_PARTNER_PROPERTIES = "422";
        public const string B1FORM_ADMI_DEFINE_BUSINESS_PARTNER_PRIORITIES = "8001";
        public const string B1FORM_ADMI_DEFINE_DUNNING_LEVELS = "8002";
        public const string B1FORM_ADMI_DEFINE_DUNNING_TERMS = "60013";
        public const string B1FORM_ADMI_DEFINE_PAYMENT_TERMS = "177";
        public const string B1FORM_ADMI_DEFINE_PAYMENT_BLOCKS = "8004";
        public const string B1FORM_ADMI_DEFINE_BANKS = "705";
        public const string B1FORM_ADMI_DEFINE_CREDIT_CARDS = "424";
        public const string B1FORM_ADMI_DEFINE_CREDIT_CARD_PAYMENT = "436";
        public const string B1FORM_ADMI_DEFINE_CREDIT_CARD_PAYMENT_METHODS = "435";
        public const string B1FORM_ADMI_DEFINE_CREDIT_VENDORS = "878";
        public const string B1FORM_ADMI_DEFINE_PAYMENT_METHODS = "505";
        public const string B1FORM_ADMI_DEFINE_ITEM_GROUPS = "63";
        public const string B1FORM_ADMI_DEFINE_ITEM_PROPERTIES = "429";
        public const string B1FORM_ADMI_DEFINE_WAREHOUSES = "62";
        public const string B1FORM_ADMI_DEFINE_LENGTH_AND_WIDTH_UOM = "893";
        public const string B1FORM_ADMI_DEFINE_WEIGHT_UOM = "894";
        public const string B1FORM_ADMI_DEFINE_CUSTOMS_GROUPS = "896";
        public const string B1FORM_ADMI_DEFINE_MANUFACTURERS = "897";
        public const string B1FORM_ADMI_DEFINE_SHIPPING_TYPES = "899";
        public const string B1FORM_ADMI_DEFINE_LOCATIONS = "776";
        public const string B1FORM_ADMI_DEFINE_INVENTORY_CYCLES = "67";
        public const string B1FORM_ADMI_DEFINE_PACKAGE_TYPES = "60016";
        public const string B1FORM_ADMI_CONTRACT_TEMPLATES = "60125";
        public const string B1FORM_ADMI_DEFINE_QUEUES = "8020";
        public const string B1FORM_ADMI_IMPORT_FROM_EXCEL = "20004";
        public const string B1FORM_ADMI_MESSAGES = "683";
        public const string B1FORM_ADMI_COMPREHENSIVE_IMPORT = "863";
        public const string B1FORM_ADMI_EXPORT_TRANSACTIONS_TO_SAP_BUSINESS_ONE = "695";
        public const string B1FORM_ADMI_PERIODEND_CLOSING_SELECTION_CRITERIA = "60410";
        public const string B1FORM_ADMI_YEAR_TRANSFER = "916";
        public const string B1FORM_ADMI_UPDATE_CONTROL_REPORT = "5003";
        public const string B1FORM_ADMI_CHECK_DOCUMENT_NUMBERING = "520";
        public const string B1FORM_ADMI_RESTORE = "968";
        public const string B1FORM_ADMI_RESTORE_GL_ACCOUNT_AND_BUSINESS_PARTNER_BALANCES = "864";
        public const string B1FORM_ADMI_RESTORE_ITEM_BALANCES = "682";
        public const string B1FORM_ADMI_RESTORE_OPEN_CHECK_BALANCES = "971";
        public const string B1FORM_ADMI_DEFINE_APPROVAL_STAGES = "50101";
        public const string B1FORM_ADMI_DEFINE_APPROVAL_TEMPLATES = "50102";
        public const string B1FORM_ADMI_APPROVAL_STATUS_REPORT_SELECTION_CRITERIA = "50104";
        /// <summary>
        /// Seven B1FORM names in this region hold "169": the ADMI, BP, BANK, BANK2, INVE, PROD and
        /// SERV main-menu entries. Any of them matches the same form, and a C# switch cannot list
        /// two of these names as separate case labels, because duplicate constant case values are a
        /// compile error.
        /// </summary>
        public const string B1FORM_ADMI_MAIN_MENU = "169";
        public const string B1FORM_ADMI_LICENSE_ADMINISTRATION = "60070";
        public const string B1FORM_ADMI_ADDON_IDENTIFIER_GENERATOR = "60021";
        public const string B1FORM_ADMI_ADDON_MANAGER = "60059";
        public const string B1FORM_ADMI_ADDON_ADMINISTRATION = "60058";
        public const string B1FORM_ADMI_ALERTS_MANAGEMENT = "202";
        public const string B1FORM_FINA_CHART_OF_ACCOUNTS = "804";
        /// <summary>
        /// This value "751" repeats B1FORM_ADMI_EDIT_CHART_OF_ACCOUNTS. Both names are
        /// interchangeable in comparisons, and using both as case labels in one switch does not
        /// compile.
        /// </summary>
        public const string B1FORM_FINA_EDIT_CHART_OF_ACCOUNTS = "751";
        public const string B1FORM_FINA_JOURNAL_ENTRY = "392";
        public const string B1FORM_FINA_JOURNAL_VOUCHERS = "229";
        public const string B1FORM_FINA_POSTING_TEMPLATES = "800";
        public const string B1FORM_FINA_RECURRING_POSTINGS = "670";
        public const string B1FORM_FINA_EXCHANGE_RATE_DIFFERENCES_SELECTION_CRITERIA = "370";
        public const string B1FORM_FINA_CONVERSION_DIFFERENCES_SELECTION_CRITERIA = "372";
        public const string B1FORM_FINA_FINANCIAL_REPORT_TEMPLATES = "704";
        public const string B1FORM_FINA_DEFINE_PROFIT_CENTERS = "810";
        public const string B1FORM_FINA_DEFINE_DISTRIBUTION_RULES = "811";
        public const string B1FORM_FINA_TABLE_OF_PROFIT_CENTERS_AND_DISTRIBUTION_RULES = "812";
        public const string B1FORM_FINA_PROFIT_CENTER_REPORT_SELECTION_CRITERIA = "819";
        public const string B1FORM_FINA_GL_ACCOUNTS_AND_BUSINESS_PARTNERS = "855";
        public const string B1FORM_FINA_GENERAL_LEDGER = "501";
        public const string B1FORM_FINA_CUSTOMER_RECEIVABLES_AGING_SELECTION_CRITERIA = "962";
        public const string B1FORM_FINA_VENDOR_LIABILITIES_AGING = "965";
        public const string B1FORM_FINA_TRANSACTION_JOURNAL_REPORT_SELECTION_CRITERIA = "752";
        public const string B1FORM_FINA_TRANSACTION_REPORT_BY_PROJECTS = "503";
        public const string B1FORM_FINA_DOCUMENT_JOURNAL_SELECTION_CRITERIA = "609";
        public const string B1FORM_FINA_TAX_REPORT = "47";
        public const string B1FORM_FINA_EU_SALES_REPORT_SELECTION_CRITERIA = "871";
        public const string B1FORM_FINA_WITHHOLDING_TAX_REPORT = "60301";
        public const string B1FORM_FINA_TAX_RECONCILIATION_REPORT = "60305";
        public const string B1FORM_FINA_TAX_DECLARATION_BOX_REPORT = "65310";
        public const string B1FORM_FINA_BALANCE_SHEET = "163";
        public const string B1FORM_FINA_TRIAL_BALANCE_SELECTION_CRITERIA = "166";
        public const string B1FORM_FINA_PROFIT_AND_LOSS_STATEMENT = "164";
        public const string B1FORM_FINA_CASH_FLOW_SELECTION_CRITERIA = "960";
        public const string B1FORM_FINA_BALANCE_SHEET_COMPARISON = "266";
        public const string B1FORM_FINA_TRIAL_BALANCE_COMPARISON_SELECTION_CRITERIA = "280";
        public const string B1FORM_FINA_PROFIT_AND_LOSS_STATEMENT_COMPARISON = "268";
        public const string B1FORM_FINA_BALANCE_SHEET_BUDGET_REPORT_SELECTION_CRITERIA = "260";
        public const string B1FORM_FINA_TRIAL_BALANCE_BUDGET_REPORT_SELECTION_CRITERIA = "245";
        public const string B1FORM_FINA_PROFIT_AND_LOSS_STATEMENT_BUDGET_REPORT = "366";
        public const string B1FORM_OPPO_SALES_OPPORTUNITY = "320";
        public const string B1FORM_OPPO_OPPORTUNITIES_FORECAST_REPORT_SELECTION_CRITERIA = "60163";
        public const string B1FORM_OPPO_OPPORTUNITIES_FORECAST_OVER_TIME_REPORT = "60216";
        public const string B1FORM_OPPO_OPPORTUNITIES_STATISTICS_REPORT = "60197";
        public const string B1FORM_OPPO_OPPORTUNITIES_REPORT_SELECTION_CRITERIA = "60156";
        public const string B1FORM_OPPO_STAGE_ANALYSIS = "318";
        public const string B1FORM_OPPO_SOURCE_DISTRIBUTION_OVER_TIME_REPORT = "60190";
        public const string B1FORM_OPPO_WON_OPPORTUNITIES_REPORT_SELECTION_CRITERIA = "315";
        public const string B1FORM_OPPO_LOST_OPPORTUNITIES_REPORT_SELECTION_CRITERIA = "60175";
        public const string B1FORM_OPPO_OPPORTUNITIES_PIPELINE = "309";
        /// <summary>
        /// Sales and purchasing document forms sit close together but do not pair by a fixed
        /// offset. Quotation 149, order 139, delivery 140 and invoice 133 for sales compare with
        /// purchase order 142, goods receipt 143 and AP invoice 141. The down payment documents
        /// move into the 653xx range, with 65308 and 65300 for sales and 65309 and 65301 for
        /// purchasing.
        /// </summary>
        public const string B1FORM_SALE_SALES_QUOTATION = "149";
        public const string B1FORM_SALE_SALES_ORDER = "139";
        public const string B1FORM_SALE_DELIVERY = "140";
        public const string B1FORM_SALE_RETURNS = "180";
        public const string B1FORM_SALE_AR_DOWN_PAYMENT_REQUEST = "65308";
        public const string B1FORM_SALE_AR_DOWN_PAYMENT_INVOICE = "65300";
        public const string B1FORM_SALE_AR_INVOICE = "133";
        public const string B1FORM_SALE_AR_INVOICE_PAYMENT = "60090";
        public const string B1FORM_SALE_AR_CREDIT_MEMO = "179";
        public const string B1FORM_SALE_AR_RESERVE_INVOICE = "60091";
        public const string B1FORM_SALE_AUTOMATIC_SUMMARY_WIZARD = "953";
        /// <summary>
        /// This "3001" equals B1FORM_PURC_DOCUMENT_DRAFTS_SELECTION_CRITERIA, so a form value of
        /// "3001" alone cannot say whether it belongs to sales or purchasing. In an if/else chain
        /// the first branch that tests either name wins, and in a switch only one of the two names
        /// can appear as a case label.
        /// </summary>
        public const string B1FORM_SALE_DOCUMENT_DRAFTS_SELECTION_CRITERIA = "3001";
        /// <summary>
        /// "184" is shared by three names: this one,
        /// B1FORM_PURC_DOCUMENT_PRINTING_SELECTION_CRITERIA and
        /// B1FORM_BANK_DOCUMENT_PRINTING_SELECTION_CRITERIA. The three menu IDs that lead to it
        /// differ (2058, 2312 and 2829), but the form value does not.
        /// </summary>
        public const string B1FORM_SALE_DOCUMENT_PRINTING_SELECTION_CRITERIA = "184";
        public const string B1FORM_SALE_DUNNING_WIZARD = "60014";
        public const string B1FORM_SALE_SALES_ANALYSIS_BY_CUSTOMER_ANNUAL = "20230";
        /// <summary>
        /// "152" is repeated by B1FORM_PURC_OPEN_ITEMS_LIST, so matching on either name also
        /// matches the other module's list.
        /// </summary>
        public const string B1FORM_SALE_OPEN_ITEMS_LIST = "152";
        public const string B1FORM_PURC_PURCHASE_ORDER = "142";
        public const string B1FORM_PURC_GOODS_RECEIPT_PO = "143";
        public const string B1FORM_PURC_GOODS_RETURNS = "182";
        public const string B1FORM_PURC_AP_DOWN_PAYMENT_REQUEST = "65309";
        public const string B1FORM_PURC_AP_DOWN_PAYMENT_INVOICE = "65301";
        public const string B1FORM_PURC_AP_INVOICE = "141";
        public const string B1FORM_PURC_AP_CREDIT_MEMO = "181";
        public const string B1FORM_PURC_AP_RESERVE_INVOICE = "60092";
        public const string B1FORM_PURC_LANDED_COSTS = "992";
        public const string B1FORM_PURC_DOCUMENT_DRAFTS_SELECTION_CRITERIA = "3001";
        public const string B1FORM_PURC_DOCUMENT_PRINTING_SELECTION_CRITERIA = "184";
        public const string B1FORM_PURC_PURCHASE_ANALYSIS_BY_VENDORS_ANNUAL = "20249";
        public const string B1FORM_PURC_OPEN_ITEMS_LIST = "152";
        public const string B1FORM_BP_BUSINESS_PARTNER_MASTER_DATA = "134";
        public const string B1FORM_BP_ACTIVITY = "651";
        /// <summary>
        /// The my-activities and activities-overview forms both hold "976", even though their menu
        /// IDs differ (10771 and 2565). Any branch keyed on one name fires for both screens.
        /// </summary>
        public const string B1FORM_BP_MY_ACTIVITIES_MANAGER = "976";
        public const string B1FORM_BP_ACTIVITIES_OVERVIEW = "976";
        public const string B1FORM_BP_INACTIVE_CUSTOMERS_SELECTION_CRITERIA = "92";
        public const string B1FORM_BP_MAIN_MENU = "169";
        public const string B1FORM_BANK_INCOMING_PAYMENTS = "170";
        public const string B1FORM_BANK_CHECK_FUND = "607";
        public const string B1FORM_BANK_CREDIT_CARD_MANAGEMENT = "437";
        public const string B1FORM_BANK_MAIN_MENU = "169";
        /// <summary>
        /// This "655" is repeated by B1FORM_BANK_PAYMENT_DRAFTS_REPORT2, matching the two menu IDs
        /// 2832 and 2831 that share the report name.
        /// </summary>
        public const string B1FORM_BANK_PAYMENT_DRAFTS_REPORT = "655";
        public const string B1FORM_BANK_DEPOSIT = "606";
        public const string B1FORM_BANK_POSTDATED_CHECK_DEPOSIT = "612";
        public const string B1FORM_BANK_POSTDATED_CREDIT_VOUCHER_DEPOSIT = "614";
        public const string B1FORM_BANK_OUTGOING_PAYMENTS = "426";
        public const string B1FORM_BANK_CHECKS_FOR_PAYMENT = "854";
        public const string B1FORM_BANK_VOIDING_CHECKS_FOR_PAYMENT = "856";
        public const string B1FORM_BANK_PAYMENT_DRAFTS_REPORT2 = "655";
        public const string B1FORM_BANK_CHECKS_FOR_PAYMENT_DRAFTS = "850";
        public const string B1FORM_BANK_PAYMENT_WIZARD = "504";
        public const string B1FORM_BANK_DEFINE_PAYMENT_RUN_DEFAULTS = "20702";
        public const string B1FORM_BANK_PROCESS_EXTERNAL_BANK_STATEMENT = "385";
        public const string B1FORM_BANK_RECONCILIATION_SELECTION_CRITERIA = "386";
        public const string B1FORM_BANK_MAIN_MENU2 = "169";
        public const string B1FORM_BANK_MANAGE_PREVIOUS_RECONCILIATIONS = "389";
        public const string B1FORM_BANK_CHECK_AND_RESTORE_FORMER_RECONCILIATIONS = "841";
        public const string B1FORM_BANK_DOCUMENT_PRINTING_SELECTION_CRITERIA = "184";
        /// <summary>
        /// Several inventory form values are only two digits, such as "20" and "40" for the serial
        /// and batch management criteria and "22" and "46" for their transaction reports. Equality
        /// is on the text, so "20" never matches "020".
        /// </summary>
        public const string B1FORM_INVE_ITEM_MASTER_DATA = "150";
        public const string B1FORM_INVE_SERIAL_NUMBERS_MANAGEMENT_SELECTION_CRITERIA = "20";
        public const string B1FORM_INVE_SERIAL_NUMBER_DETAILS = "65051";
        public const string B1FORM_INVE_BATCH_MANAGEMENT_SELECTION_CRITERIA = "40";
        public const string B1FORM_INVE_BATCH_DETAILS = "65053";
        public const string B1FORM_INVE_DEFINE_ALTERNATIVE_ITEMS = "40014";
        public const string B1FORM_INVE_DEFINE_BUSINESS_PARTNER_CATALOG_NUMBERS = "993";
        public const string B1FORM_INVE_GLOBAL_UPDATE_TO_BUSINESS_PARTNER_CATALOG_NUMBERS = "994";
        public const string B1FORM_INVE_UPDATE_STOCK_METHOD = "65023";
        public const string B1FORM_INVE_GOODS_RECEIPT = "721";
        public const string B1FORM_INVE_GOODS_ISSUE = "720";
        public const string B1FORM_INVE_STOCK_TRANSFER = "940";
        public const string B1FORM_INVE_INITIAL_QUANTITIES_INVENTORY_TRACKING_AND_STOCK_POSTING = "907";
        public const string B1FORM_INVE_CYCLE_COUNT_RECOMMENDATIONS_SELECTION_CRITERIA = "681";
        /// <summary>
        /// Most inventory form values are three digits, while a few use five-digit ranges: the
        /// serial and batch details at 65051 and 65053, stock method at 65023, alternative items at
        /// 40014 and material revaluation at 70001.
        /// </summary>
        public const string B1FORM_INVE_MATERIAL_REVALUATION = "70001";
        public const string B1FORM_INVE_PRICE_LISTS = "155";
        public const string B1FORM_INVE_DEFINE_HIERARCHIES_AND_EXPANSIONS = "640";
        public const string B1FORM_INVE_SPECIAL_PRICES_FOR_BUSINESS_PARTNERS = "668";
        public const string B1FORM_INVE_UPDATE_SPECIAL_PRICES_GLOBALLY = "339";
        public const string B1FORM_INVE_DEFINE_DISCOUNT_GROUPS = "958";
        public const string B1FORM_INVE_MAIN_MENU = "169";
        public const string B1FORM_INVE_PICK_LIST = "85";
        public const string B1FORM_INVE_ITEMS_LIST = "601";
        public const string B1FORM_INVE_LAST_PRICES_REPORT = "96";
        public const string B1FORM_INVE_INACTIVE_ITEMS_SELECTION_CRITERIA = "91";
        public const string B1FORM_INVE_ITEM_QUERY = "540";
        public const string B1FORM_INVE_INVENTORY_POSTING_LIST_BY_ITEM = "859";
        public const string B1FORM_INVE_INVENTORY_STATUS_SELECTION_CRITERIA = "689";
        public const string B1FORM_INVE_INVENTORY_IN_WAREHOUSE = "773";
        public const string B1FORM_INVE_INVENTORY_VALUATION_REPORT = "901";
        public const string B1FORM_INVE_SERIAL_NUMBER_TRANSACTIONS_REPORT_SELECTION_CRITERIA = "22";
        public const string B1FORM_INVE_BATCH_NUMBER_TRANSACTIONS_REPORT_SELECTION_CRITERIA = "46";
        public const string B1FORM_PROD_DEFINE_BILL_OF_MATERIALS = "672";
        /// <summary>
        /// The production order, receipt and issue forms use 65211, 65214 and 65213, while the
        /// older work order and bill of materials forms stay at 672–677. The MRP forms that follow
        /// continue the 652xx range with 65200, 65201 and 65215.
        /// </summary>
        public const string B1FORM_PROD_PRODUCTION_ORDER = "65211";
        public const string B1FORM_PROD_RECEIPT_FROM_PRODUCTION = "65214";
        public const string B1FORM_PROD_ISSUE_FOR_PRODUCTION = "65213";
        public const string B1FORM_PROD_WORK_ORDER = "677";
        public const string B1FORM_PROD_MAIN_MENU = "169";
        public const string B1FORM_PROD_BILL_OF_MATERIALS_REPORT_SELECTION_CRITERIA = "674";
        public const string B1FORM_PROD_OPEN_WORK_ORDERS_INSTRUCTIONS = "673";
        public const string B1FORM_MRP_DEFINE_FORECASTS = "65201";
        public const string B1FORM_MRP_MRP_WIZARD = "65200";
        public const string B1FORM_MRP_ORDER_RECOMMENDATION_REPORT_SELECTION_CRITERIA = "65215";
        /// <summary>
        /// Service and human resources forms sit in the 601xx and 602xx ranges; for example, the
        /// service call is 60110 and the employee master data 60100. The service main-menu entry in
        /// between reuses the shared "169".
        /// </summary>
        public const string B1FORM_SERV_SERVICE_CALL = "60110";
        public const string B1FORM_SERV_CUSTOMER_EQUIPMENT_CARD = "60150";
        public const string B1FORM_SERV_SERVICE_CONTRACT = "60126";
        public const string B1FORM_SERV_SOLUTIONS_KNOWLEDGE_BASE = "60120";
        public const string B1FORM_SERV_SERVICE_CALLS_REPORT_SELECTION_CRITERIA = "60130";
        public const string B1FORM_SERV_SERVICE_CALLS_BY_QUEUE = "60202";
        public const string B1FORM_SERV_RESPONSE_BY_ASSIGNEE_REPORT = "60203";
        public const string B1FORM_SERV_AVERAGE_CLOSURE_TIME_REPORT_SELECTION_CRITERIA = "60139";
        public const string B1FORM_SERV_MAIN_MENU = "169";
        public const string B1FORM_SERV_CUSTOMER_EQUIPMENT_REPORT_SELECTION_CRITERIA = "60151";
        public const string B1FORM_SERV_SERVICE_MONITOR = "60133";
        public const string B1FORM_HUMA_EMPLOYEE_MASTER_DATA = "60100";
        public const string B1FORM_HUMA_EMPLOYEE_LIST_SELECTION_CRITERIA = "60105";
        public const string B1FORM_HUMA_ABSENCE_REPORT_SELECTION_CRITERIA = "60108";
        /// <summary>
        /// The phone book form (60107) is declared after the absence report (60108), so form values
        /// here, like the menu values above, are not in declared order. Look a value up by
        /// searching the file for it rather than by position.
        /// </summary>
        public const string B1FORM_HUMA_PHONE_BOOK = "60107";
        #endregion
    }
}
