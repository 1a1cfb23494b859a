/*
 * Builds tax report tables by running stored procedures, and after a payroll run it records the
 * payroll group's current period on employee records. The two static report methods follow one
 * path. They declare string columns, build named SqlParameters, create a store command with a
 * 300-second timeout, keep the connection open for the scope and copy each reader row into a new
 * DataRow by field position. Because the copy is positional, each procedure's result columns must
 * come back in the same order as the declared columns. The instance method reads the group's
 * period once and saves after each employee it updates.
 */
using log4net;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Microsoft.Data.Extensions;
using BMHR = SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using System.Linq.Expressions;
namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Passes all eight filters to Rpt_HR_PY_eSPT unchanged as strings and returns one table
        /// row per result row, with columns named as declared below.
        /// </summary>
        public static DataTable GetDataESPT2(string _landscape, string _company_code, string _tax_office, string _year, string _employee_status, string _payroll_group, string _emp_id_beg, string _emp_id_end)
        {
            // Declares 46 String columns. Result field i lands in column i, so the first field
            // fills Kode_Form and the 46th fills BLN_A24.
            DataTable table = new DataTable();
            table.Columns.Add("Kode_Form", typeof(String));
            table.Columns.Add("Tahun_Pajak", typeof(String));
            table.Columns.Add("Pembetulan", typeof(String));
            table.Columns.Add("Nomor_Urut", typeof(String));
            table.Columns.Add("NPWP_Pegawai", typeof(String));
            table.Columns.Add("Nama_Pegawai", typeof(String));
            table.Columns.Add("Alamat_Pegawai", typeof(String));
            table.Columns.Add("Jabatan_Pegawai", typeof(String));
            table.Columns.Add("Jenis_Kelamin", typeof(String));
            table.Columns.Add("Status_Pegawai", typeof(String));
            table.Columns.Add("Status_Kawin", typeof(String));
            table.Columns.Add("FLG_ASING", typeof(String));
            table.Columns.Add("Status_PTKP", typeof(String));
            table.Columns.Add("Jumlah_Tanggungan", typeof(String));
            table.Columns.Add("Masa_Perolehan_1", typeof(String));
            table.Columns.Add("Masa_Perolehan_2", typeof(String));
            table.Columns.Add("FLAG_STATUS", typeof(String));
            table.Columns.Add("A1", typeof(String));
            table.Columns.Add("FLG_A2", typeof(String));
            table.Columns.Add("A2", typeof(String));
            table.Columns.Add("A3", typeof(String));
            table.Columns.Add("A4", typeof(String));
            table.Columns.Add("A5", typeof(String));
            table.Columns.Add("A6", typeof(String));
            table.Columns.Add("A7", typeof(String));
            table.Columns.Add("A8", typeof(String));
            table.Columns.Add("A9", typeof(String));
            table.Columns.Add("A10", typeof(String));
            table.Columns.Add("A11", typeof(String));
            table.Columns.Add("A12", typeof(String));
            table.Columns.Add("A13", typeof(String));
            table.Columns.Add("A14", typeof(String));
            table.Columns.Add("A15", typeof(String));
            table.Columns.Add("A16", typeof(String));
            table.Columns.Add("A17", typeof(String));
            table.Columns.Add("A18", typeof(String));
            table.Columns.Add("A19", typeof(String));
            table.Columns.Add("A20", typeof(String));
            table.Columns.Add("A21", typeof(String));
            table.Columns.Add("A22", typeof(String));
            table.Columns.Add("A22a", typeof(String));
            table.Columns.Add("A22b", typeof(String));
            table.Columns.Add("A23", typeof(String));
            table.Columns.Add("A24", typeof(String));
            table.Columns.Add("FLG_A24", typeof(String));
            table.Columns.Add("BLN_A24", typeof(String));
            ZentaRaEntities ent = new ZentaRaEntities();
            // Parameter names must match the procedure's own parameter names, because values are
            // bound by name and not by position.
            var parameters = new[] {
                    new SqlParameter("landscape", _landscape),
                    new SqlParameter("company_code", _company_code),
                    new SqlParameter("tax_office", _tax_office),
                    new SqlParameter("year", _year),
                    new SqlParameter("employee_status", _employee_status),
                    new SqlParameter("payroll_group", _payroll_group),
                    new SqlParameter("emp_id_beg", _emp_id_beg),
                    new SqlParameter("emp_id_end", _emp_id_end)
                };
            var cmd = ent.CreateStoreCommand("Rpt_HR_PY_eSPT", System.Data.CommandType.StoredProcedure, parameters);
            // Raises the wait to 300 seconds, since SqlCommand's default of 30 seconds can be too
            // short for a full year's report.
            cmd.CommandTimeout = 300;
            // Keeps the connection open while the reader is used, and releases it when the block
            // ends, including when reading throws.
            using (cmd.Connection.CreateConnectionScope())
            {
                using (var sqlRdr = cmd.ExecuteReader())
                {
                    while (sqlRdr.Read())
                    {
                        var r = table.Rows;
                        DataRow dr = table.NewRow();
                        // Copies by index, not by name. If the procedure returns more fields than
                        // the table has columns, indexing past the last column throws. If it
                        // returns fewer, the remaining columns stay DBNull.
                        for (int i = 0; i < sqlRdr.FieldCount; ++i)
                        {
                            dr[i] = sqlRdr[i];
                        }
                        table.Rows.Add(dr);
                    }
                }
            }
            return (table);
        }

        /// <summary>
        /// Runs Rpt_Product_HR_PY_eSPT_1721_II for one period and returns its rows in an 11-column
        /// table. These parameter names differ from GetDataESPT2's, such as companycode and
        /// paygroup, and must match this procedure's names.
        /// </summary>
        public static DataTable GetDataESPT1721II(string _landscape, string _company_code, string _tax_office, string _period, string _payroll_group)
        {
            DataTable table = new DataTable();
            // Column order here must follow the procedure's field order, because the copy below
            // assigns values by position.
            table.Columns.Add("Masa_Pajak", typeof(String));
            table.Columns.Add("Tahun_Pajak", typeof(String));
            table.Columns.Add("Pembetulan", typeof(String));
            table.Columns.Add("NPWP_Pegawai", typeof(String));
            table.Columns.Add("Nama_Pegawai", typeof(String));
            table.Columns.Add("Jenis_Pegawai", typeof(String));
            table.Columns.Add("Kode_Status", typeof(String));
            table.Columns.Add("Jumlah_Tanggungan", typeof(String));
            table.Columns.Add("Tanggal_Terdaftar", typeof(String));
            table.Columns.Add("Penghasilan_Bruto", typeof(String));
            table.Columns.Add("PPh_Terutang", typeof(String));
            ZentaRaEntities ent = new ZentaRaEntities();
            var parameters = new[] {
                    new SqlParameter("landscape", _landscape),
                    new SqlParameter("companycode", _company_code),
                    new SqlParameter("paygroup", _payroll_group),
                    new SqlParameter("period", _period),
                    new SqlParameter("taxoffice", _tax_office)
                };
            var cmd = ent.CreateStoreCommand("Rpt_Product_HR_PY_eSPT_1721_II", System.Data.CommandType.StoredProcedure, parameters);
            cmd.CommandTimeout = 300;
            using (cmd.Connection.CreateConnectionScope())
            {
                using (var sqlRdr = cmd.ExecuteReader())
                {
                    while (sqlRdr.Read())
                    {
                        var r = table.Rows;
                        DataRow dr = table.NewRow();
                        // Same positional copy as GetDataESPT2. Field 0 goes to Masa_Pajak and
                        // field 10 goes to PPh_Terutang.
                        for (int i = 0; i < sqlRdr.FieldCount; ++i)
                        {
                            dr[i] = sqlRdr[i];
                        }
                        table.Rows.Add(dr);
                    }
                }
            }
            return (table);
        }

        private void UpdateEmployeePaymentUpToInClosingPayroll(ZentaRaEntities ent, string pay_group, List<string> employeeRunningPayroll)
        {
            // Takes the first maintenance row for this landscape and group. If none exists, the
            // method returns without updating or logging anything.
            hr_tr_payroll_group_maintenance data = ent.hr_tr_payroll_group_maintenance.Where(x => x.landscape == this._landscape && x.payroll_group == pay_group).FirstOrDefault();
            if (data != null)
            {
                foreach (var empId in employeeRunningPayroll)
                {
                    // Looks up each employee with a separate query in the same landscape.
                    hr_md_emp_md0015 dataEmployee = ent.hr_md_emp_md0015.Where(x => x.landscape == this._landscape && x.emp_id == empId).FirstOrDefault();
                    if (dataEmployee != null)
                    {
                        // Sets the employee as paid up to the group's current period and clears
                        // any pending retro date to an empty string.
                        dataEmployee.payment_up_to = data.periode;
                        dataEmployee.retro_date = "";
                        // Saves after each employee, so updates made before a later failure are
                        // already stored.
                        ent.SaveChanges();
                    }
                    else
                    {
                        // An employee missing from md0015 is logged and skipped, and the loop
                        // continues with the rest.
                        Log.Warn("emp_id run payroll : " + empId + ", does not exist in md15 table.");
                    }
                }
            }
        }
    }
}
