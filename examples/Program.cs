// The example: the host's part of the suite (a request whose session holds a user and landscape
// "100"), the sample configuration with two employees, and the payroll of March 2026, simulated
// and then real.
using System;
using System.Collections;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.PY;

namespace PayrollExample
{
    static class Program
    {
        /// <summary>
        /// Load must run first, since it creates the schema and every row the payroll calls read.
        /// OpenRequest then puts the session user and landscape in place before any HR_PY call.
        /// </summary>
        static void Main()
        {
            SampleData.Load();
            SampleData.OpenRequest("admin");
            var result = new SolreraResult();
            // The payroll control for PG01 is created once, before either run, with "202603" and
            // "202601"; its result is dropped when the loop starts a fresh one.
            new HR_PY().CreatePayrollControl(SampleData.PayGroup, "S", "202603", "202601", ref result);
            // The simulated run comes first and the real one second, each with a new
            // SolreraResult. Each log tree is printed to two levels only.
            foreach (bool simulate in new[] { true, false })
            {
                result = new SolreraResult();
                new HR_PY().PayrollExecution("202603", SampleData.PayGroup, "", "", "", "", "", "", false, "", "", simulate, "", ref result);
                Console.WriteLine((simulate ? "Simulated" : "Real") + " payroll run 202603: " + result.message.type + " " + result.message.text);
                foreach (HR_PY.PayrollLog node in (ArrayList)result.data)
                {
                    Console.WriteLine("  " + node.text);
                    node.children.ForEach(x => Console.WriteLine("    " + x.text));
                }
            }
            // One HR_PY serves both employees, and the result object last filled by the real run
            // is handed straight to each query.
            var py = new HR_PY();
            foreach (string emp in new[] { "00000001", "00000002" })
            {
                Console.WriteLine("Wage types of " + emp + ":");
                py.GetWageType(emp, ref result);
                foreach (object row in (ArrayList)result.data) Console.WriteLine("  " + row);
                py.GetPayStatusEmployee(emp, ref result);
                foreach (HR_PY.payroll_status_running status in (ArrayList)result.data)
                    Console.WriteLine("  Run status " + status.run_period + ": " + status.run_status + " " + status.run_message);
            }
        }
    }
}
