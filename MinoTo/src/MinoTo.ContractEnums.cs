/*
 * Declares the integer-coded enumerations shared across the program. They cover access rights,
 * field types, subsystem and form ids, service access bits, log and option codes, report commands,
 * special accounts, workflow states and calendar kinds. There are no methods or state: each enum
 * only binds names to integers. Many enums number their members implicitly from the previous
 * value, so inserting or moving a member there shifts the value of every member after it. Several
 * also give two names to one value.
 */
namespace MinoTo
{
    /// <summary>
    /// Implicit numbering runs VIEW_POS = 0 through PRINT_POS = 6, the same values in the same
    /// order as URAccessType (View = 0 through Print = 6).
    /// </summary>
    public enum AccessRightPos { VIEW_POS = 0, APPEND_POS, MODIFY_POS, DELETE_POS, SEARCH_POS, FILTER_POS, PRINT_POS }

    /// <summary>
    /// Implicitly numbered 0 to 2, so dbExtTime is 2.
    /// </summary>
    public enum DbExtType {
        dbExtText = 0,
        dbExtLongToText,
        dbExtTime,
    }
    /// <summary>
    /// The implicit run ends with dbFarShort = 12, after which dbFarFunc restarts explicitly at 20.
    /// Values 13 to 19 have no name, and a cast from one of them yields an unnamed DbFarType.
    /// </summary>
    public enum DbFarType
    {
        dbFarBoolean = 0,
        dbFarLong,
        dbFarDouble,
        dbFarText,
        dbFarDate,
        dbFarTime,
        dbFarMemo,
        dbFarPicture,
        dbFarSound,
        dbFarMovie,
        dbFarLongNum,
        dbFarLongToText,
        dbFarShort,
        /// <summary>
        /// The explicit 20 leaves the gap 13 to 19, so new members appended after dbFarShort can
        /// take at most 7 values before they collide with dbFarFunc.
        /// </summary>
        dbFarFunc = 20,
        dbFarFuncStr = 21,
        dbFarFuncDt = 22,
    }

    public enum MenuItemType { URMIT_NORMAL = 0, URMIT_POPUP = 1, URMIT_SEPARATOR = 2 }

    /// <summary>
    /// Values are grouped in runs (1 to 15, 100 to 104, 150 to 156, plus 1000), and no member is 0.
    /// default(SubSystems) is therefore the unnamed value 0.
    /// </summary>
    public enum SubSystems
    {
        FISCAL_SYS				= 1,
        CHECK_SYS				= 2,
        CASH_SYS				= 3,
        INVENTORY_SYS			= 4,
        SALESPURCHASE_SYS		= 5,
        COST_SYS				= 6,
        BOOTAN_SYS				= 7,
        ASSET_SYS				= 8,
        WHEATPURCHASE_SYS		= 9,
        BUDGET_SYS				= 10,
        SAHAM_SYS				= 11,
        TADAROK_SYS				= 12,
        SERVICE_SYS				= 13,
        COSTACCOUNTING_SYS		= 14,
        BROKER_SYS				= 15,
        PAYROLL_SYS				= 100,
        PERSONNEL_SYS			= 101,
        KARGOZINI_SYS			= 102,
        KHADAMATDARMANI_SYS		= 103,
        TIMESHEET_SYS           = 104,
		FOM_SYS					= 150,
        FNV_SYS                 = 151,
        POM_SYS                 = 152,
		BOM_SYS					= 153,
		BI_SYS					= 154,
		WORKFLOW_SYS			= 155,
		SALESOFFER_SYS			= 156,

		// it's used for dashboard permission, doesn't exist in US_SYSCONFIG table anyway
		DASHBOARD_SYS			= 1000
	}

    /// <summary>
    /// Members are single powers of two, skipping 16, so combined values such as Web | Android = 6
    /// can be built. The enum carries no Flags attribute, so ToString prints a combined value as a
    /// bare number.
    /// </summary>
    public enum LanlafenServiceAccesType
    {
        None = 0,
        Desktop = 1,
        Web = 2,
        Android = 4,
        Dashboard = 8,
        POMProductInfo = 32,
		Timesheet = 64,
		Import = 128,
        // Names the server code uses for the same bits.
        SeePayWeb = 1,
        ManagePayWeb = 2,
        SeeAcdWeb = 4,
        ManageAcdWeb = 8,
        /// <summary>
        /// TS_Updater takes its value from Timesheet, 64. Because names share values here,
        /// Enum.ToString on a shared value such as 1 may print either Desktop or SeePayWeb.
        /// </summary>
        TS_Updater = Timesheet
	}

    /// <summary>
    /// Codes run consecutively from 201 to 213 with no gaps, and no member is 0.
    /// </summary>
    public enum LanlafenEventLogType
    {
        ET_Login = 201,
        ET_Logout = 202,
        ET_ChangePassword = 203,
        ET_ResetPassword_SendEmail = 204,
        ET_ResetPassword_SavePass = 205,
        ET_Failure_Login = 206,
        ET_WS_Back_Up_Successful = 207,
        ET_WS_Back_Up_Failure = 208,
        ET_INTERFACE_EXCEPTION = 209,
        ET_PERSONNEL_LOGIN = 210,
        ET_PERSONNEL_LOGOUT = 211,
        ET_SESSION_RENEWALL = 212,
        ET_PERSONNEL_CHANGEPASSWORD = 213,
    }

    /// <summary>
    /// These two codes repeat the first two codes of LanlafenEventLogType, so a value logged
    /// through either enum reads the same.
    /// </summary>
    public enum EventType
    {
        ET_Login = 201,
        ET_Logout = 202,
    }

    /// <summary>
    /// Option ids run consecutively from 1 to 20. WEB_OPT_DEFAULTPRINTREPORT_MINVALUE then jumps to
    /// 1000000, far above that run.
    /// </summary>
    public enum LanlafenWebOption
    {
        WEB_OPT_WALLPAPER_IMAGE_ID = 1, // Integer
        WEB_OPT_PASSWORD_RECOVERY_ENABLE = 2,
        WEB_OPT_SMTP_USERNAME = 3,
        WEB_OPT_SMTP_PASSWORD = 4,
        WEB_OPT_SMTP_HOST = 5,
        WEB_OPT_SMTP_PORT = 6,
        WEB_OPT_PASSWORDRECOVERY_URL_GUID = 7,
        WEB_OPT_PASSWORD_CHANGE_ENABLE = 8,
        WEB_OPT_BACKGROUND_COLOR = 9,
        WEB_OPT_LOGIN_CAPTCHA_ENABLE = 10,
        WEB_OPT_WALLPAPER_IMAGE_GUID = 11,
        WEB_OPT_PROJECT_PATH = 12,
        WEB_OPT_SENDING_LOGIN_EMAIL_ENABLE = 13,
        WEB_OPT_LAST_CHART_TYPE = 14,
        WEB_OPT_SESSION_TIMEOUT = 15,
        WEB_OPT_LOGIN_TEMPLATE = 16,
        WEB_OPT_SELECTED_FONT_NAME = 17,
        WEB_OPT_DB_BACKUP_PATH = 18 ,
		WEB_OPT_ATTACHMENT_FILES_SUFFIXES = 19,
        WEB_OPT_LOGINSESSIONSIMAGEGUID = 20,
        WEB_OPT_DEFAULTPRINTREPORT_MINVALUE = 1000000,
        // Another name of the option above.
        UserTokenStore = WEB_OPT_LOGINSESSIONSIMAGEGUID,
    }

    /// <summary>
    /// Zero is AuthenticationFailure, so a default-initialized result reads as a failure. Values 8
    /// and 9 have no name.
    /// </summary>
    public enum LanlafenAuthenticationResultCode
    {
        AuthenticationFailure = 0,
        AuthenticationSuccess = 1,
        InvalidServiceAccessType = 2,
        InvalidInputParams = 3,
        DbConnectionError = 4,
        UnknownServerError = 5,
        NoAccessToAnyWorkspace = 6,
        NoPayImprestAccount = 7,
        ClientConnectivityError = 10,
        InvalidHokmType = 11,
        NotLinkedToLanlafenUser = 12,
    }

    /// <summary>
    /// Every member has an explicit value, so the declaration order and grouping do not affect the
    /// numbers. For example, OPT_BINFILEMAXSIZE is 642 even though it is declared after CurrentMenu
    /// = 748.
    /// </summary>
    public enum LanlafenOption
    {
        CurrentMenu = 748,                              // string
        OPT_BINFILEMAXSIZE = 642,                       // Integer

        // Event Calendar
        OPT_EVENTSCALENDAR_SHOWALERTS = 667,            // boolean

		// TimeSheet Import Excel Options
		OPT_TSLIMPORT_XLS_SKIPROWS = 881,
		/// <summary>
		/// The three Excel import options take the consecutive ids 881, 882 and 883.
		/// </summary>
		OPT_TSLIMPORT_XLS_ROWCOUNT = 882,
		OPT_TSLIMPORT_XLS_FIELDMAP = 883,

		// Financial Ratio Options
		OPT_FINANCIALRATIO_TOTALDECIMAL = 624,
        /// <summary>
        /// The financial ratio options take the consecutive ids 624 to 627.
        /// </summary>
        OPT_FINANCIALRATIO_COMMITSTATUS = 625,
        OPT_FINANCIALRATIO_CONSIDER_TRANS_OPENTYPE = 626,
        OPT_FINANCIALRATIO_CONSIDER_TRANS_CLOSETYPE = 627,

        // Production Order Options
        OPT_PRODUCTIONORDER_STATION = 740, // a specific station to suggest and to easily report (Boolean)

        // POM ProductInfo
		OPT_CHK_POM_CONTROL_INF_ORDER_AMOUNT = 989,
        OPT_POM_PRODUCTINFO_DISABLE_INPUT_MATERIAL = 857, // کنترل کالایی که به عنوان مواد اولیه در خط تولید دخیل می شوند
    }

    /// <summary>
    /// These values line up one for one with AccessRightPos. Create equals APPEND_POS (1) and
    /// Update equals MODIFY_POS (2).
    /// </summary>
    public enum URAccessType
    {
        View = 0,
        Create = 1,
        Update = 2,
        Delete = 3,
        Search = 4,
        Filter = 5,
        Print = 6
    }

    /// <summary>
    /// The summon kinds are implicitly numbered 0 to 4, so URST_STDBUTTON is 4.
    /// </summary>
    public enum URSummonType { URST_USERPROCEDURE = 0, URST_CONTEXTMENU, URST_INDIRECT, URST_PREOPENWINDOW, URST_STDBUTTON }
    public enum URStdButtonType { URBTN_APPEND = 0, URBTN_MODIFY, URBTN_DELETE }
    /// <summary>
    /// XBTN_NEW, XBTN_EDITE and XBTN_DELETE share the values 0, 1 and 2 with URBTN_APPEND,
    /// URBTN_MODIFY and URBTN_DELETE.
    /// </summary>
    public enum XButtonType { XBTN_NEW = 0, XBTN_EDITE, XBTN_DELETE }
    /// <summary>
    /// Implicitly numbered 0 to 5, so URVS_CTLVAL is 5.
    /// </summary>
    public enum URValueSourceType { URVS_DEFAULT = 0, URVS_COLUMNVALUE, URVS_PARAMVALUE, URVS_CONSTANT, URVS_FORMOUTVAL, URVS_CTLVAL }
    /// <summary>
    /// All 26 members are implicitly numbered from URPT_DEF = 0, which makes URPT_CURACTIVITY 25. A
    /// member inserted anywhere above it would renumber everything below it.
    /// </summary>
    public enum URParamType
    {
        URPT_DEF = 0,		    // Default

        URPT_FP,			    // Fiscal Period
        URPT_ACC,			    // Account
        URPT_CC,			    // Cost Centers
        URPT_PRJ,			    // Project
        URPT_FACC,			    // Detailed Account
        URPT_MERCH,		        // Merchandise
        URPT_CUST,			    // Customer
        URPT_BROKER,		    // Broker
        URPT_STOCK,		        // Stock
        URPT_ACCGRP,		    // Account Group
        URPT_CAB,			    // Cabinet
        URPT_STARTDATE,	    // Start Date
        URPT_ENDDATE,		    // End Date
        URPT_CURUSR,		    // Current User
        URPT_MERCHGRP,		    // Merchandiset Group
        URPT_FACCCODE,
        URPT_SABTTYPE,		    // SanadType
        URPT_NOTSABTTYPE,	    // Not SanadType
        URPT_STARTSANAD,
        URPT_ENDSANAD,
        URPT_SYSDBNAME,
        URPT_CURWS,
        URPT_CUST_SELLER,      // Customer (Product Seller)
        URPT_CUST_BUYER,       // Customer (Product Buyer )
        URPT_CURACTIVITY,		// Current Activity
    }
    /// <summary>
    /// URRP_NONE is -1, so the implicit run starts at URRP_PREOPENWINDOW = 0 and ends at
    /// URRP_PURGEBYPROC = 6. default(URRunPoint) is URRP_PREOPENWINDOW, not URRP_NONE.
    /// </summary>
    public enum URRunPoint
    { URRP_NONE = -1, URRP_PREOPENWINDOW, URRP_PRERUNQUERY, URRP_POSTRUNQUERY, URRP_POSTCLOSEWINDOW, URRP_COMMANDCALL, URRP_PURGEONTABLE, URRP_PURGEBYPROC }
    /// <summary>
    /// PVCP_COMPUTE is 0 and PVCP_PRINT is 1.
    /// </summary>
    public enum ParamValidatorCallPoint { PVCP_COMPUTE=0, PVCP_PRINT }
    /// <summary>
    /// The implicit run goes from URCT_USERREPORT = 0 to URCT_LAUNCH = 15.
    /// URCT_REFRESH_SELECTRECORD then jumps to 1000, so any new member appended after it would
    /// become 1001 rather than 16.
    /// </summary>
    public enum URCommandType
    {
        URCT_USERREPORT = 0,
        URCT_SYSTEMFORM,
        URCT_ACTIONQUERY,

        URCT_SHOWMSG,
        URCT_REFRESH,
        URCT_FEDITRECNEW,
        URCT_FEDITRECMOD,
        URCT_DELETE,
        URCT_SELECTRECORD,
        URCT_COPYTOLAST,
        URCT_IFELSE,
        URCT_SETPARAVAL,
        URCT_APPENDIX,
        URCT_COPYFROMFILE,
        URCT_PRINTREPORT,
        URCT_LAUNCH,
        URCT_REFRESH_SELECTRECORD = 1000,
    }

    // Sys Form Type -- Sys Forms
    public enum ACC_FORM {
        /// <summary>
        /// AF_NONE sits at -1, below the run of form ids. default(ACC_FORM) is 0, which is
        /// AF_FISCALPERIOD.
        /// </summary>
        AF_NONE				= -1, 

        AF_FISCALPERIOD		= 0,
        /// <summary>
        /// Every form id is explicit and the ids run without gaps from 0 to 153, so placing several
        /// members on one line changes no value.
        /// </summary>
        AF_ACCDEF			= 1,            AF_ACCMGR			= 2,		AF_ACCSPEC			= 3,
        AF_CCMGR			= 4,            AF_PRJMGR			= 5,        AF_SANAD			= 6,
        AF_ASNADMGR			= 7,            AF_ASNADSABT		= 8,        AF_ASNADBRIEF		= 9,
        AF_ASNADCTRL		= 10,           AF_JOURNAL			= 11,       AF_ACCBOOKS			= 12,
        AF_TESTBAL			= 13,           AF_TARAZNAME		= 14,       AF_SOUDZIAN			= 15,	
        AF_SYSCONFIG		= 16,           AF_BACKUP			= 17,       AF_COMPINFO			= 18,
        AF_USERMGR			= 19,           AF_GROUPMGR			= 20,       AF_COMPMGR			= 21,
        AF_CURRENCY			= 22,           AF_IMPORT			= 23,       AF_DEFTABLE			= 24,
        AF_USERBROWSER		= 25,           AF_IMPORTUSERTBL	= 26,       AF_IMPORTSYSTBL		= 27,
        AF_FACCTRIALBAL		= 28,           AF_CURRENCYOPBOOK	= 29,       AF_SPLITARTICLE		= 30,
        AF_PARAMETRICREP	= 31,           AF_COLLECTION		= 32,
        AF_ACCBALSUMMARY	= 33,
        AF_ACCBOOKDETAIL	= 34,
        AF_COMPAREACC		= 35,
        AF_PENALTY			= 36,		    AF_DIAGRAM			= 37,		AF_TRANSAPPENDIX	= 38,
        AF_TEXTIMPORT		= 39,				
        AF_REPDESIGN			= 40,
        AF_ACCREP           = 41,
        AF_ACCREPDETAIL		= 42,
        AF_DATATRANSFEREXP	= 43,
        AF_DATATRANSFERIMP= 44,
        AF_OVERFLOW= 45,
        AF_APPORTION			= 46,
        AF_TALFIGHCOMPMGR	= 47,
        AF_COSTREP			= 48,
        AF_BUDGET			= 49,
        AF_TAJMIE			= 50,
        AF_CONTACT= 51,
        AF_SA				= 52,
        AF_SYSDIAGNOSEDETAIL= 53,
        AF_GENERAL= 54,
        AF_LOAN_SETTING=55	,
        AF_LOAN_SODOORSANAD = 56,
        AF_CONTACT_GROUP = 57,

        AF_CRS_GROUPS = 58,
        AF_CRS_REPORTS = 59,
        AF_CRS_ACCESS = 60,
        AF_CRS_PARAMS = 61,

        AF_FACCMGR = 62,

        AF_FPACCESS = 63,
        AF_RASCHK = 64,
        AF_PRJAPPENDIX = 65,
        AF_CARTABLE = 66,

        AF_SAVEDCOSTACCS= 67,

        AF_FILEPROPERTIES = 68,
        AF_FIELDPROPERTIES= 69,
        AF_READFILE= 70,

        AF_SYSARTICLE_CONTROLREP= 71,
        AF_FACCBOOKDETAIL= 72,
        AF_COMPACCTURNOVER	= 73,

        AF_CUR_REVERSE_ARTICLES_DEFINEDB		= 74,
        AF_CUR_REVERSE_ARTICLES_SPECIALACCS				= 75,
        AF_CUR_REVERSE_ARTICLES_DEFINEACCS				= 76,
        AF_CUR_TASEER_SANAD				= 77,
        AF_REPDESC				= 78,

        AF_TPRREPMANAGE = 79,
        AF_TPRSELENTITY =80,
        AF_TPRGROUPBY=81,
        AF_TPRCATEGORY=82,
        AF_TPRDESIGNSUMMARY=83,
        AF_OBJECTAPPENDIX=84,
        AF_OVERFLOW_DETAILED=85,
        AF_CONTACT_GROUP_ACCESS=86,
        AF_SMS_PREVIEW=87,
        AF_SMS_PROVIDER=88,
        AF_SENDEMAIL=89,
        AF_EMAILCONFIG=90,
        AF_REGISTERED_PLUGIN=91,
        AF_RUN_PLUGIN_COMMAND=92,

        AF_TPRENTITYDESIGNER=93,
        AF_EMAIL_PREVIEW=94,

        AF_TAXSECONDARYTYPE=95,

        AF_EMAIL_ADDRESS_BOOK=96,

        AF_QUICKFILTERS=97,

        AF_ANALYTICBAL=98,

        /// <summary>
        /// The trailing names on these lines label table names as written. A suffix such as -1 is
        /// part of the label text, not an offset applied to the value.
        /// </summary>
        AF_TPRUSERENTITIES = 99,                   // FS_REPENTITIES
        AF_TPRUSERENTITIYFIELDS = 100,             // FS_REPENTITIESDT
        AF_TPRUSERENTITIYFIELDRELDETAILES = 101,   // FS_REPENTITIESDT-1
        AF_TPRUSERVIEWS = 102,                    // FS_REPVIEWDT
        AF_TPRUSERVIEWFIELDS = 103,               // FS_REPVIEWDT-1
        AF_TPRUSERLOOKUPS = 104,                  // FS_REPLOOKUP
        AF_TPRUSERLOOKUPITEMS = 105,              // FS_REPLOOKUPDT

		AF_SANAREPORT=106,
		AF_URUSERREPORTS = 107,
		AF_URUSERREPORTPARAMS = 108,
		AF_URUSERREPORTLOOKUPS = 109,
		AF_URUSERREPORTLOOKUPITEMS = 110,
		AF_URUSERPROCS = 111,
		AF_URUSERPROCFIELDS = 112,
		AF_URSEARCHTYPES = 113,
		AF_URGROUPS = 114,
		AF_URREPCOMMANDS = 115,
		AF_URCMDARGUMENTS = 116,
		AF_URRUNUSERREPORTS = 117,

        AF_PROPERTY = 118,
        AF_COMMANDQUERYREP = 119,
        AF_TRIGGERPLUGINS = 120,
        AF_SANAMAPCODE = 121,
        AF_BINAPPENDIXES = 122,
		AF_SANAPROTOCOL = 123,
		AF_URPROCPREREQS = 124,
        AF_URREPORTACTIONQUERIES = 125,
        AF_URACTIONQUERYPARAMS = 126,
        AF_URDBCONNECTIONS = 127,
        AF_USERDOMAINMAPPING = 128,

        AF_URCOLUMNSTATCONTROLS = 129,
        AF_UROBJEDITORS = 130,
        AF_UROBJEDITORCTLS = 131,
        AF_RUNEMACRO = 132,
        AF_URMENUS = 133,
        AF_URMENUITEMS = 134,
        AF_UROBJEDITORVALIDATORS = 135,
        AF_UROBJEDITORVALIDATORPARAMS = 136,
        AF_TRANSIMPORTSESSIONS = 137,
        AF_TRANSIMPORTSESSIONITEMS = 138,
        AF_IMPORTEDTRANSACTIONS = 139,
		AF_URCOLUMNSTATCONTROLPARAMS = 140,
		AF_URUSERREPORTSSYSINFO = 141,
		AF_URUSERMENUSSYSINFO = 142,
		AF_URBOOKS = 143,
		AF_URBOOKREPORTS = 144,
		AF_URVALUEPROVIDERS = 145,
		AF_URPRINTREPORTS = 146,
        AF_FORM_EVENT_VIEWER = 147,
        AF_GROUPED_REPORT = 148,
        AF_ARTICLE_DESC_PATTERN = 149,
        AF_AGING_REP = 150,
        AF_TEXTPATTERNS = 151,
        AF_TEXTPATTERNFUNCTIONS = 152,
		AF_URMATRIXCOLUMNS = 153
	}

    /// <summary>
    /// TABLE is 0, RELATION 1 and QUERY 2.
    /// </summary>
    public enum LanlafenObjectType { TABLE=0,  RELATION, QUERY }
    /// <summary>
    /// The values are explicit and not in ascending order, and no member is 0.
    /// default(LanlafenColumnFormatType) is therefore unnamed.
    /// </summary>
    public enum LanlafenColumnFormatType {
        RO_CELL = 1,
        VIEWTIME_CELL = 2,
        VIEWDECAMOUNT_CELL = 193,
        VIEWFLOAT_CELL = 97,
        VIEWAMOUNT_CELL = 225
    }
    /// <summary>
    /// Implicitly numbered 0 to 2.
    /// </summary>
    public enum LanlafenFieldType
    {
        DefaultType=0,
        DateOrNumCharType,
        TimeType
    }
    /// <summary>
    /// The values are 1, 2 and 11 with no zero member, so default(TLSControlType) is unnamed.
    /// </summary>
    public enum TLSControlType { Label = 1, EditControl = 2, Button = 11}

    /// <summary>
    /// SPACC_NONE is -1 and the implicit run starts from SPACC_EFTETAHIE = 1. Zero has no name and
    /// is what default(SP_ACC_ID) yields.
    /// </summary>
    public enum SP_ACC_ID {
        SPACC_NONE					=-1,
        SPACC_EFTETAHIE				=1,
        SPACC_EKHTETAMIE			,
        SPACC_SOOD_ZIAN				,
        SPACC_SANDOOGH				,
        SPACC_BANK					,
        SPACC_ASNAD_DARYAFTANI		,
        SPACC_ASNAD_PARDAKHTANI		,
        SPACC_MOJOODI_KALA			,
        SPACC_AMALKARD				,
        SPACC_ZAKHIREMOTALEBAT		,
        SPACC_HAZINE_KHARID			,
        SPACC_JARI_ASHKHAS			,
        SPACC_SALES_DISCOUNT		,
        SPACC_SALES_RETURN			,
        SPACC_PURCHASE_DISCOUNT		,
        SPACC_PURCHASE_RETURN		,
        SPACC_SALES_COST			,
        SPACC_UNREG_CUSTOMER	    ,
        SPACC_HKH_PARDAKHTANI       ,
        SPACC_KALA_NIMESAKHT        ,
        SPACC_CTRL_LABOR            ,
        SPACC_CTRL_OVERHEAD         ,
        SPACC_VAR_MATERIAL_RATE     ,
        SPACC_VAR_MATERIAL_USAGE    ,
        SPACC_VAR_LABOR             ,
        SPACC_VAR_OVERHEAD          ,
        SPACC_ASSET                 ,
        SPACC_ASSET_INCOME          ,
        SPACC_ASSET_TRANS           ,
        SPACC_ASNAD_DARJARAYAN      ,
        SPACC_BEDEHKARAN            ,
        SPACC_BESTANKARAN           ,
        SPACC_SZ_ANBASHTE           ,

        /// <summary>
        /// Blank lines do not restart implicit numbering. SPACC_ASSET_GAIN continues at 34 after
        /// SPACC_SZ_ANBASHTE = 33, and SPACC_TANKHAH ends the run at 40.
        /// </summary>
        SPACC_ASSET_GAIN			,
        SPACC_ASSET_LOSS			,

        SPACC_TAX					,
        SPACC_AVAREZ				,
        SPACC_TAX_DARYAFTANI		,
        SPACC_AVAREZ_DARYAFTANI		,
        SPACC_TANKHAH
    }

    /// <summary>
    /// Implicitly numbered 0 to 4, so ReportChart is the default and FRatioGauge is 4.
    /// </summary>
    public enum WDWidgetType
    {
		ReportChart,
		AccChart,
		MerchChart,
        FRatioChart,
        FRatioGauge
    }

    /// <summary>
    /// ECSEC_FORMBASED is 0 and ECSEC_ACCESSBASED is 1.
    /// </summary>
    public enum EventsCalendarSourceSecurityType
    {
        ECSEC_FORMBASED,
        ECSEC_ACCESSBASED
    }

    /// <summary>
    /// FRRC_NONE is 0 and the colors follow from 1, ending with FRRC_WHITE = 16.
    /// </summary>
    public enum FRRangeColor {
        FRRC_NONE = 0,
        FRRC_YELLOW = 1,
        FRRC_RED,
        FRRC_GREEN,
        FRRC_BLUE,
        FRRC_BROWN,
        FRRC_CYAN,
        FRRC_DARKBLUE,
        FRRC_DARKGREEN,
        FRRC_DARKPINK,
        FRRC_OLIVE,
        FRRC_PINK,
        FRRC_SOFTGREEN,
        FRRC_LIGHTGRAY,
        FRRC_DARKGRAY,
        FRRC_BLACK,
        FRRC_WHITE
    }

    /// <summary>
    /// The entity kinds run from 0 to 10, and the user-report kinds sit apart at 100 and 101.
    /// default(FRDrillDownBaseType) is FRDD_ACCOUNT, not FRDD_NONE.
    /// </summary>
    public enum FRDrillDownBaseType {
        FRDD_NONE       = -1,
        FRDD_ACCOUNT    = 0,
        FRDD_DETAILACC  = 1,
        FRDD_COSTCENTER = 2,
        FRDD_PROJECT    = 3,
        FRDD_CURRENCY   = 4,
        FRDD_MERCHANDISE = 5,
        FRDD_STOCK = 6,
        FRDD_CABINET = 7,
        FRDD_CUSTOMER = 8,
        FRDD_BROKER = 9,
        FRDD_USER = 10,
        FRDD_URSEARCH   = 100,
        FRDD_URLOOKUP   = 101
    };

    /// <summary>
    /// UR_QUICKPRINT is 0, UR_NORMPRINT 1 and UR_CRYSTAL 2.
    /// </summary>
    public enum URPrintType
    {
        UR_QUICKPRINT = 0,
        UR_NORMPRINT = 1,
        UR_CRYSTAL = 2,
    }

    /// <summary>
    /// TotalBalance is 0 and CurrentBalance is 3.
    /// </summary>
    public enum AccFuncType { TotalBalance=0, Debit, Credit, CurrentBalance}
    /// <summary>
    /// Account is 0 and Project is 3.
    /// </summary>
    public enum AccVectorPart { Account=0, DetailAccount, CostCenter, Project}

    /// <summary>
    /// FNCALL_NONE is -1, so the implicit run starts at FNCALL_SUM = 0. default(CalAggFuncCallType)
    /// is FNCALL_SUM.
    /// </summary>
    public enum CalAggFuncCallType
    {
        FNCALL_NONE=-1,
        FNCALL_SUM,
        FNCALL_COUNT,
        FNCALL_PLAIN,
    }
    /// <summary>
    /// CCT_MILDAI is 0, CCT_SHAMSI 1, CCT_GHAMARI 2 and CCT_ONETIME 3.
    /// </summary>
    public enum CalCalendarType
    {
        CCT_MILDAI = 0, // Gregorian
        CCT_SHAMSI, // Persian (Hejri shamsi)
        CCT_GHAMARI, // Arabic Hejri
        CCT_ONETIME
    }

    /// <summary>
    /// With no explicit values, Daily is 0 and Seasonal is 3.
    /// </summary>
    public enum ChartDateGroupingMethod
    {
        Daily,
        Weekly,
        Monthly,
        Seasonal
    }

    /// <summary>
    /// SysForm is 0 and KPI is 3.
    /// </summary>
    public enum WFAttachmentType
    {
        SysForm = 0,
        UserReport = 1,
        RecordList = 2,
        KPI = 3
    }

    /// <summary>
    /// The two negative states sit below IsNew = 0, so default(WFWorkItemStatus) is IsNew.
    /// </summary>
    public enum WFWorkItemStatus
    {
        Archived = -2,
        Draft = -1,
        IsNew = 0,
        Read = 1,
    }

    /// <summary>
    /// Implicitly numbered from IsNewOrNewOp = 0 to All = 8. For example, NoOpByMe is 4 and NoOp is
    /// 6.
    /// </summary>
    public enum WFInboxQueryStatusType
    {
        IsNewOrNewOp = 0,
        IsNew,
        IsNewOp,
        Old,
        // my activities
        NoOpByMe,
        OpByMe,

        // total activities
        NoOp,
        Op,

        All,
    }

    /// <summary>
    /// These values match the inbox codes of the same meaning. IsNewOp is 2 in both enums, NoNewOp
    /// is 6 like WFInboxQueryStatusType.NoOp, and All is 8 in both.
    /// </summary>
    public enum WFOutboxQueryStatusType
    {
        IsNewOp = 2,
        NoNewOp = 6,
        All = 8,
    }

    /// <summary>
    /// Low is 0 and High is 2.
    /// </summary>
    public enum ActivityPriority
    {
        Low,
        Normal,
        High
    }

    /// <summary>
    /// None is 0 and Manual is 2.
    /// </summary>
    public enum ActivityRefType
    {
        None,
        Normal,
        Manual
    }

    /// <summary>
    /// Self is -1, so Direct is 0 and is the default value.
    /// </summary>
    public enum ActivityRcvType
    {
        Self = -1, 
        Direct = 0,
        CC = 1,
        BCC = 2
    }

    /// <summary>
    /// All is declared last but is -1. Open, RecentlyClosed and Closed keep the implicit values 0,
    /// 1 and 2.
    /// </summary>
    public enum PayImprestStatus
    {
        Open,
        RecentlyClosed,
        Closed,
        All=-1
    }

    /// <summary>
    /// Open is 0, Closed 1 and All -1.
    /// </summary>
    public enum POMProductInfoStatus
    {
        Open,
        Closed,
        All=-1
    }

    /// <summary>
    /// Normal is another name for Monthly (0), which sits alongside Daily = 1 and Delayed = 2.
    /// </summary>
    public enum PayStubType
    {
        Monthly,
        Daily,
        Delayed,
        Normal = Monthly
    }

    /// <summary>
    /// Access is another name for Accounting (0), and Payroll is 1.
    /// </summary>
    public enum WorkspaceType
    {
        Accounting, 
        Payroll,
        Access = Accounting
    }

    /// <summary>
    /// The only member, Hoghough, is 1, so default(PayHokmType) is the unnamed value 0.
    /// </summary>
    public enum PayHokmType
    {
        Hoghough = 1
    }

    /// <summary>
    /// PAY_DATE_YEAR is 0 and PAY_DATE_MONTH is 1.
    /// </summary>
    public enum PAY_DATE_TYPE
    {
        PAY_DATE_YEAR,
        PAY_DATE_MONTH
    }
}
