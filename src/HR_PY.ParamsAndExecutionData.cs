/*
 * Loads a period's payroll parameter codes into instance members, copies the instance's public
 * members into the shared variablePayroll dictionary, and passes that dictionary through custom
 * methods invoked by reflection. It also reads payroll log and execution data back from XML files.
 * SetParamsValue must finish its parameter reads before GetVariable runs, because the copy takes
 * member values at that moment. Both XML readers reuse serializers stored in
 * ReflectionUtil.CacheXmlSerializer, creating one per type on first use. Each reader logs failures
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using SoldeVex.Core.DataAccess;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using System.Xml;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.IO;
using log4net;
using System.Data;
using System.Xml.Serialization;
using System.Reflection;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
	public partial class HR_PY
	{
		/// <summary>
		/// Every lookup uses the same sPeriod and ePeriod pair, so one call sets all codes for that
		/// period range; call it again to switch periods.
		/// </summary>
		public void SetParamsValue(String sPeriod, String ePeriod)
		{

			employee_status_code_termination = GetPayrollParam(sPeriod, ePeriod, "EMPSTATTERMINATECODE");
			this.workDayFlag = GetPayrollParam(sPeriod, ePeriod, "WDAYFLAG");

			this.regGrossWTCode = GetPayrollParam(sPeriod, ePeriod, "REGGRS");
			this.regNetWTCode = GetPayrollParam(sPeriod, ePeriod, "REGNET");
			this.irregGrossWTCode = GetPayrollParam(sPeriod, ePeriod, "IREGGRS");
			this.irregNetWTCode = GetPayrollParam(sPeriod, ePeriod, "IREGNET");
			this.totGrossInWTCode = GetPayrollParam(sPeriod, ePeriod, "TOTGRSINCOME");
			this.totInWTCode = GetPayrollParam(sPeriod, ePeriod, "TOTINCOME");
			this.nonTaxableIncomeWTCode = GetPayrollParam(sPeriod, ePeriod, "NONTAXABLEINCOME");
			this.taxAllowanceIrregularForce = GetPayrollParam(sPeriod, ePeriod, "TAXALLOWANCEIRREGFORCE");
			// A null, empty or whitespace lookup result is replaced by the fixed fallback "5001";
			// no other parameter here has a fallback.
			this.taxAllowanceIrregularForce = String.IsNullOrWhiteSpace(taxAllowanceIrregularForce) ? "5001" : taxAllowanceIrregularForce;
			this.regGrossInWTCode = GetPayrollParam(sPeriod, ePeriod, "REGGRSINCOME");
			this.irregGrossInWTCode = GetPayrollParam(sPeriod, ePeriod, "IREGGRSINCOME");
			this.regTaxInWTCode = GetPayrollParam(sPeriod, ePeriod, "REGTAXABLEINCOME");
			this.irregTaxInWTCode = GetPayrollParam(sPeriod, ePeriod, "IRREGTAXABLEINCOME");

			this.biayaJabRegWTCode = GetPayrollParam(sPeriod, ePeriod, "BIAYAJABATANREG");
			this.biayaJabIrregWTCode = GetPayrollParam(sPeriod, ePeriod, "BIAYAJABATANIRREG");
			this.ptkpWTCode = GetPayrollParam(sPeriod, ePeriod, "PTKP");

			this.annualRegInWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNREGINCOME");
			this.annualGrossInWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNTOTINCOME");


			this.prevAwalTahunRegInWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVAWALTHNREGULARINCOME");
			this.prevAwalTahunIrregInWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVAWALTHNIRREGULARINCOME");

			this.prevRegInWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVIOUSREGULARINCOME");
			this.prevIrregInWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVIOUSIRREGULARINCOME");

			this.annualTaxInTotWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNTAXABLENCOMETOT");
			this.annualTaxInRegWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNTAXABLEINCOMEREG");

			this.prevAwalTahunRegTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVAWALTHNREGULARTAX");
			this.prevAwalTahunIrregTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVAWALTHNIRREGULARTAX");

			this.prevRegTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVIOUSREGULARTAX");
			this.prevIrregTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVIOUSIRREGULARTAX");

			this.annualTotTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNTOTTAX");
			this.annualRegTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNREGTAX");

			this.monthIrregTaxCode = GetPayrollParam(sPeriod, ePeriod, "MONTHIREGTAX");
			this.monthRegTaxCode = GetPayrollParam(sPeriod, ePeriod, "MONTHREGTAX");
			this.monthTaxCode = GetPayrollParam(sPeriod, ePeriod, "MONTHTAX");

			this.netInWTCode = GetPayrollParam(sPeriod, ePeriod, "NETINCOME");

			this.othDeductWTCode = GetPayrollParam(sPeriod, ePeriod, "OTHDEDUCTTOT");

			this.thpWTCode = GetPayrollParam(sPeriod, ePeriod, "TAKEHOMEPAY");

			this.loanBalanceAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOBALCUMWT");
			this.loanPaymentAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOPAYCUMWT");
			this.loanRepaymentInterestAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOINTREPCUMWT");
			this.loanRepaymentPrincipalAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOPRINREPCUMWT");
			this.loanSpecialRepaymentAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOSPECREPCUMWT");

			this.payrollLoanBalanceAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOBALACT");
			this.payrollLoanPaymentAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOPAYACT");
			this.payrollLoanRepayInterestAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOINTREPACT");
			this.payrollLoanRepayPrincipalAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOPRINREPACT");
			this.payrollLoanSpecialRepayAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOSPECREPACT");

			this.taxAllowancePesangonWTCode = GetPayrollParam(sPeriod, ePeriod, "TAXALLOWANCEPESANGON");

			this.taxPesangonWTCode = GetPayrollParam(sPeriod, ePeriod, "TAXPESANGON");
			isEncrypted = GetPayrollParam(sPeriod, ePeriod, "ENCRYPTPAYROLL");

			convTypeCurrHRPayroll = GetPayrollParam(sPeriod, ePeriod, "CONVTYPECURRHRPAY");

			defaultCurrPayroll = GetPayrollParam(sPeriod, ePeriod, "DEFCURRPAYROLL");

			// Runs after all the assignments above so the copy holds the freshly loaded values.
			// The period bounds are written afterwards, replacing any entries already under those
			// keys.
			GetVariable(ref variablePayroll);
			variablePayroll["sPeriod"] = sPeriod;
			variablePayroll["ePeriod"] = ePeriod;
			#region Custom_variable_period
			List<Dictionary<string, object>> CUSTOM_VARIABLE_PERIOD = GetCustomLogic("CUSTOM_VARIABLE_PERIOD");
			foreach (Dictionary<string, object> CVP in CUSTOM_VARIABLE_PERIOD)
			{
				// Only rows whose executed value renders exactly as "True" are run. The comparison
				// is case-sensitive, so a string "true" is skipped.
				if(CVP["executed"].ToString() != Boolean.TrueString){
					continue;
				}
				String dll_name = CVP["dll_name"].ToString();
				String class_name = CVP["class_name"].ToString();
				String method_name = CVP["method_name"].ToString();
				String method_desc = CVP["method_desc"].ToString();
				try{
					ReflectionUtil ru = new ReflectionUtil();
					// The dictionary is passed inside a one-element array by ref, so a custom
					// method can hand back a different dictionary. It is read back from slot 0,
					// and anything there that is not a Dictionary<string, object> becomes null.
					Object[] objParam = new Object[]{variablePayroll};
					ru.InvokeMethod(dll_name, class_name, method_name, 1, ref objParam);
					variablePayroll = objParam[0] as Dictionary<string, object>;
				} catch(Exception ex){
					// A failing custom method is logged and the loop moves on; variablePayroll
					// keeps whatever it held before that call, since the read-back line is not
					// reached.
					Log.Error(ex.Message, ex);
				}
			}
			#endregion


		}

		/// <summary>
		/// Copies a self reference plus this instance's public properties and public fields into
		/// the given dictionary by name. Values are read once, so later member changes do not show
		/// up. The dictionary must already exist because entries are set through its indexer, and
		/// fields are written after properties.
		/// </summary>
		private void GetVariable(ref Dictionary<String, Object> _var)
		{
			_var["self"] = this;

			var arrProperty = this.GetType().GetProperties();
			var arrFields = this.GetType().GetFields();

			foreach(var field in arrProperty)
			{
				var value = field.GetValue(this, null);
				_var[field.Name] = value;
			}

			foreach(var field in arrFields)
			{
				var value = field.GetValue(this);
				_var[field.Name] = value;
			}

		}

		/// <summary>
		/// Deserializes one PayrollLog from the named file and wraps it in a one-item list. On any
		/// exception it logs and returns null rather than an empty list, so callers must check for
		/// null.
		/// </summary>
		public List<HR_PY.PayrollLog> ReadXMLPayrollLog(String filename)
		{
			List<PayrollLog> result = null;
			try
			{
				if(!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollLog)))
				{
					// WageType is registered as an extra type so the serializer can handle
					// WageType objects reached from PayrollLog. The instance is cached by type and
					// reused on later calls.
					ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)] = new System.Xml.Serialization.XmlSerializer(typeof(PayrollLog), new Type[] { typeof(WageType) });
				}
				PayrollLog capture = ReflectionUtil.Instance.GetObjectListFromXMLFile<PayrollLog>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)], filename);
				result = new List<PayrollLog>();
				result.Add(capture);

			}
			catch (Exception ex)
			{
				Log.Error(ex.Message, ex);
				result = null;
			}            
			return result;
		}

		/// <summary>
		/// Performs the same read as LoadDataExecution, but stores the outcome in result.data and
		/// logs how many seconds the read took. On failure result.data is set to an empty
		/// PayrollExecutionData.
		/// </summary>
		public void LoadDataExecutionBefore(ref SolreraResult result)
		{
			PayrollExecutionData capture = new PayrollExecutionData();
			DateTime startDT = DateTime.Now;

			try
			{

				// Depends on HttpContext.Current, which is null outside a web request; the
				// resulting exception is caught below and leaves empty data.
				String logPath = System.Web.HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
				string filename = Path.Combine(logPath, "Payroll_Execution.xml");

				if(!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollExecutionData)))
				{
					ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)] = new System.Xml.Serialization.XmlSerializer(typeof(PayrollExecutionData), new Type[] { });
				}
				capture = ReflectionUtil.Instance.GetObjectListFromXMLFile<PayrollExecutionData>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)], filename);

			}
			catch(Exception ex)
			{
				Log.Error(ex.Message, ex);
				capture = new PayrollExecutionData();
			}

			// Measured after the try block, so the logged time covers both the success and the
			// failure path.
			Double executionTime = DateTime.Now.Subtract(startDT).TotalSeconds;
			Log.InfoFormat("Get PayrollExecutionData: {0}", executionTime);

			result.data = capture;
		}

		/// <summary>
		/// Reads Payroll_Execution.xml from the site's Uploads/PayrollLog folder. Any failure
		/// yields a new empty PayrollExecutionData instead of an exception, so callers cannot tell
		/// a missing file from an empty one.
		/// </summary>
		public PayrollExecutionData LoadDataExecution()
		{
			PayrollExecutionData capture = new PayrollExecutionData();
			DateTime startDT = DateTime.Now;

			try
			{

				String logPath = System.Web.HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
				string filename = Path.Combine(logPath, "Payroll_Execution.xml");

				if(!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollExecutionData)))
				{
					ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)] = new System.Xml.Serialization.XmlSerializer(typeof(PayrollExecutionData), new Type[] { });
				}
				capture = ReflectionUtil.Instance.GetObjectListFromXMLFile<PayrollExecutionData>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)], filename);

			}
			catch(Exception ex)
			{
				Log.Error(ex.Message, ex);
				capture = new PayrollExecutionData();
			}
 
			return capture;
		}
	}
}
