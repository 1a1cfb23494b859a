/*
 * Database-backed tests for the HR_PY valuation steps of the March 2026 pay period and for the
 * PayrollDataCache singleton those steps read. Each test first commits its changes to the sample
 * rows through Save. Where a step reads the cache, the test then loads it for one employee. Tests
 * that run a step build an HR_PY with Init and hand it wage types made by W or Unvalued. The
 * result is compared as sorted text from Show, so list order never matters. Most steps run twice,
 * the plain method and its _Ext variant on a separate list, which shows that only the plain one
 * rounds amounts down.
 */
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.PY;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using Xunit;
using static PayrollExample.SampleData;

namespace PayrollTests
{
    /// <summary>
    /// Valuation steps of a pay period (March 2026) on the sample configuration, and the payroll
    /// data cache they read.
    /// </summary>
    public class ValuationDbTests : DatabaseTest
    {
        /// <summary>
        /// Employee ids and the period as year and month, the form the cache loaders take.
        /// </summary>
        const string E1 = "00000001", E2 = "00000002", March = "202603";
        /// <summary>
        /// The cache is one shared instance, so whatever an earlier call loaded stays in it until a
        /// test reloads or resets it.
        /// </summary>
        static PayrollDataCache Cache => PayrollDataCache.Instance;

        static void Save(System.Action<ZentaRaEntities> change)
        {
            // The change is saved in the same context it was made in, so it is committed before
            // any later code reads the database.
            using (var ent = new ZentaRaEntities()) { change(ent); ent.SaveChanges(); }
        }

        /// <summary>
        /// A recurring pay row of E1 in IDR; amount is passed as stored, either encrypted with
        /// SQLUtil.SEN or a placeholder the test never reads.
        /// </summary>
        static hr_md_emp_md0004 Md4(string start, string end, string wt, decimal number, string amount) =>
            new hr_md_emp_md0004 { landscape = Landscape, emp_id = E1, start_date = start, end_date = end, wage_type = wt, number = number, amount = amount, currency = "IDR" };

        /// <summary>
        /// A USD to IDR rate of type M on the given date: 1 USD (amount1) buys idr (amount2).
        /// </summary>
        static base_cust_ref_currency_rate Rate(string date, decimal idr) =>
            new base_cust_ref_currency_rate { landscape = Landscape, conv_rate_type = "M", curr_from = "USD", curr_to = "IDR", date_rate = date, amount1 = 1, amount2 = idr };

        static HR_PY Init()
        {
            var py = new HR_PY();
            // InitPayroll runs before the period is set; configuration saved before Init is what
            // the returned instance sees.
            py.InitPayroll();
            py.SetParamsValue("20260301", "20260331");
            return py;
        }

        // A wage type of the March pay period as the steps before valuation leave it.
        static HR_PY.WageType W(HR_PY py, string code, decimal number, decimal rate = 0, string curr = "IDR") =>
            new HR_PY.WageType(py.wageTypesConf.Single(x => x.code == code)) { StartDate = "20260301", EndDate = "20260331", Number = number, Rate = rate, Amount = number * rate, Curr = curr };

        /// <summary>
        /// Sorting by code makes the expected arrays independent of the order the steps return
        /// items in; StartDate is printed to show when a step moves it.
        /// </summary>
        static string[] Show(IEnumerable<HR_PY.WageType> wt) => wt.OrderBy(x => x.Code).Select(x => x.Code + " " + N(x.Number) + " x " + N(x.Rate) + " = " + N(x.Amount) + " " + x.StartDate).ToArray();

        /// <summary>
        /// Invariant culture with up to nine optional decimals, so 2469.0 prints "2469" and
        /// 0.1234567 keeps every digit.
        /// </summary>
        static string N(decimal d) => d.ToString("0.#########", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The steps append their warnings to children, which must therefore already be an empty
        /// list.
        /// </summary>
        static HR_PY.PayrollLog Log() => new HR_PY.PayrollLog { children = new List<HR_PY.PayrollLog>() };

        // A wage type of the given valuation that no constant, pay scale or base is configured for.
        static HR_PY.WageType Unvalued(string code, string valuation) =>
            new HR_PY.WageType(new hr_cu0300 { code = code, valuation = valuation, @base = "/900" }) { StartDate = "20260301", EndDate = "20260331", Rate = 7, Amount = 7 };

        static void LoadCache(string emp)
        {
            // The configuration cache comes first, then the personal rows of the one employee.
            Cache.GetDataCacheFromDB(Landscape, March, new List<string> { emp }, "M1");
            Cache.GetPersonalDataCacheFromDB(Landscape, March, emp, "M1");
        }

        [Fact]
        public void RegularPayDecryptsRecurringPayCoveringThePeriod()
        {
            Save(ent =>
            {
                // Employee 1's 1100 item becomes 2 x 1234.5, stored encrypted the way the loader
                // expects to decrypt it.
                var row = ent.hr_md_emp_md0004.Single(x => x.emp_id == E1 && x.wage_type == "1100");
                row.number = 2; row.amount = SQLUtil.SEN("1234.5", Key);
                // Starts inside the period: not recurring pay of the whole period.
                ent.hr_md_emp_md0004.AddObject(Md4("20260315", "99991231", "2000", 1, SQLUtil.SEN("9", Key)));
            });
            // GetRegularPayMD reads the cache, so it is loaded after the rows are saved.
            LoadCache(E1);
            var wt = HR_PY.GetRegularPayMD(E1, Landscape, "20260301", "20260331", "M1");
            // 2 x 1234.5 = 2469, read from the decrypted amount; 2000 is absent because it starts
            // on 15 March.
            Assert.Equal(new[] { "1000 1 x 0 = 0 20260101", "1100 2 x 1234.5 = 2469 20260101", "5100 1 x 0 = 0 20260101" }, Show(wt));
        }

        [Fact]
        public void RegularPayLoadsTheCacheItselfWhenNeverFilled()
        {
            // With no landscape and year recorded, the cache counts as never filled, and
            // GetRegularPayMD must load it to find E2's items.
            Cache.Landscape = null; Cache.PeriodYear = null;
            Assert.Equal(new[] { "1000", "1100", "5100" }, HR_PY.GetRegularPayMD(E2, Landscape, "20260301", "20260331", "M1").Select(x => x.Code).OrderBy(x => x));
        }

        [Fact]
        public void RegularPayReloadsTheCacheForAnotherEmployeeOrYear()
        {
            // A 2000 item for E1 that only begins in 2027.
            Save(ent => ent.hr_md_emp_md0004.AddObject(Md4("20270101", "99991231", "2000", 1, SQLUtil.SEN("5", Key))));
            LoadCache(E1);
            // The cache holds E1's 2026 rows; E2's items appear only if the call reloads for the
            // other employee.
            Assert.Equal(new[] { "1000", "1100", "5100" }, HR_PY.GetRegularPayMD(E2, Landscape, "20260301", "20260331", "M1").Select(x => x.Code).OrderBy(x => x));
            // Back to E1 but in 2027: the 2000 item is found only if the year change also forces a
            // reload.
            Assert.Contains("2000", HR_PY.GetRegularPayMD(E1, Landscape, "20270101", "20270131", "M1").Select(x => x.Code));
        }

        [Fact]
        public void ConstantValuationI1ClipsToTheConstantAndRoundsDownWhereExtKeepsDecimals()
        {
            Save(ent =>
            {
                ent.DeleteObject(ent.hr_cu0303.Single(x => x.wage_type == "2000"));
                // Replaces 2000's constant with 50000, valid from 15 March.
                ent.hr_cu0303.AddObject(new hr_cu0303 { landscape = Landscape, wage_type = "2000", start_date = "20260315", end_date = "99991231", amount = 50000 });
            });
            var py = Init();
            var wt = new List<HR_PY.WageType> { W(py, "1100", 2), W(py, "2000", 0.33333m), W(py, "1000", 1), Unvalued("1200", "I1") };
            var ext = wt.ToList();
            var log = Log();
            py.BacaTarifWageTypeI1("20260301", "20260331", ref wt, ref log);
            // 1200 has no constant: it stays as it came, with a warning.
            Assert.Equal(new[] { "1000 1 x 0 = 0 20260301", "1100 2 x 1000000 = 2000000 20260301", "1200 1 x 7 = 7 20260301", "2000 0.33333 x 50000 = 16666 20260315" }, Show(wt));
            Assert.Equal(3, log.children.Count);
            HR_PY.BacaTarifWageTypeI1_Ext(Landscape, py.payConstValConf, ref ext);
            // Skip(2) drops the sorted 1000 and 1100 lines; the _Ext variant keeps 16666.5.
            Assert.Equal(new[] { "1200 1 x 7 = 7 20260301", "2000 0.33333 x 50000 = 16666.5 20260315" }, Show(ext).Skip(2));
        }

        [Fact]
        public void PayScaleValuationI2TakesTheGradesRateAndRoundsDownWhereExtKeepsDecimals()
        {
            var py = Init();
            List<hr_md_emp_md0003> basic;
            // E2's md0003 rows are the pay-scale data the I2 step looks up the grade's rate in.
            using (var ent = new ZentaRaEntities()) basic = ent.hr_md_emp_md0003.Where(x => x.emp_id == E2).ToList();
            var wt = new List<HR_PY.WageType> { W(py, "1000", 0.1234567m), W(py, "1100", 1, 5), Unvalued("1050", "I2") };
            var ext = wt.ToList();
            var log = Log();
            py.BacaTarifWageTypeI2("20260301", "20260331", basic, ref wt, ref log);
            // 1050 has no pay-scale row: it stays as it came, with a warning.
            Assert.Equal(new[] { "1000 0.1234567 x 12000000 = 1481480 20260301", "1050 1 x 7 = 7 20260301", "1100 1 x 5 = 5 20260301" }, Show(wt));
            Assert.Contains(log.children, x => x.text == "WT Pay Scale Constant Valuation for some wage types specified does not exist");
            HR_PY.BacaTarifWageTypeI2_Ext(Landscape, py.payScaleConstValConf, basic, ref ext);
            // The _Ext variant keeps the 0.4.
            Assert.Equal(new[] { "1000 0.1234567 x 12000000 = 1481480.4 20260301", "1050 1 x 7 = 7 20260301" }, Show(ext).Take(2));
        }

        [Fact]
        public void IndirectValuationI3TakesPercentOfItsBaseAndRoundsDownWhereExtKeepsDecimals()
        {
            var py = Init();
            // The cumulation result that 5100's base is taken from.
            var cum = new List<HR_PY.WageType> { new HR_PY.WageType { Code = "/100", Amount = 11000050 } };
            var wt = new List<HR_PY.WageType> { W(py, "5100", 1), W(py, "1100", 1, 5), Unvalued("5200", "I3") };
            var ext = wt.ToList();
            var log = Log();
            py.BacaTarifWageTypeI3(cum, ref wt, ref log);
            // 110000.5 is one hundredth of 11000050; the amount 1 x 110000.5 is rounded down to
            // 110000.
            Assert.Equal(new[] { "1100 1 x 5 = 5 20260301", "5100 1 x 110000.5 = 110000 20260301", "5200 1 x 7 = 7 20260301" }, Show(wt));
            HR_PY.BacaTarifWageTypeI3_Ext(cum, ref ext);
            // 5200's base has no amount: it stays as it came.
            Assert.Equal(new[] { "5100 1 x 110000.5 = 110000.5 20260301", "5200 1 x 7 = 7 20260301" }, Show(ext).Skip(1));
        }

        // 1000 twice (the later one counts for GetCumulationWT), 1100 at 50 %, 2000 not cumulated.
        static List<HR_PY.WageType> CumulationInput(HR_PY py)
        {
            // The first 1000 item ends on 15 March, so the second, covering the rest of March, is
            // the later one.
            var first = W(py, "1000", 1, 5000000); first.EndDate = "20260315";
            return new List<HR_PY.WageType> { first, W(py, "1000", 1, 6000000), W(py, "1100", 1, 1000000), W(py, "2000", 1, 50000) };
        }

        static HR_PY InitHalf1100()
        {
            // The percentage is saved before Init so that the instance reads 50 for 1100.
            Save(ent => ent.hr_cu0305.Single(x => x.wage_type == "1100").percentage = 50);
            return Init();
        }

        [Fact]
        public void CumulationWTWeighsTheLatestOfEachCodeByPercentage()
        {
            var py = InitHalf1100();
            // 6000000 from the later 1000 plus 50 % of 1000000 = 6500000; the result has no start
            // date, hence the trailing space.
            Assert.Equal(new[] { "/100 1 x 6500000 = 6500000 " }, Show(py.GetCumulationWT(CumulationInput(py), "20260301", "20260331")));
        }

        [Fact]
        public void CumulationWTExtAddsEveryItemInFull()
        {
            var py = InitHalf1100();
            // 5000000 + 6000000 + 1000000 = 12000000: both 1000 items count, and 1100 counts in
            // full despite its 50 %.
            Assert.Equal(new[] { "/100 1 x 12000000 = 12000000 " }, Show(HR_PY.GetCumulationWT_Ext(Landscape, py.wageTypesConf, py.cumulationConf, CumulationInput(py))));
        }

        [Fact]
        public void ForeignWTCopiesItemsInAnotherCurrencyAndConvertsThemAtTheLatestRate()
        {
            Save(ent =>
            {
                // 1000's foreign counterpart is 1001, created in the next line.
                ent.hr_cu0300.Single(x => x.code == "1000").wt_foreign = "1001";
                ent.hr_cu0300.AddObject(new hr_cu0300 { landscape = Landscape, code = "1001", description = "Basic Salary (USD)", start_date = "20260101", end_date = "99991231", valuation = "D", persen = 100 });
                // Rates on 5, 10 and 20 March around the key date of 15 March.
                ent.base_cust_ref_currency_rate.AddObject(Rate("20260305", 15000));
                ent.base_cust_ref_currency_rate.AddObject(Rate("20260310", 16000));
                ent.base_cust_ref_currency_rate.AddObject(Rate("20260320", 16500));
            });
            LoadCache(E1);
            var py = Init();
            var wt = new List<HR_PY.WageType> { W(py, "1000", 2, 100, "USD"), W(py, "1100", 1, 1000000) };
            py.GenerateForeignWT(ref wt, true, "M", "20260315", "IDR", "IDR");
            // The rate of 10 March, the latest by the key date, is used: 100 USD x 16000 = 1600000
            // IDR and 2 x 1600000 = 3200000. The USD figures go to a 1001 copy with its own
            // description, and 1100, already in IDR, is unchanged.
            Assert.Equal(new[] { "1000 IDR 2 x 1600000 = 3200000", "1100 IDR 1 x 1000000 = 1000000", "1001 USD 2 x 100 = 200 Basic Salary (USD)" },
                wt.Select(x => x.Code + " " + x.Curr + " " + N(x.Number) + " x " + N(x.Rate) + " = " + N(x.Amount) + (x.Code == "1001" ? " " + x.Description : "")));
            // Without copying: a converted copy in the destination currency, also when an item has no currency.
            wt = new List<HR_PY.WageType> { W(py, "1000", 2, 100, "USD"), W(py, "1100", 1, 1000000, null) };
            py.GenerateForeignWT(ref wt, false, "M", "20260315", "USD", "IDR");
            var copy = wt.Single(x => x.Code == "1001");
            // Here 1000 keeps its USD figures, and the 1001 copy carries the IDR conversion.
            Assert.Equal("IDR 2 x 1600000 = 3200000", copy.Curr + " " + N(copy.Number) + " x " + N(copy.Rate) + " = " + N(copy.Amount));
        }

        [Fact]
        public void NumberDynamicTakesTheNumberFromTheConfiguredQuery()
        {
            Save(ent =>
            {
                ent.hr_cu0312.AddObject(new hr_cu0312 { landscape = Landscape, wage_type = "2000", start_date = "20260101", end_date = "99991231", number_query_param = "OT_HOURS" });
                // The query sums E1's recurring numbers that start by the key date and multiplies
                // by 1.5.
                ent.ExecuteStoreCommand("INSERT INTO base_cust_dynamic_parameter (landscape, param_name, query_text) VALUES (@p0, @p1, @p2)", Landscape, "OT_HOURS",
                    "SELECT SUM(number) * 1.5 FROM hr_md_emp_md0004 WHERE emp_id = @emp_id AND start_date <= @key_date");
                // Number 7 from April; it is left out because it starts after the key date.
                ent.hr_md_emp_md0004.AddObject(Md4("20260401", "99991231", "2000", 7, SQLUtil.SEN("0", Key)));
            });
            LoadCache(E1);
            // No SetParamsValue: the key date is handed to GenerateNumberDynamic directly.
            var py = new HR_PY();
            py.InitPayroll();
            var wt = new List<HR_PY.WageType> { W(py, "2000", 1, 33333), W(py, "1100", 1, 1000000) };
            var log = Log();
            var changed = py.GenerateNumberDynamic(ref wt, ref log, "20260331", E1);
            // Employee 1's three recurring items that start by the key date, times 1.5.
            Assert.Equal(new[] { "1100 1 x 1000000 = 1000000 20260301", "2000 4.5 x 33333 = 149998 20260301" }, Show(wt));
            // Only items whose number came from a query are returned as changed.
            Assert.Equal("2000", changed.Single().Code);
            Assert.Single(log.children);
        }

        // March 2026 as the pay group's calendar has it: 26 February to 25 March.
        // The 2026 periods run from the 26th: the year from 26 December 2025, March to 25 March.
        static void ShiftPeriods() => Save(ent =>
        {
            // With January starting on 26 December 2025, that day is the start of the 2026 period
            // year.
            ent.hr_tr_payroll_period.Single(x => x.run_period_year == "2026" && x.run_period_month == "01").start_date = "20251226";
            var p = ent.hr_tr_payroll_period.Single(x => x.run_period_year == "2026" && x.run_period_month == "03");
            p.start_date = "20260226"; p.end_date = "20260325";
        });

        [Fact]
        public void DataCacheLoadsTheConfigurationFromTheStartOfThePeriodYear()
        {
            ShiftPeriods();
            Save(ent =>
            {
                // One day either side of the year's start and of March's end.
                foreach (var d in new[] { "20251225", "20251226", "20260325", "20260326" })
                    ent.base_cust_ref_currency_rate.AddObject(Rate(d, 16000));
                ent.hr_cu0300.AddObject(new hr_cu0300 { landscape = Landscape, code = "7000", start_date = "20250101", end_date = "20251225", persen = 100 });
            });
            Cache.GetDataCacheFromDB(Landscape, March, new List<string> { E1 }, "M1");
            Assert.Equal(Landscape, Cache.Landscape);
            Assert.Equal("2026", Cache.PeriodYear);
            // Only 26 December and 25 March are loaded: the range runs from the year start to the
            // period end, both inclusive.
            Assert.Equal(new[] { "20251226", "20260325" }, Cache.base_cust_ref_currency_rate.Select(x => x.date_rate).OrderBy(x => x));
            Assert.Contains(Cache.hr_cu0300, x => x.code == "1000");
            // 7000 ends on 25 December 2025, the day before the year starts, so it is not loaded.
            Assert.DoesNotContain(Cache.hr_cu0300, x => x.code == "7000");
        }

        [Fact]
        public void PersonalDataCacheLoadsOneEmployeesRowsOfThePeriodOrItsYear()
        {
            ShiftPeriods();
            Save(ent =>
            {
                ent.hr_md_emp_md0004.AddObject(Md4("20260326", "99991231", "2000", 1, "x"));
                ent.hr_md_emp_md0004.AddObject(Md4("20250101", "20251225", "3000", 1, "x"));
                ent.hr_md_emp_md0004.AddObject(Md4("20251226", "20260225", "6000", 1, "x"));
                ent.hr_md_emp_md0016.AddObject(new hr_md_emp_md0016 { landscape = Landscape, emp_id = E1, start_date = "20261210", end_date = "20261210", overtime_type = "A", day_before_flag = "0", time_start = "1800", time_end = "1900" });
            });
            Cache.GetPersonalDataCacheFromDB(Landscape, March, E1, "M1");
            // 2000 starts after March ends and 3000 ends before the year starts, so both are left
            // out; 6000 falls inside the year before March and is kept.
            Assert.Equal(new[] { "1000", "1100", "5100", "6000" }, Cache.hr_md_emp_md0004.Select(x => x.wage_type).OrderBy(x => x));
            // Overtime is loaded up to the end of the year.
            Assert.Equal(new[] { "20260310", "20261210" }, Cache.hr_md_emp_md0016.Select(x => x.start_date).OrderBy(x => x));
        }

        [Fact]
        public void DataCacheLoadFailuresAreThrown()
        {
            // hr_cu0312 is read by the configuration load, so dropping it makes GetDataCacheFromDB
            // fail.
            Save(ent => ent.ExecuteStoreCommand("DROP TABLE hr_cu0312"));
            // The failure reaches the caller as an exception.
            Assert.ThrowsAny<System.Exception>(() => Cache.GetDataCacheFromDB(Landscape, March, new List<string> { E1 }, "M1"));
            // hr_md_emp_md0125 is read by the personal load.
            Save(ent => ent.ExecuteStoreCommand("DROP TABLE hr_md_emp_md0125"));
            Assert.ThrowsAny<System.Exception>(() => Cache.GetPersonalDataCacheFromDB(Landscape, March, E1, "M1"));
        }

        [Fact]
        public void ClearCacheDropsTheConfigurationAndPersonalClearCacheTheEmployeesRows()
        {
            LoadCache(E1);
            Cache.ClearCache();
            Assert.Null(Cache.hr_cu0300);
            Assert.Null(Cache.base_cust_ref_currency_rate);
            // ClearCache keeps the personal rows, E1's three recurring items.
            Assert.Equal(3, Cache.hr_md_emp_md0004.Count);
            Cache.PersonalClearCache();
            Assert.Null(Cache.hr_md_emp_md0004);
            Assert.Null(Cache.hr_md_emp_md0002);
        }
    }
}
