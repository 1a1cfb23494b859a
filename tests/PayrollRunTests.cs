using System.Collections;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.PY;
using Xunit;

namespace PayrollTests
{
    public class PayrollRunTests : DatabaseTest
    {
        [Fact]
        public void SimulatedRun()
        {
            var py = new HR_PY();
            var control = new SolreraResult();
            py.CreatePayrollControl("PG01", "S", "202603", "202601", ref control);
            var result = new SolreraResult();
            py.PayrollExecution("202603", "PG01", "", "", "", "", "", "", false, "", "", true, "", ref result);
            var logs = (ArrayList)result.data;
            var success = (HR_PY.PayrollLog)logs[0];
            var error = (HR_PY.PayrollLog)logs[1];
            System.Console.WriteLine(success.text + " / " + error.text + " " + result.message.text);
            foreach (var e in error.children) System.Console.WriteLine(e.text + ": " + string.Join(" | ", e.children.Select(c => c.text)));
            Assert.True(result.success);
            foreach (var emp in new[] { "00000001", "00000002" })
            {
                var u = py.GetPayrollDataUser(emp).Single();
                foreach (var w in u.WTData) System.Console.WriteLine(emp + " " + w.Code + " " + w.Number + " x " + w.Rate + " = " + w.Amount);
            }
        }
    }
}
