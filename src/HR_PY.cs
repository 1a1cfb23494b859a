/*
 * Holds the state for one payroll calculation: who runs it and in which landscape, the web
 * session, the retro-run flags, the lists of loaded configuration, the wage type code slots and a
 * few code defaults. A caller either passes landscape and user to the two-argument constructor or
 * lets the parameterless one read them from the current web session. Both constructors switch the
 * current thread to en-US culture. DisposeData clears and then nulls the configuration lists, so
 * it must come last: any later use of those lists fails.
 */
#region 

using System.Collections.Generic;
using System.Data.Common;
using System.Threading;

using System.Web;
using System.Web.SessionState;
using System.Security.Cryptography;

using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.SqlServer;
using System.Data.Entity.Core.EntityClient;

using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;

using log4net;

#endregion

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Backing fields for the underscore-prefixed properties below, which only pass values
        /// through with no checks or conversion.
        /// </summary>
        string landscapeValue, userIdValue, forceRetroMonthValue, forceRetroYearValue;
        HttpSessionState sessionValue;
        bool sessionAuthenticatedValue, forceRetroValue;

        public string _landscape
        {
            get { return landscapeValue; }
            set { landscapeValue = value; }
        }

        public string _userId
        {
            get { return userIdValue; }
            set { userIdValue = value; }
        }

        public HttpSessionState _session
        {
            get { return sessionValue; }
            set { sessionValue = value; }
        }

        public bool _sessionAuthenticated
        {
            get { return sessionAuthenticatedValue; }
            set { sessionAuthenticatedValue = value; }
        }

        /// <summary>
        /// Read-only view of _sessionAuthenticated. Code that needs to change the flag must set
        /// _sessionAuthenticated.
        /// </summary>
        public bool sessionAuthenticated
        {
            get { return _sessionAuthenticated; }
        }

        /// <summary>
        /// Retro flag, with month and year kept as raw strings. Nothing here parses or validates
        /// them.
        /// </summary>
        public bool _forceRetro
        {
            get { return forceRetroValue; }
            set { forceRetroValue = value; }
        }

        public string _forceRetroMonth
        {
            get { return forceRetroMonthValue; }
            set { forceRetroMonthValue = value; }
        }

        public string _forceRetroYear
        {
            get { return forceRetroYearValue; }
            set { forceRetroYearValue = value; }
        }

        /// <summary>
        /// Private map from string keys to untyped values. DisposeData neither clears nor nulls it.
        /// </summary>
        Dictionary<string, object> variablePayroll = new Dictionary<string, object>();

        /// <summary>
        /// Every list starts empty rather than null, so reading before loading gives zero items.
        /// After DisposeData, the lists it handles are null instead.
        /// </summary>
        public List<hr_cu0300> wageTypesConf = new List<hr_cu0300>();
        public List<hr_cu0301> taxBracketConf = new List<hr_cu0301>();
        public List<hr_cu0301_01> taxBracketPesangonConf = new List<hr_cu0301_01>();
        public List<hr_cu0302> ptkpConf = new List<hr_cu0302>();
        public List<hr_cu0303> payConstValConf = new List<hr_cu0303>();
        public List<hr_cu0304> payScaleConstValConf = new List<hr_cu0304>();
        public List<hr_cu0305> cumulationConf = new List<hr_cu0305>();
        /// <summary>
        /// DisposeData does not reset the employee type, movement reason, overtime, absence,
        /// hr_tr0301_new_ and hr_tr0301_cum_new_ lists. Their contents outlive that call.
        /// </summary>
        public List<base_cust_ref_emp_type> empType = new List<base_cust_ref_emp_type>();
        public List<base_cust_ref_mov_reason> movementReason = new List<base_cust_ref_mov_reason>();
        public List<base_cust_parameter> SystemParamConf = new List<base_cust_parameter>();
        public List<hr_tm_day_type> dayTypeConf = new List<hr_tm_day_type>();
        public List<hr_tm_public_holiday> pubHolidayConf = new List<hr_tm_public_holiday>();
        public List<hr_tm_workschedule_calender> wsCalConf = new List<hr_tm_workschedule_calender>();
        public List<base_cust_ref_overtimebracket> overtimeBracketConf = new List<base_cust_ref_overtimebracket>();
        public List<hr_md_emp_md0016> overtimeData = new List<hr_md_emp_md0016>();
        public List<hr_md_emp_md0018> absenceData = new List<hr_md_emp_md0018>();
        public List<base_cust_ref_jamsostek_pension> jamsPensConf = new List<base_cust_ref_jamsostek_pension>();
        public List<hr_cust_bnft_loantype> loanTypeConf = new List<hr_cust_bnft_loantype>();
        public List<hr_tr_payroll_period> _payroll_date_list = new List<hr_tr_payroll_period>();
        public List<base_cust_ref_currency> currency = new List<base_cust_ref_currency>();
        public List<base_cust_ref_currency_convert_type> currency_convert_types = new List<base_cust_ref_currency_convert_type>();
        public List<hr_tr0301_new> hr_tr0301_new_ = new List<hr_tr0301_new>();
        public List<hr_tr0301_cum_new> hr_tr0301_cum_new_ = new List<hr_tr0301_cum_new>();

        /// <summary>
        /// Codes are kept as zero-padded strings ("04", "01"). Compare them as strings, because a
        /// numeric conversion would drop the leading zero.
        /// </summary>
        public string employee_status_code_termination = "04";
        /// <summary>
        /// Tax status of the employee being run, set by the payroll run from the basic pay.
        /// </summary>
        public string employee_tax_status = "";
        /// <summary>
        /// Flag string, kept exactly as written. Any matching against it depends on case and
        /// spelling.
        /// </summary>
        public string workDayFlag = "WORK";
        public string move_type_code_hiring = "01";
        /// <summary>
        /// Rounding settings for tax default to an empty direction and 0 decimals until something
        /// assigns them.
        /// </summary>
        public string HR_PY_TAX_ROUNDING_DIRECTION = "";
        public int HR_PY_TAX_ROUNDING_DECIMAL = 0;

        /// <summary>
        /// Wage type code slots. Each is public, mutable and starts empty, and other members of the
        /// class fill them.
        /// </summary>
        public string regGrossWTCode = "";
        public string regNetWTCode = "";
        public string irregGrossWTCode = "";
        public string irregNetWTCode = "";
        public string totGrossInWTCode = "";
        public string totInWTCode = "";
        public string nonTaxableIncomeWTCode = "";
        public string taxAllowanceIrregularForce = "";

        public string regGrossInWTCode = "";
        public string irregGrossInWTCode = "";
        public string regTaxInWTCode = "";
        public string irregTaxInWTCode = "";
        public string biayaJabRegWTCode = "";
        public string biayaJabIrregWTCode = "";
        public string ptkpWTCode = "";
        public string annualRegInWTCode = "";
        public string annualGrossInWTCode = "";
        public string prevAwalTahunRegInWTCode = "";
        public string prevAwalTahunIrregInWTCode = "";
        public string prevRegInWTCode = "";
        public string prevIrregInWTCode = "";
        public string annualTaxInTotWTCode = "";
        public string annualTaxInRegWTCode = "";

        public string prevAwalTahunRegTaxWTCode = "";
        public string prevAwalTahunIrregTaxWTCode = "";
        public string prevRegTaxWTCode = "";
        public string prevIrregTaxWTCode = "";
        public string annualTotTaxWTCode = "";
        public string annualRegTaxWTCode = "";

        public string monthIrregTaxCode = "";
        public string monthRegTaxCode = "";
        public string monthTaxCode = "";

        public string netInWTCode = "";
        public string othDeductWTCode = "";
        public string thpWTCode = "";

        public string loanBalanceAccumWTCode = "";
        public string loanPaymentAccumWTCode = "";
        public string loanRepaymentInterestAccumWTCode = "";
        public string loanRepaymentPrincipalAccumWTCode = "";
        public string loanSpecialRepaymentAccumWTCode = "";

        public string payrollLoanBalanceAktif = "";
        public string payrollLoanRepayInterestAktif = "";
        public string payrollLoanRepayPrincipalAktif = "";
        public string payrollLoanPaymentAktif = "";
        public string payrollLoanSpecialRepayAktif = "";

        public string taxAllowancePesangonWTCode = "";
        public string taxPesangonWTCode = "";
        public string thrWTCode = "";

        /// <summary>
        /// Public and initialised empty. DisposeData neither clears nor nulls it.
        /// </summary>
        public List<WTCache> WTCacheList = new List<WTCache>();

        public HR_PY(string landscape, string userId)
        {
            // Sets the culture for the whole current thread, not just this object. Number and date
            // formatting and parsing use it afterwards, so a decimal 1234.5 formats as "1234.5"
            // and the string "1,5" parses as 15, not 1.5. Code that later runs on the same thread
            // inherits this setting.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            _landscape = landscape;
            _userId = userId;
        }

        public HR_PY()
        {
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            // With no session available, the object keeps its defaults: user and landscape stay
            // null and _sessionAuthenticated stays false. The caller must then set them through
            // the properties.
            if (WebState.SessionVars != null)
            {
                _session = WebState.SessionVars;

                // Each key is checked for null before ToString, so a session lacking a key leaves
                // that field unset instead of throwing.
                if (WebState.SessionVars["userID"] != null) _userId = WebState.SessionVars["userID"].ToString();
                if (WebState.SessionVars["landscape"] != null) _landscape = WebState.SessionVars["landscape"].ToString();
                // Authentication depends only on a non-empty userID. A missing landscape does not
                // stop the object from counting as authenticated.
                if (_userId != "" && _userId != null)
                    _sessionAuthenticated = true;
            }
        }

        /// <summary>
        /// The lists are cleared before being nulled. Clearing empties the list objects themselves,
        /// which also affects any other reference to them. A second call throws, because Clear then
        /// runs on null.
        /// </summary>
        public void DisposeData()
        {
            wageTypesConf.Clear();
            taxBracketConf.Clear();
            taxBracketPesangonConf.Clear();
            ptkpConf.Clear();
            payConstValConf.Clear();
            payScaleConstValConf.Clear();
            cumulationConf.Clear();
            dayTypeConf.Clear();
            pubHolidayConf.Clear();
            wsCalConf.Clear();
            overtimeBracketConf.Clear();
            jamsPensConf.Clear();
            loanTypeConf.Clear();
            PayrollParamConf.Clear();
            SystemParamConf.Clear();
            currency.Clear();
            currency_convert_types.Clear();
            _payroll_date_list.Clear();

            // Nulling drops the lists for garbage collection. Members that iterate them afterwards
            // throw NullReferenceException, so reuse needs fresh lists assigned first.
            wageTypesConf = null;
            taxBracketConf = null;
            taxBracketPesangonConf = null;
            ptkpConf = null;
            payConstValConf = null;
            payScaleConstValConf = null;
            cumulationConf = null;
            dayTypeConf = null;
            pubHolidayConf = null;
            wsCalConf = null;
            overtimeBracketConf = null;
            jamsPensConf = null;
            loanTypeConf = null;
            PayrollParamConf = null;
            SystemParamConf = null;
            currency = null;
            currency_convert_types = null;
            _payroll_date_list = null;
        }
    }
}
