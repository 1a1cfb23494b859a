-- Schema of ZentaRaModel (src/Database/ZentaRaModel.*), batches split by GO lines.
DROP TABLE IF EXISTS [dbo].[base_cust_parameter]
CREATE TABLE [dbo].[base_cust_parameter] (
    [id] int IDENTITY(1,1) NOT NULL,
    [landscape] nvarchar(255),
    PRIMARY KEY ([id]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_companycode]
CREATE TABLE [dbo].[base_cust_ref_companycode] (
    [landscape] nvarchar(50) NOT NULL,
    [company_code] nvarchar(50) NOT NULL,
    [description] nvarchar(255),
    PRIMARY KEY ([landscape], [company_code]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_currency]
CREATE TABLE [dbo].[base_cust_ref_currency] (
    [landscape] nvarchar(50) NOT NULL,
    [currency_id] nvarchar(50) NOT NULL,
    [currency_name] nvarchar(255),
    PRIMARY KEY ([landscape], [currency_id]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_currency_convert_type]
CREATE TABLE [dbo].[base_cust_ref_currency_convert_type] (
    [landscape] nvarchar(50) NOT NULL,
    [conv_rate_type] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [conv_rate_type]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_currency_rate]
CREATE TABLE [dbo].[base_cust_ref_currency_rate] (
    [landscape] nvarchar(50) NOT NULL,
    [conv_rate_type] nvarchar(50) NOT NULL,
    [curr_from] nvarchar(50) NOT NULL,
    [curr_to] nvarchar(50) NOT NULL,
    [date_rate] nvarchar(50) NOT NULL,
    [amount1] decimal(18,4),
    [amount2] decimal(18,4),
    PRIMARY KEY ([landscape], [conv_rate_type], [curr_from], [curr_to], [date_rate]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_emp_area]
CREATE TABLE [dbo].[base_cust_ref_emp_area] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_area] nvarchar(50) NOT NULL,
    [description] nvarchar(255),
    PRIMARY KEY ([landscape], [emp_area]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_emp_office]
CREATE TABLE [dbo].[base_cust_ref_emp_office] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_subarea] nvarchar(50) NOT NULL,
    [tax_office] nvarchar(255),
    [ump_code] nvarchar(255),
    PRIMARY KEY ([landscape], [emp_subarea]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_emp_status]
CREATE TABLE [dbo].[base_cust_ref_emp_status] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_status] nvarchar(50) NOT NULL,
    [payroll] int NOT NULL,
    PRIMARY KEY ([landscape], [emp_status]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_emp_type]
CREATE TABLE [dbo].[base_cust_ref_emp_type] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_type] nvarchar(50) NOT NULL,
    [default_flag] nvarchar(255),
    PRIMARY KEY ([landscape], [emp_type]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_jamsostek_pension]
CREATE TABLE [dbo].[base_cust_ref_jamsostek_pension] (
    [id] int IDENTITY(1,1) NOT NULL,
    [landscape] nvarchar(255),
    PRIMARY KEY ([id]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_mov_reason]
CREATE TABLE [dbo].[base_cust_ref_mov_reason] (
    [landscape] nvarchar(50) NOT NULL,
    [mov_reason] nvarchar(50) NOT NULL,
    [time_mgt_pay_elem] nvarchar(255),
    [mov_type] nvarchar(255),
    PRIMARY KEY ([landscape], [mov_reason]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_overtimebracket]
CREATE TABLE [dbo].[base_cust_ref_overtimebracket] (
    [landscape] nvarchar(50) NOT NULL,
    [wstype] nvarchar(50) NOT NULL,
    [daytype] nvarchar(50) NOT NULL,
    [wagetype] nvarchar(50) NOT NULL,
    [minimum] nvarchar(50) NOT NULL,
    [maximum] nvarchar(255),
    [intervallow] nvarchar(255),
    [intervalhigh] nvarchar(255),
    PRIMARY KEY ([landscape], [wstype], [daytype], [wagetype], [minimum]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_pay_grade]
CREATE TABLE [dbo].[base_cust_ref_pay_grade] (
    [landscape] nvarchar(50) NOT NULL,
    [pay_grade] nvarchar(50) NOT NULL,
    [description] nvarchar(255),
    PRIMARY KEY ([landscape], [pay_grade]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_payroll_group]
CREATE TABLE [dbo].[base_cust_ref_payroll_group] (
    [landscape] nvarchar(50) NOT NULL,
    [payroll_group] nvarchar(50) NOT NULL,
    [description] nvarchar(255),
    [payroll_period] nvarchar(255),
    [payroll_date] nvarchar(255),
    PRIMARY KEY ([landscape], [payroll_group]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_tax_status]
CREATE TABLE [dbo].[base_cust_ref_tax_status] (
    [code] nvarchar(50) NOT NULL,
    [description] nvarchar(255),
    [tax_category] nvarchar(255),
    PRIMARY KEY ([code]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_ref_ump]
CREATE TABLE [dbo].[base_cust_ref_ump] (
    [ump_code] nvarchar(50) NOT NULL,
    [ump_amount] decimal(18,4),
    PRIMARY KEY ([ump_code]))
GO
DROP TABLE IF EXISTS [dbo].[base_sys_filedata]
CREATE TABLE [dbo].[base_sys_filedata] (
    [landscape] nvarchar(50) NOT NULL,
    [file_name_id] nvarchar(50) NOT NULL,
    [content_type] nvarchar(255),
    [file_data] varbinary(max),
    PRIMARY KEY ([landscape], [file_name_id]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0300]
CREATE TABLE [dbo].[hr_cu0300] (
    [landscape] nvarchar(50) NOT NULL,
    [code] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [description] nvarchar(255),
    [seq] int NOT NULL,
    [valuation] nvarchar(255),
    [overwrite] nvarchar(255),
    [wage_group] nvarchar(255),
    [type] nvarchar(255),
    [regular] nvarchar(255),
    [taxable] nvarchar(255),
    [pretax] nvarchar(255),
    [is_pesangon] nvarchar(255),
    [base] nvarchar(255),
    [persen] decimal(18,4) NOT NULL,
    [add_type] nvarchar(255),
    [ceiling] nvarchar(255),
    [pay_period] nvarchar(255),
    [run_period] nvarchar(255),
    [month_tax] nvarchar(255),
    [cumulative] nvarchar(255),
    [annualized] nvarchar(255),
    [prorate1] nvarchar(255),
    [prorate_type] nvarchar(255),
    [prorate_method] nvarchar(255),
    [wt_foreign] nvarchar(255),
    [wt_foreign_conv_type] nvarchar(255),
    [calculation_description] nvarchar(max),
    PRIMARY KEY ([landscape], [code], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0301]
CREATE TABLE [dbo].[hr_cu0301] (
    [landscape] nvarchar(50) NOT NULL,
    [rule] nvarchar(50) NOT NULL,
    [iteration] int NOT NULL,
    [bracket] bigint NOT NULL,
    [bracket_rate] decimal(18,4) NOT NULL,
    PRIMARY KEY ([landscape], [rule], [iteration]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0301_01]
CREATE TABLE [dbo].[hr_cu0301_01] (
    [id] int IDENTITY(1,1) NOT NULL,
    [landscape] nvarchar(255),
    PRIMARY KEY ([id]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0302]
CREATE TABLE [dbo].[hr_cu0302] (
    [landscape] nvarchar(50) NOT NULL,
    [ptkp_id] nvarchar(50) NOT NULL,
    [ptkp] decimal(18,4) NOT NULL,
    PRIMARY KEY ([landscape], [ptkp_id]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0303]
CREATE TABLE [dbo].[hr_cu0303] (
    [landscape] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [amount] decimal(18,4) NOT NULL,
    PRIMARY KEY ([landscape], [wage_type], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0304]
CREATE TABLE [dbo].[hr_cu0304] (
    [id] int IDENTITY(1,1) NOT NULL,
    [landscape] nvarchar(255),
    [start_date] nvarchar(255),
    [end_date] nvarchar(255),
    [pay_type] nvarchar(255),
    [pay_area] nvarchar(255),
    [pay_class] nvarchar(255),
    [pay_grade] nvarchar(255),
    [wage_type] nvarchar(255),
    [currency] nvarchar(255),
    [amount] decimal(18,4) NOT NULL,
    [description] nvarchar(255),
    [isactive] nvarchar(255),
    [promote_doc] nvarchar(255),
    [created_by] nvarchar(255),
    [created_date] nvarchar(255),
    [change_by] nvarchar(255),
    [change_date] nvarchar(255),
    PRIMARY KEY ([id]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0304_summary]
CREATE TABLE [dbo].[hr_cu0304_summary] (
    [id] int IDENTITY(1,1) NOT NULL,
    [landscape] nvarchar(255),
    [start_date] nvarchar(255),
    [end_date] nvarchar(255),
    [pay_type] nvarchar(255),
    [pay_area] nvarchar(255),
    [pay_class] nvarchar(255),
    [pay_grade_from] nvarchar(255),
    [pay_grade_to] nvarchar(255),
    [wage_type] nvarchar(255),
    [currency] nvarchar(255),
    [amount] decimal(18,4) NOT NULL,
    [description] nvarchar(255),
    [isactive] nvarchar(255),
    [promote_doc] nvarchar(255),
    PRIMARY KEY ([id]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0305]
CREATE TABLE [dbo].[hr_cu0305] (
    [landscape] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [wage_type_cum] nvarchar(50) NOT NULL,
    [percentage] decimal(18,4),
    PRIMARY KEY ([landscape], [wage_type], [wage_type_cum]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0307]
CREATE TABLE [dbo].[hr_cu0307] (
    [landscape] nvarchar(50) NOT NULL,
    [pay_param] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [value] nvarchar(255),
    PRIMARY KEY ([landscape], [pay_param], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0310]
CREATE TABLE [dbo].[hr_cu0310] (
    [landscape] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [base_wage_type] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(255),
    [percentage] decimal(18,4) NOT NULL,
    [min_type] nvarchar(255),
    [min_value] nvarchar(255),
    [max_type] nvarchar(255),
    [max_value] nvarchar(255),
    PRIMARY KEY ([landscape], [wage_type], [base_wage_type], [start_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0311]
CREATE TABLE [dbo].[hr_cu0311] (
    [id] int IDENTITY(1,1) NOT NULL,
    [landscape] nvarchar(255),
    PRIMARY KEY ([id]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cu0312]
CREATE TABLE [dbo].[hr_cu0312] (
    [landscape] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [number_query_param] nvarchar(max),
    PRIMARY KEY ([landscape], [wage_type], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cust_bnft_loantype]
CREATE TABLE [dbo].[hr_cust_bnft_loantype] (
    [id] int IDENTITY(1,1) NOT NULL,
    PRIMARY KEY ([id]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cust_md_conf_sub]
CREATE TABLE [dbo].[hr_cust_md_conf_sub] (
    [landscape] nvarchar(50) NOT NULL,
    [md_type] nvarchar(50) NOT NULL,
    [md_sub] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [md_type], [md_sub]))
GO
DROP TABLE IF EXISTS [dbo].[hr_cust_py_taxbracket2024]
CREATE TABLE [dbo].[hr_cust_py_taxbracket2024] (
    [tax_category] nvarchar(50) NOT NULL,
    [bruto_min_amount] decimal(18,4) NOT NULL,
    [bruto_max_amount] decimal(18,4) NOT NULL,
    [tax_percentage] decimal(18,4) NOT NULL,
    PRIMARY KEY ([tax_category], [bruto_min_amount]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0001]
CREATE TABLE [dbo].[hr_md_emp_md0001] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [full_name] nvarchar(255),
    [tax_number] nvarchar(255),
    [tax_reg_date] nvarchar(50),
    [address] nvarchar(255),
    [gender] nvarchar(50),
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0002]
CREATE TABLE [dbo].[hr_md_emp_md0002] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [pk_status] nvarchar(255),
    [payroll_group] nvarchar(255),
    [employee_area] nvarchar(255),
    [employee_office] nvarchar(255),
    [employee_type] nvarchar(255),
    [employee_subtype] nvarchar(255),
    [employee_status] nvarchar(255),
    [tax_office] nvarchar(255),
    [start_mov_reason] nvarchar(255),
    [company_code] nvarchar(50),
    [position] nvarchar(50),
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0003]
CREATE TABLE [dbo].[hr_md_emp_md0003] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [pay_industry] nvarchar(255),
    [pay_area] nvarchar(255),
    [pay_class] nvarchar(255),
    [pay_grade] nvarchar(255),
    [tax_status] nvarchar(255),
    [payroll_flag] nvarchar(255),
    [dependants] int,
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0004]
CREATE TABLE [dbo].[hr_md_emp_md0004] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [number] decimal(18,4) NOT NULL,
    [amount] nvarchar(255),
    [currency] nvarchar(255),
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date], [wage_type]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0005]
CREATE TABLE [dbo].[hr_md_emp_md0005] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [amount] nvarchar(255),
    [unit] nvarchar(255),
    [duration] int NOT NULL,
    [repeatable] nvarchar(255),
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date], [wage_type]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0015]
CREATE TABLE [dbo].[hr_md_emp_md0015] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [pk_status] nvarchar(255),
    [correction_status] nvarchar(255),
    [payment_up_to] nvarchar(255),
    [retro_date] nvarchar(255),
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0016]
CREATE TABLE [dbo].[hr_md_emp_md0016] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [overtime_type] nvarchar(50) NOT NULL,
    [day_before_flag] nvarchar(255),
    [time_start] nvarchar(50) NOT NULL,
    [time_end] nvarchar(255),
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date], [overtime_type], [time_start]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0017]
CREATE TABLE [dbo].[hr_md_emp_md0017] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [work_schedule] nvarchar(255),
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0018]
CREATE TABLE [dbo].[hr_md_emp_md0018] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0019]
CREATE TABLE [dbo].[hr_md_emp_md0019] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0025]
CREATE TABLE [dbo].[hr_md_emp_md0025] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0033]
CREATE TABLE [dbo].[hr_md_emp_md0033] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0035]
CREATE TABLE [dbo].[hr_md_emp_md0035] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0039]
CREATE TABLE [dbo].[hr_md_emp_md0039] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_emp_md0125]
CREATE TABLE [dbo].[hr_md_emp_md0125] (
    [landscape] nvarchar(50) NOT NULL,
    [emp_id] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [emp_id], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_md_orm_object]
CREATE TABLE [dbo].[hr_md_orm_object] (
    [landscape] nvarchar(50) NOT NULL,
    [class] nvarchar(50) NOT NULL,
    [object] nvarchar(50) NOT NULL,
    [start_date] nvarchar(50) NOT NULL,
    [end_date] nvarchar(50) NOT NULL,
    [description] nvarchar(255),
    PRIMARY KEY ([landscape], [class], [object], [start_date], [end_date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tm_day_type]
CREATE TABLE [dbo].[hr_tm_day_type] (
    [landscape] nvarchar(50) NOT NULL,
    [day_type] nvarchar(50) NOT NULL,
    [flag] nvarchar(255),
    PRIMARY KEY ([landscape], [day_type]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tm_public_holiday]
CREATE TABLE [dbo].[hr_tm_public_holiday] (
    [landscape] nvarchar(50) NOT NULL,
    [date] nvarchar(50) NOT NULL,
    [day_type] nvarchar(255),
    PRIMARY KEY ([landscape], [date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tm_workschedule_calender]
CREATE TABLE [dbo].[hr_tm_workschedule_calender] (
    [landscape] nvarchar(50) NOT NULL,
    [work_schedule] nvarchar(50) NOT NULL,
    [date] nvarchar(50) NOT NULL,
    [day_type] nvarchar(255),
    PRIMARY KEY ([landscape], [work_schedule], [date]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tr0300_new]
CREATE TABLE [dbo].[hr_tr0300_new] (
    [landscape] nvarchar(50) NOT NULL,
    [payroll_key] nvarchar(50) NOT NULL,
    PRIMARY KEY ([landscape], [payroll_key]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tr0301_new]
CREATE TABLE [dbo].[hr_tr0301_new] (
    [landscape] nvarchar(50) NOT NULL,
    [payroll_key] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [employee_id] nvarchar(255),
    [pay_period] nvarchar(255),
    [pay_period_year] nvarchar(255),
    [pay_period_month] nvarchar(255),
    [run_period] nvarchar(255),
    [run_period_year] nvarchar(255),
    [run_period_month] nvarchar(255),
    [rate] nvarchar(255),
    [amount] nvarchar(255),
    PRIMARY KEY ([landscape], [payroll_key], [wage_type]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tr0301_cum_new]
CREATE TABLE [dbo].[hr_tr0301_cum_new] (
    [landscape] nvarchar(50) NOT NULL,
    [payroll_key] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [employee_id] nvarchar(255),
    [pay_period] nvarchar(255),
    [pay_period_year] nvarchar(255),
    [pay_period_month] nvarchar(255),
    [run_period] nvarchar(255),
    [run_period_year] nvarchar(255),
    [run_period_month] nvarchar(255),
    [rate] nvarchar(255),
    [amount] nvarchar(255),
    PRIMARY KEY ([landscape], [payroll_key], [wage_type]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tr0301_retro_new]
CREATE TABLE [dbo].[hr_tr0301_retro_new] (
    [landscape] nvarchar(50) NOT NULL,
    [employee_id] nvarchar(50) NOT NULL,
    [run_period_year] nvarchar(50) NOT NULL,
    [run_period_month] nvarchar(50) NOT NULL,
    [pay_period_year] nvarchar(50) NOT NULL,
    [pay_period_month] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [amount] nvarchar(255),
    PRIMARY KEY ([landscape], [employee_id], [run_period_year], [run_period_month], [pay_period_year], [pay_period_month], [wage_type]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tr0302]
CREATE TABLE [dbo].[hr_tr0302] (
    [landscape] nvarchar(50) NOT NULL,
    [employee_id] nvarchar(50) NOT NULL,
    [run_period_year] nvarchar(50) NOT NULL,
    [run_period_month] nvarchar(50) NOT NULL,
    [run_status] nvarchar(255),
    [run_message] nvarchar(max),
    [log_xml_file] varbinary(max),
    PRIMARY KEY ([landscape], [employee_id], [run_period_year], [run_period_month]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tr_payroll_group_maintenance]
CREATE TABLE [dbo].[hr_tr_payroll_group_maintenance] (
    [landscape] nvarchar(50) NOT NULL,
    [payroll_group] nvarchar(50) NOT NULL,
    [status] nvarchar(255),
    [periode] nvarchar(255),
    [retro_limitation] nvarchar(255),
    [user_change] nvarchar(255),
    [last_change] nvarchar(255),
    PRIMARY KEY ([landscape], [payroll_group]))
GO
DROP TABLE IF EXISTS [dbo].[hr_tr_payroll_period]
CREATE TABLE [dbo].[hr_tr_payroll_period] (
    [landscape] nvarchar(50) NOT NULL,
    [payroll_period] nvarchar(50) NOT NULL,
    [run_period_year] nvarchar(50) NOT NULL,
    [run_period_month] nvarchar(50) NOT NULL,
    [start_date] nvarchar(255),
    [end_date] nvarchar(255),
    PRIMARY KEY ([landscape], [payroll_period], [run_period_year], [run_period_month]))
GO
DROP TABLE IF EXISTS [dbo].[view_hr_tr0301_new]
CREATE TABLE [dbo].[view_hr_tr0301_new] (
    [landscape] nvarchar(50) NOT NULL,
    [payroll_key] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [employee_id] nvarchar(255),
    [pay_period] nvarchar(255),
    [pay_period_year] nvarchar(255),
    [pay_period_month] nvarchar(255),
    [run_period] nvarchar(255),
    [run_period_year] nvarchar(255),
    [run_period_month] nvarchar(255),
    [rate] nvarchar(255),
    [amount] nvarchar(255))
GO
DROP TABLE IF EXISTS [dbo].[view_hr_tr0301_cum_new]
CREATE TABLE [dbo].[view_hr_tr0301_cum_new] (
    [landscape] nvarchar(50) NOT NULL,
    [payroll_key] nvarchar(50) NOT NULL,
    [wage_type] nvarchar(50) NOT NULL,
    [employee_id] nvarchar(255),
    [pay_period] nvarchar(255),
    [pay_period_year] nvarchar(255),
    [pay_period_month] nvarchar(255),
    [run_period] nvarchar(255),
    [run_period_year] nvarchar(255),
    [run_period_month] nvarchar(255),
    [rate] nvarchar(255),
    [amount] nvarchar(255))
GO
DROP TABLE IF EXISTS [dbo].[hr_cust_py_custom_logic_running]
CREATE TABLE [dbo].[hr_cust_py_custom_logic_running] (
    [landscape] nvarchar(50) NOT NULL,
    [logic_group] nvarchar(50) NOT NULL,
    [seq] int NOT NULL,
    [executed] bit,
    [dll_name] nvarchar(255),
    [class_name] nvarchar(255),
    [method_name] nvarchar(255),
    [method_desc] nvarchar(255),
    PRIMARY KEY ([landscape], [logic_group], [seq]))
GO
DROP TABLE IF EXISTS [dbo].[base_cust_dynamic_parameter]
CREATE TABLE [dbo].[base_cust_dynamic_parameter] (
    [landscape] nvarchar(50) NOT NULL,
    [param_name] nvarchar(50) NOT NULL,
    [query_text] nvarchar(max),
    PRIMARY KEY ([landscape], [param_name]))
GO
DROP PROCEDURE IF EXISTS [dbo].[ExecuteSQL]
GO
CREATE PROCEDURE [dbo].[ExecuteSQL] @SQL nvarchar(max)
AS
EXEC(@SQL)
GO
DROP PROCEDURE IF EXISTS [dbo].[ClearPayrollResultSpecific]
GO
-- Deletes one employee's payroll results of one pay period and run period; payroll_key of
-- hr_tr0300_new is employee id (8) + run year + run month + pay year + pay month.
CREATE PROCEDURE [dbo].[ClearPayrollResultSpecific] @landscape nvarchar(50), @emp_id nvarchar(50), @pay_period_month nvarchar(50),
    @pay_period_year nvarchar(50), @run_period_month nvarchar(50), @run_period_year nvarchar(50)
AS
DELETE FROM [dbo].[hr_tr0301_new] WHERE [landscape] = @landscape
    AND [employee_id] = @emp_id
    AND [pay_period_month] = @pay_period_month
    AND [pay_period_year] = @pay_period_year
    AND [run_period_month] = @run_period_month
    AND [run_period_year] = @run_period_year
DELETE FROM [dbo].[hr_tr0301_cum_new] WHERE [landscape] = @landscape
    AND [employee_id] = @emp_id
    AND [pay_period_month] = @pay_period_month
    AND [pay_period_year] = @pay_period_year
    AND [run_period_month] = @run_period_month
    AND [run_period_year] = @run_period_year
DELETE FROM [dbo].[hr_tr0301_retro_new] WHERE [landscape] = @landscape
    AND [employee_id] = @emp_id
    AND [pay_period_month] = @pay_period_month
    AND [pay_period_year] = @pay_period_year
    AND [run_period_month] = @run_period_month
    AND [run_period_year] = @run_period_year
DELETE FROM [dbo].[hr_tr0300_new] WHERE [landscape] = @landscape AND SUBSTRING([payroll_key], 1, 8) = @emp_id
    AND SUBSTRING([payroll_key], 9, 4) = @run_period_year AND SUBSTRING([payroll_key], 13, 2) = @run_period_month
    AND SUBSTRING([payroll_key], 15, 4) = @pay_period_year AND SUBSTRING([payroll_key], 19, 2) = @pay_period_month
GO
DROP PROCEDURE IF EXISTS [dbo].[Rpt_HR_PY_eSPT]
GO
-- Yearly e-SPT 1721-A1 rows: one per employee with results in pay periods of @year, within the id
-- range, whose assignment (md0002) in the last month with results has the company, tax office,
-- status and payroll group asked for; master data are the records of that month. The amounts are
-- those of the wage types that these payroll parameters name. The year's last values in
-- hr_tr0301_cum_new: A1, A7 REGGRSINCOME; A8 IREGGRSINCOME; A9 TOTGRSINCOME; A10 BIAYAJABATANREG;
-- A11 BIAYAJABATANIRREG; A13 = A10 + A11; A14, A16 = A9 - A13. Annual values of the last month's
-- latest run in hr_tr0301_new: A17 PTKP; A18 ANNTAXABLENCOMETOT; A19, A21 ANNTOTTAX. A22, A22b
-- the MONTHTAX of each month's own run (run period = pay period) in hr_tr0301_new, summed;
-- A23 = A21 - A22; the other amounts and flags 0. A procedure cannot
-- decrypt: the amounts must be stored plain, as a deployment without encryption (ENCRYPTPAYROLL
-- "0") stores them.
CREATE PROCEDURE [dbo].[Rpt_HR_PY_eSPT] @landscape nvarchar(50), @company_code nvarchar(50), @tax_office nvarchar(50),
    @year nvarchar(4), @employee_status nvarchar(50), @payroll_group nvarchar(50), @emp_id_beg nvarchar(50), @emp_id_end nvarchar(50)
AS
SELECT '1721-A1', @year, '0', ROW_NUMBER() OVER (ORDER BY r.e), p.tax_number, p.full_name, p.address, o.description, p.gender,
    a.employee_status, t.tax_status, '0', t.tax_status, t.dependants, r.m1, r.m2, '0', c.rgi, '0', 0, 0, 0, 0, 0, c.rgi, c.igi, c.tgi,
    c.fcr, c.fci, 0, c.fcr + c.fci, c.tgi - c.fcr - c.fci, 0, c.tgi - c.fcr - c.fci, y.ptkp, y.atit, y.att, 0, y.att, r.mt, 0, r.mt, y.att - r.mt, 0, '0', '0'
FROM (SELECT n.employee_id e, MIN(n.pay_period_month) m1, MAX(n.pay_period_month) m2, MAX(n.pay_period) m,
        SUM(CASE WHEN w.value IS NULL THEN 0 ELSE CAST(n.amount AS decimal(18, 2)) END) mt
    FROM [dbo].[hr_tr0301_new] n LEFT JOIN [dbo].[hr_cu0307] w ON w.landscape = n.landscape AND w.pay_param = 'MONTHTAX'
        AND w.value = n.wage_type AND n.run_period = n.pay_period AND n.pay_period BETWEEN LEFT(w.start_date, 6) AND LEFT(w.end_date, 6)
    WHERE n.landscape = @landscape AND n.pay_period_year = @year AND n.employee_id BETWEEN @emp_id_beg AND @emp_id_end
    GROUP BY n.employee_id) r
JOIN (SELECT e, SUM(CASE k WHEN 'REGGRSINCOME' THEN v END) rgi, SUM(CASE k WHEN 'IREGGRSINCOME' THEN v END) igi,
        SUM(CASE k WHEN 'TOTGRSINCOME' THEN v END) tgi, SUM(CASE k WHEN 'BIAYAJABATANREG' THEN v END) fcr,
        SUM(CASE k WHEN 'BIAYAJABATANIRREG' THEN v END) fci
    FROM (SELECT c.employee_id e, w.pay_param k, CAST(c.amount AS decimal(18, 2)) v,
            ROW_NUMBER() OVER (PARTITION BY c.employee_id, w.pay_param ORDER BY c.pay_period DESC, c.run_period DESC) i
        FROM [dbo].[hr_tr0301_cum_new] c JOIN [dbo].[hr_cu0307] w ON w.landscape = c.landscape AND w.value = c.wage_type
            AND w.pay_param IN ('REGGRSINCOME', 'IREGGRSINCOME', 'TOTGRSINCOME', 'BIAYAJABATANREG', 'BIAYAJABATANIRREG')
            AND c.pay_period BETWEEN LEFT(w.start_date, 6) AND LEFT(w.end_date, 6)
        WHERE c.landscape = @landscape AND c.pay_period_year = @year) x WHERE i = 1 GROUP BY e) c ON c.e = r.e
CROSS APPLY (SELECT SUM(CASE k WHEN 'PTKP' THEN v END) ptkp, SUM(CASE k WHEN 'ANNTAXABLENCOMETOT' THEN v END) atit, SUM(CASE k WHEN 'ANNTOTTAX' THEN v END) att
    FROM (SELECT w.pay_param k, CAST(n.amount AS decimal(18, 2)) v, RANK() OVER (ORDER BY n.run_period DESC) i
        FROM [dbo].[hr_tr0301_new] n JOIN [dbo].[hr_cu0307] w ON w.landscape = n.landscape AND w.value = n.wage_type
            AND w.pay_param IN ('PTKP', 'ANNTAXABLENCOMETOT', 'ANNTOTTAX') AND n.pay_period BETWEEN LEFT(w.start_date, 6) AND LEFT(w.end_date, 6)
        WHERE n.landscape = @landscape AND n.employee_id = r.e AND n.pay_period = r.m) x WHERE i = 1) y
CROSS APPLY (SELECT TOP 1 * FROM [dbo].[hr_md_emp_md0001] WHERE landscape = @landscape AND emp_id = r.e AND r.m BETWEEN LEFT(start_date, 6) AND LEFT(end_date, 6) ORDER BY start_date DESC) p
CROSS APPLY (SELECT TOP 1 * FROM [dbo].[hr_md_emp_md0002] WHERE landscape = @landscape AND emp_id = r.e AND r.m BETWEEN LEFT(start_date, 6) AND LEFT(end_date, 6) ORDER BY start_date DESC) a
OUTER APPLY (SELECT TOP 1 * FROM [dbo].[hr_md_emp_md0003] WHERE landscape = @landscape AND emp_id = r.e AND r.m BETWEEN LEFT(start_date, 6) AND LEFT(end_date, 6) ORDER BY start_date DESC) t
LEFT JOIN [dbo].[hr_md_orm_object] o ON o.landscape = @landscape AND o.class = 'P' AND o.object = a.position AND r.m BETWEEN LEFT(o.start_date, 6) AND LEFT(o.end_date, 6)
WHERE a.company_code = @company_code AND a.tax_office = @tax_office AND a.employee_status = @employee_status AND a.payroll_group = @payroll_group
ORDER BY r.e
GO
DROP PROCEDURE IF EXISTS [dbo].[Rpt_Product_HR_PY_eSPT_1721_II]
GO
-- Monthly e-SPT 1721 II rows: one per employee with results of run period = pay period = @period
-- (yyyyMM), whose assignment (md0002) in that month has the company, tax office and payroll group
-- asked for; master data are the records of that month. Penghasilan_Bruto is the amount of the
-- wage type that TOTGRSINCOME names, PPh_Terutang that of MONTHTAX, both as stored: plain when
-- ENCRYPTPAYROLL is "0" (a procedure cannot decrypt).
CREATE PROCEDURE [dbo].[Rpt_Product_HR_PY_eSPT_1721_II] @landscape nvarchar(50), @companycode nvarchar(50), @paygroup nvarchar(50),
    @period nvarchar(6), @taxoffice nvarchar(50)
AS
SELECT RIGHT(@period, 2), LEFT(@period, 4), '0', p.tax_number, p.full_name, a.employee_type, t.tax_status, t.dependants, p.tax_reg_date, r.g, r.t
FROM (SELECT n.employee_id e, MAX(CASE w.pay_param WHEN 'TOTGRSINCOME' THEN n.amount END) g, MAX(CASE w.pay_param WHEN 'MONTHTAX' THEN n.amount END) t
    FROM [dbo].[hr_tr0301_new] n JOIN [dbo].[hr_cu0307] w ON w.landscape = n.landscape AND w.value = n.wage_type
        AND w.pay_param IN ('TOTGRSINCOME', 'MONTHTAX') AND @period BETWEEN LEFT(w.start_date, 6) AND LEFT(w.end_date, 6)
    WHERE n.landscape = @landscape AND n.run_period = @period AND n.pay_period = @period GROUP BY n.employee_id) r
CROSS APPLY (SELECT TOP 1 * FROM [dbo].[hr_md_emp_md0001] WHERE landscape = @landscape AND emp_id = r.e AND @period BETWEEN LEFT(start_date, 6) AND LEFT(end_date, 6) ORDER BY start_date DESC) p
CROSS APPLY (SELECT TOP 1 * FROM [dbo].[hr_md_emp_md0002] WHERE landscape = @landscape AND emp_id = r.e AND @period BETWEEN LEFT(start_date, 6) AND LEFT(end_date, 6) ORDER BY start_date DESC) a
OUTER APPLY (SELECT TOP 1 * FROM [dbo].[hr_md_emp_md0003] WHERE landscape = @landscape AND emp_id = r.e AND @period BETWEEN LEFT(start_date, 6) AND LEFT(end_date, 6) ORDER BY start_date DESC) t
WHERE a.company_code = @companycode AND a.tax_office = @taxoffice AND a.payroll_group = @paygroup
ORDER BY r.e
GO
