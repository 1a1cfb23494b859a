using System.Collections;
using System.Linq;
using PayrollExample;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.PY;
using Xunit;

namespace PayrollTests
{
    /// <summary>
    /// Tests on the database: each starts from the schema and the sample configuration, inside a
    /// request whose session holds the user and landscape "100", as the suite's pages call HR_PY.
    /// </summary>
    [Collection("database")]
    public abstract class DatabaseTest
    {
        protected DatabaseTest()
        {
            SampleData.Load();
            SampleData.OpenRequest("tester");
            // As in a new process: the payroll settings are read again from the sample configuration.
            HR_PY.PayrollParamConf.Clear();
        }

        protected static HR_PY.PayrollLog[] Run(string period, bool simulate, bool forceRetro = false, string retroMonth = "", string retroYear = "", SolreraResult result = null)
        {
            result = result ?? new SolreraResult();
            // Each page request runs payroll on a new HR_PY.
            new HR_PY().PayrollExecution(period, SampleData.PayGroup, "", "", "", "", "", "", forceRetro, retroMonth, retroYear, simulate, "", ref result);
            return result.data == null ? null : ((ArrayList)result.data).Cast<HR_PY.PayrollLog>().ToArray();
        }

        /// <summary>Creates the payroll control of the pay group ("new") or sets its status.</summary>
        protected static void Control(string status, string period)
        {
            var result = new SolreraResult();
            if (status == "new") new HR_PY().CreatePayrollControl(SampleData.PayGroup, "S", period, "202601", ref result);
            else new HR_PY().UpdatePayrollControl(SampleData.PayGroup, status, period, ref result);
        }
    }
}
