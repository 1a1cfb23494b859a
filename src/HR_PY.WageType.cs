/*
 * Plain data holders nested inside HR_PY for the payroll calculation: wage type lines, a cache
 * entry grouping wage types under an identifier, one employee's per-run payroll state, overtime
 * descriptors, capped amounts, a set of numbered decimal totals and small run-status records.
 * WageType is the central unit. It can be built empty or from a hr_cu0300 configuration row, and
 * PayrollDataUser and WTCache hold lists of it. None of these types run any logic beyond copying
 * constructor input and clearing references in Dispose, so any ordering or validation lives in the
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Web.Caching;

using log4net;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.Core.DataAccess;
using System.ComponentModel;
using Microsoft.SqlServer.Server;
using System.Xml.Serialization;
using System.Data.Entity;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
	public partial class HR_PY
    {
        #region paycalculation
        public partial class WageTypeDecrypt{
			/// <summary>
			/// Carries the same currency, flag and configuration trio as WageType but no code,
			/// amounts or dates. Nothing here links the two types, so values have to be copied
			/// across explicitly.
			/// </summary>
			private string _curr;
            private string _flag;
            private hr_cu0300 _config;

            public string Curr { get => _curr; set => _curr = value; }
            public string Flag { get => _flag; set => _flag = value; }
            public hr_cu0300 Configuration { get => _config; set => _config = value; }
        }

        /// <summary>
        /// Pairs a wage type identifier with its list of wage types. It is marked serializable, as
        /// is WageType, the element type of its list.
        /// </summary>
        [Serializable]
        public class WTCache : IDisposable
        {
            private String _vwt_id;
            private List<WageType> _vwtList;

            public string wt_id { get => _vwt_id; set => _vwt_id = value; }
            public List<WageType> wtList { get => _vwtList; set => _vwtList = value; }

            public void Dispose()
            {
                // Dispose only drops the list reference, keeping wt_id and leaving the WageType
                // objects themselves undisposed. Reading wtList afterwards gives null, not an
                // empty list.
                this.wtList = null;
            }
        }

        [Serializable]
        public class WageType:IDisposable
		{
			#region "Member Variabel"
			private int _sequence;
			/// <summary>
			/// Start and end dates stay strings exactly as copied from the configuration row, so
			/// any comparison on them is textual unless callers parse them first.
			/// </summary>
			private string _startDate;
			private string _endDate;
			private string _code;
			private string _description;
			private decimal _number;
			private decimal _rate;
			private decimal _amount;
			private string _curr;
            private string _flag;
            private hr_cu0300 _config;
            #endregion

            #region "Method"
            public int Sequence { get => _sequence; set => _sequence = value; }
			public string StartDate { get => _startDate; set => _startDate = value; }
			public string EndDate { get => _endDate; set => _endDate = value; }
			public string Code { get => _code; set => _code = value; }
			public string Description { get => _description; set => _description = value; }
			public decimal Number { get => _number; set => _number = value; }
			public decimal Rate { get => _rate; set => _rate = value; }
			public decimal Amount { get => _amount; set => _amount = value; }
			public string Curr { get => _curr; set => _curr = value; }
			public string Flag { get => _flag; set => _flag = value; }
			public hr_cu0300 Configuration { get => _config; set => _config = value; }

			#endregion

			/// <summary>
			/// Leaves Number at 0 and every string null, unlike the configuration constructor,
			/// which sets Number to 1 and Flag to at least "". Object initialisers and serializers
			/// that need a parameterless constructor use this one.
			/// </summary>
			public WageType() { }

			/// <summary>
			/// A wage type fresh from its configuration row: its code, description and validity,
			/// one unit and no amount yet.
			/// </summary>
			public WageType(hr_cu0300 conf)
			{
				// Every member of conf is read without a check, so a null conf throws
				// NullReferenceException here.
				Code = conf.code; Description = conf.description; StartDate = conf.start_date; EndDate = conf.end_date;
				// Flag keeps only the first character of valuation: a valuation of "ABC" gives
				// "A", and null or empty gives "" rather than null. Rate, Amount and Curr stay at
				// their defaults until a calculation fills them in.
				Number = 1; Flag = string.IsNullOrEmpty(conf.valuation) ? "" : conf.valuation.Substring(0, 1); Configuration = conf;
			}

			/// <summary>
			/// This is empty, so disposing a WageType releases nothing, and the object remains
			/// fully usable afterwards.
			/// </summary>
			public void Dispose()
            {
				
            }
		}

		[Serializable]
		public class PayrollDataUser:IDisposable
        {
			#region data member

			/// <summary>
			/// These fields hold one employee's state for a payroll run: identity and period
			/// strings, plus the lists of wage types, logs, header, monthly and cumulative rows and
			/// capped amounts gathered for that run.
			/// </summary>
			private string _empID;
			private string _empName;
			private string _payGroup;
			private string _empType;
			private string _empSubType;
			private string _periodRun;
			private string _periodType;

			private List<PayrollLog> _logList;
			private List<WageType> _wtData;
			private List<WageType> _wtDataDeltaRetro;
			private List<hr_tr0302> _payLogDataIndividu;
			private List<hr_tr0300_new> _payHeaderData;
			private List<hr_tr0301_new> _monthlyPayroll;
			private List<hr_tr0301_cum_new> _cumPayroll;
			private List<BPJSCap> _bpjsCapAmount;
		#endregion

			#region method

			public string EmpID { get => _empID; set => _empID = value; }
			public string EmpName { get => _empName; set => _empName = value; }
			public string PayGroup { get => _payGroup; set => _payGroup = value; }
			public string EmpType { get => _empType; set => _empType = value; }
			public string EmpSubType { get => _empSubType; set => _empSubType = value; }
			public string PeriodRun { get => _periodRun; set => _periodRun = value; }
			public string PeriodType { get => _periodType; set => _periodType = value; }

			public List<PayrollLog> LogList { get => _logList; set => _logList = value; }
			public List<WageType> WTData { get => _wtData; set => _wtData = value; }
			public List<WageType> WTDeltaRetro { get => _wtDataDeltaRetro; set => _wtDataDeltaRetro = value; }
			public List<hr_tr0302> IndividuPayLog { get => _payLogDataIndividu; set => _payLogDataIndividu = value; }
			public List<hr_tr0300_new> payHeaderData { get => _payHeaderData; set => _payHeaderData = value; }
			public List<hr_tr0301_new> monthlyPayroll { get => _monthlyPayroll; set => _monthlyPayroll = value; }
			public List<hr_tr0301_cum_new> cumPayroll { get => _cumPayroll; set => _cumPayroll = value; }
			public List<BPJSCap> BPJSCap { get => _bpjsCapAmount; set => _bpjsCapAmount = value; }

            public void Dispose()
            {
				// Dispose nulls every list reference but keeps the identity and period strings.
				// After it, the object still names the employee, but each list must be
				// null-checked before use.
				LogList = null;
				WTData = null;
				WTDeltaRetro = null;
				IndividuPayLog = null;
				payHeaderData = null;
				monthlyPayroll = null;
				cumPayroll = null;
				this.BPJSCap = null;
			}

            #endregion
        }

        public class PersonalOvertime 
		{
			#region private member
			/// <summary>
			/// Tags one hr_md_emp_md0016 overtime record with wstype and daytype strings. No
			/// parsing or validation happens here.
			/// </summary>
			private String _wstype;
			private string _daytype;
			private hr_md_emp_md0016 _overtime_data;
			#endregion

			#region property
			public string wstype { get => _wstype; set => _wstype = value; }
			public string daytype { get => _daytype; set => _daytype = value; }
			public hr_md_emp_md0016 overtime_data { get => _overtime_data; set => _overtime_data = value; }
			#endregion
		}

		public class PersonalOvertimeCombine
		{
			#region private member
			private String _wstype;
			private string _daytype;
			/// <summary>
			/// Two time windows, A and B, each with a start, an end and a day-before flag, sit
			/// within one start_date to end_date span. Every value is a string and nothing here
			/// checks that the windows are ordered or non-overlapping.
			/// </summary>
			private string _start_date;
			private string _end_date;
			private string _time_start_A;
			private string _time_end_A;
			private string _time_start_B;
			private string _time_end_B;
			private string _day_before_flag_A;
			private string _day_before_flag_B;

			#endregion

			#region property
			public string wstype { get => _wstype; set => _wstype = value; }
			public string daytype { get => _daytype; set => _daytype = value; }
			public string start_date { get => _start_date; set => _start_date = value; }
			public string end_date { get => _end_date; set => _end_date = value; }
			public string time_start_A { get => _time_start_A; set => _time_start_A = value; }
			public string time_end_A { get => _time_end_A; set => _time_end_A = value; }
			public string time_start_B { get => _time_start_B; set => _time_start_B = value; }
			public string time_end_B { get => _time_end_B; set => _time_end_B = value; }
			public string day_before_flag_A { get => _day_before_flag_A; set => _day_before_flag_A = value; }
			public string day_before_flag_B { get => _day_before_flag_B; set => _day_before_flag_B = value; }
			#endregion

		}

		public class BPJSCap
		{
			private String _wt_code;
			/// <summary>
			/// amount is nullable, so a BPJSCap with no amount differs from one whose amount is 0.
			/// Callers must handle null before doing any arithmetic.
			/// </summary>
			private decimal? _amount;

			public string wt_code { get => _wt_code; set => _wt_code = value; }
			public decimal? amount { get => _amount; set => _amount = value; }
		}

        public class eSPT
        {
			#region private member
			/// <summary>
			/// Each decimal starts at 0, so an ID never assigned reads the same as a real zero.
			/// Only the declared numbers exist: there is no ID7, ID9, ID13 or ID14.
			/// </summary>
			private String _employee_id;
			private decimal _ID1;
			private decimal _ID2;
			private decimal _ID3;
			private decimal _ID4;
			private decimal _ID5;
			private decimal _ID6;
			private decimal _ID8;
			private decimal _ID10;
			private decimal _ID11;
			private decimal _ID12;
			private decimal _ID15;
			private decimal _ID16;
			private decimal _ID17;
			private decimal _ID18;
			private decimal _ID19;
			private decimal _ID20;
			#endregion

			#region property
			public string employee_id { get => _employee_id; set => _employee_id = value; }
			public decimal ID1 { get => _ID1; set => _ID1 = value; }
			public decimal ID2 { get => _ID2; set => _ID2 = value; }
			public decimal ID3 { get => _ID3; set => _ID3 = value; }
			public decimal ID4 { get => _ID4; set => _ID4 = value; }
			public decimal ID5 { get => _ID5; set => _ID5 = value; }
			public decimal ID6 { get => _ID6; set => _ID6 = value; }
			public decimal ID8 { get => _ID8; set => _ID8 = value; }
			public decimal ID10 { get => _ID10; set => _ID10 = value; }
			public decimal ID11 { get => _ID11; set => _ID11 = value; }
			public decimal ID12 { get => _ID12; set => _ID12 = value; }
			public decimal ID15 { get => _ID15; set => _ID15 = value; }
			public decimal ID16 { get => _ID16; set => _ID16 = value; }
			public decimal ID17 { get => _ID17; set => _ID17 = value; }
			public decimal ID18 { get => _ID18; set => _ID18 = value; }
			public decimal ID19 { get => _ID19; set => _ID19 = value; }
			public decimal ID20 { get => _ID20; set => _ID20 = value; }
			#endregion
		}

		public class payroll_result
		{
			/// <summary>
			/// These are public fields, not properties, so code that reflects only over properties,
			/// such as Type.GetProperties, will not see them.
			/// </summary>
			public int no;
			public string pay_period;
			public string run_period;
		}

		public class payroll_status_running
		{
			/// <summary>
			/// These are public fields like payroll_result's, and run_status and run_message are
			/// free strings with no enforced set of values.
			/// </summary>
			public int no;
			public string run_period;
			public string run_status;
			public string run_message;
		}
        #endregion
    }
}
