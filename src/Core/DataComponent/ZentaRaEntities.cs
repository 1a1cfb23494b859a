/*
 * Exposes the payroll database through an Entity Framework ObjectContext, with one typed ObjectSet
 * per table and one function import that passes a SQL statement to the store. Every public set
 * property goes through Set<T>. Set<T> creates the ObjectSet the first time it is read, names it
 * after the entity type, and caches it, so later reads of the same property return the same
 * instance for the life of the context. Callers either open a context in a using block or receive
 * one, query or add objects through these properties, and then call SaveChanges or run store
 * commands on that same context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;

namespace SoldeVex.ZentaRa.Product.Core.DataComponent
{
    /// <summary>
    /// Database-first context of ZentaRaModel (csdl/ssdl/msl); one entity set per table, named like it.
    /// </summary>
    public class ZentaRaEntities : ObjectContext
    {
        /// <summary>
        /// Cache keyed by the entity's CLR type. Each value is an ObjectSet&lt;T&gt; held as object
        /// because T differs from entry to entry.
        /// </summary>
        private readonly Dictionary<Type, object> sets = new Dictionary<Type, object>();

        /// <summary>
        /// The connection string named ZentaRaEntities is read from configuration, and
        /// ZentaRaEntities is the default container. The set names that Set&lt;T&gt; passes to
        /// CreateObjectSet are resolved in that container.
        /// </summary>
        public ZentaRaEntities() : base("name=ZentaRaEntities", "ZentaRaEntities")
        {
            // Navigation properties load from the database on first access, so the context must
            // still be open when an entity's related objects are touched.
            ContextOptions.LazyLoadingEnabled = true;
        }

        private ObjectSet<T> Set<T>() where T : class
        {
            object set;
            // The set name is the CLR type name, so each entity class must be named exactly like
            // its entity set in the container, or the first read of its property throws. For
            // example, the first read of hr_tr0300_new calls
            // CreateObjectSet<hr_tr0300_new>("hr_tr0300_new"), and later reads return the cached
            // set.
            if (!sets.TryGetValue(typeof(T), out set)) sets[typeof(T)] = set = CreateObjectSet<T>(typeof(T).Name);
            // This cast always succeeds, because the entry for typeof(T) is only ever written with
            // an ObjectSet<T>.
            return (ObjectSet<T>)set;
        }

        /// <summary>
        /// Each property is a getter that delegates to Set&lt;T&gt;. Adding a table means adding
        /// its entity to the model and one line here, with the property name equal to the type
        /// name.
        /// </summary>
        public ObjectSet<base_cust_parameter> base_cust_parameter => Set<base_cust_parameter>();
        public ObjectSet<base_cust_ref_companycode> base_cust_ref_companycode => Set<base_cust_ref_companycode>();
        public ObjectSet<base_cust_ref_currency> base_cust_ref_currency => Set<base_cust_ref_currency>();
        public ObjectSet<base_cust_ref_currency_convert_type> base_cust_ref_currency_convert_type => Set<base_cust_ref_currency_convert_type>();
        public ObjectSet<base_cust_ref_currency_rate> base_cust_ref_currency_rate => Set<base_cust_ref_currency_rate>();
        public ObjectSet<base_cust_ref_emp_area> base_cust_ref_emp_area => Set<base_cust_ref_emp_area>();
        public ObjectSet<base_cust_ref_emp_office> base_cust_ref_emp_office => Set<base_cust_ref_emp_office>();
        public ObjectSet<base_cust_ref_emp_status> base_cust_ref_emp_status => Set<base_cust_ref_emp_status>();
        public ObjectSet<base_cust_ref_emp_type> base_cust_ref_emp_type => Set<base_cust_ref_emp_type>();
        public ObjectSet<base_cust_ref_jamsostek_pension> base_cust_ref_jamsostek_pension => Set<base_cust_ref_jamsostek_pension>();
        public ObjectSet<base_cust_ref_mov_reason> base_cust_ref_mov_reason => Set<base_cust_ref_mov_reason>();
        public ObjectSet<base_cust_ref_overtimebracket> base_cust_ref_overtimebracket => Set<base_cust_ref_overtimebracket>();
        public ObjectSet<base_cust_ref_pay_grade> base_cust_ref_pay_grade => Set<base_cust_ref_pay_grade>();
        public ObjectSet<base_cust_ref_payroll_group> base_cust_ref_payroll_group => Set<base_cust_ref_payroll_group>();
        public ObjectSet<base_cust_ref_tax_status> base_cust_ref_tax_status => Set<base_cust_ref_tax_status>();
        public ObjectSet<base_cust_ref_ump> base_cust_ref_ump => Set<base_cust_ref_ump>();
        public ObjectSet<base_sys_filedata> base_sys_filedata => Set<base_sys_filedata>();
        public ObjectSet<hr_cu0300> hr_cu0300 => Set<hr_cu0300>();
        public ObjectSet<hr_cu0301> hr_cu0301 => Set<hr_cu0301>();
        public ObjectSet<hr_cu0301_01> hr_cu0301_01 => Set<hr_cu0301_01>();
        public ObjectSet<hr_cu0302> hr_cu0302 => Set<hr_cu0302>();
        public ObjectSet<hr_cu0303> hr_cu0303 => Set<hr_cu0303>();
        public ObjectSet<hr_cu0304> hr_cu0304 => Set<hr_cu0304>();
        public ObjectSet<hr_cu0304_summary> hr_cu0304_summary => Set<hr_cu0304_summary>();
        public ObjectSet<hr_cu0305> hr_cu0305 => Set<hr_cu0305>();
        public ObjectSet<hr_cu0307> hr_cu0307 => Set<hr_cu0307>();
        public ObjectSet<hr_cu0310> hr_cu0310 => Set<hr_cu0310>();
        public ObjectSet<hr_cu0311> hr_cu0311 => Set<hr_cu0311>();
        public ObjectSet<hr_cu0312> hr_cu0312 => Set<hr_cu0312>();
        public ObjectSet<hr_cust_bnft_loantype> hr_cust_bnft_loantype => Set<hr_cust_bnft_loantype>();
        public ObjectSet<hr_cust_md_conf_sub> hr_cust_md_conf_sub => Set<hr_cust_md_conf_sub>();
        public ObjectSet<hr_cust_py_taxbracket2024> hr_cust_py_taxbracket2024 => Set<hr_cust_py_taxbracket2024>();
        public ObjectSet<hr_md_emp_md0001> hr_md_emp_md0001 => Set<hr_md_emp_md0001>();
        public ObjectSet<hr_md_emp_md0002> hr_md_emp_md0002 => Set<hr_md_emp_md0002>();
        public ObjectSet<hr_md_emp_md0003> hr_md_emp_md0003 => Set<hr_md_emp_md0003>();
        public ObjectSet<hr_md_emp_md0004> hr_md_emp_md0004 => Set<hr_md_emp_md0004>();
        public ObjectSet<hr_md_emp_md0005> hr_md_emp_md0005 => Set<hr_md_emp_md0005>();
        public ObjectSet<hr_md_emp_md0015> hr_md_emp_md0015 => Set<hr_md_emp_md0015>();
        public ObjectSet<hr_md_emp_md0016> hr_md_emp_md0016 => Set<hr_md_emp_md0016>();
        public ObjectSet<hr_md_emp_md0017> hr_md_emp_md0017 => Set<hr_md_emp_md0017>();
        public ObjectSet<hr_md_emp_md0018> hr_md_emp_md0018 => Set<hr_md_emp_md0018>();
        public ObjectSet<hr_md_emp_md0019> hr_md_emp_md0019 => Set<hr_md_emp_md0019>();
        public ObjectSet<hr_md_emp_md0025> hr_md_emp_md0025 => Set<hr_md_emp_md0025>();
        public ObjectSet<hr_md_emp_md0033> hr_md_emp_md0033 => Set<hr_md_emp_md0033>();
        public ObjectSet<hr_md_emp_md0035> hr_md_emp_md0035 => Set<hr_md_emp_md0035>();
        public ObjectSet<hr_md_emp_md0039> hr_md_emp_md0039 => Set<hr_md_emp_md0039>();
        public ObjectSet<hr_md_emp_md0125> hr_md_emp_md0125 => Set<hr_md_emp_md0125>();
        public ObjectSet<hr_md_orm_object> hr_md_orm_object => Set<hr_md_orm_object>();
        public ObjectSet<hr_tm_day_type> hr_tm_day_type => Set<hr_tm_day_type>();
        public ObjectSet<hr_tm_public_holiday> hr_tm_public_holiday => Set<hr_tm_public_holiday>();
        public ObjectSet<hr_tm_workschedule_calender> hr_tm_workschedule_calender => Set<hr_tm_workschedule_calender>();
        public ObjectSet<hr_tr0300_new> hr_tr0300_new => Set<hr_tr0300_new>();
        public ObjectSet<hr_tr0301_new> hr_tr0301_new => Set<hr_tr0301_new>();
        public ObjectSet<hr_tr0301_cum_new> hr_tr0301_cum_new => Set<hr_tr0301_cum_new>();
        public ObjectSet<hr_tr0301_retro_new> hr_tr0301_retro_new => Set<hr_tr0301_retro_new>();
        public ObjectSet<hr_tr0302> hr_tr0302 => Set<hr_tr0302>();
        public ObjectSet<hr_tr_payroll_group_maintenance> hr_tr_payroll_group_maintenance => Set<hr_tr_payroll_group_maintenance>();
        public ObjectSet<hr_tr_payroll_period> hr_tr_payroll_period => Set<hr_tr_payroll_period>();

        /// <summary>
        /// Function import mapped to the store procedure ExecuteSQL, which runs the given T-SQL.
        /// </summary>
        public int ExecuteSQL(string SQL)
        {
            // Calls the function import named ExecuteSQL and passes the text as a single parameter
            // named SQL. Both names must match the model's import. The int returned is the row
            // count that ExecuteFunction reports.
            return ExecuteFunction("ExecuteSQL", new ObjectParameter("SQL", SQL));
        }
    }
}
