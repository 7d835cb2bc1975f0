-- The database the program runs on, in plain SQLite: the tables and columns the data access
-- reads and writes, and the stored procedures it calls. SQL Server is played by the
-- SqlServerStandIn provider (stubs/SqlServer), which rewrites the program's T-SQL for SQLite.
-- Make a database with:  sqlite3 <file> < db/schema.sql
--
-- Conventions
--   Types: INTEGER, TEXT, REAL, BLOB; DATETIME columns hold 'yyyy-MM-dd HH:mm:ss[.fffffff]'
--   text (dates the program keeps as 'yyyyMMdd' text are TEXT); UNIQUEIDENTIFIER columns hold
--   Guid text; BIT columns hold 0/1; indicator columns hold 'Y'/'N'.
--   Stored procedures: one row per procedure in standin_procedure.
--     name    the procedure name as called (without dbo.).
--     params  its parameters, comma-separated, each "@name", "@name = <literal default>" (no
--             comma in it) or "@name OUTPUT". A caller must supply every parameter without a
--             default and may supply no other.
--     body    T-SQL statements separated by ';' (quotes doubled inside the SQL literal), run
--             in order with the parameters bound by name. "SET @name = <expression>" assigns
--             a parameter (that is how output parameters get their values); each SELECT gives
--             a result set; any other statement changes data. For example:
--             ('ng_count_logins', '@pi_login, @po_count OUTPUT',
--              'SET @po_count = (SELECT COUNT(*) FROM user_mstr WHERE login_id = @pi_login)')
-- Other helpers' fragments are merged below the sections here, one section per area.

CREATE TABLE standin_procedure (
    name TEXT PRIMARY KEY COLLATE NOCASE,
    params TEXT NOT NULL DEFAULT '',
    body TEXT NOT NULL
);

-- SQL Server's INFORMATION_SCHEMA.PARAMETERS (the stand-in reads INFORMATION_SCHEMA.X as
-- information_schema_x): the declared parameters of the procedures above.
CREATE VIEW information_schema_parameters AS
WITH RECURSIVE split (specific_name, item, rest, ordinal) AS (
    SELECT name, NULL, params || ',', 0 FROM standin_procedure
    UNION ALL
    SELECT specific_name, trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1), ordinal + 1
    FROM split WHERE rest <> ''
)
SELECT specific_name AS SPECIFIC_NAME,
       substr(item, 1, instr(replace(item, '=', ' ') || ' ', ' ') - 1) AS PARAMETER_NAME,
       ordinal AS ORDINAL_POSITION,
       CASE WHEN upper(item) LIKE '% OUT' OR upper(item) LIKE '% OUTPUT' THEN 'INOUT' ELSE 'IN' END AS PARAMETER_MODE
FROM split
WHERE item <> '';

-- Users, security groups and their members (user security).
CREATE TABLE user_mstr (
    user_id INTEGER PRIMARY KEY,
    login_id TEXT NOT NULL,
    password TEXT,
    pin_id TEXT,
    delete_ind TEXT,
    password_expires_ind TEXT,
    date_pwd_expires DATETIME,
    deact_invalid_login_user_ind TEXT,
    first_name TEXT,
    last_name TEXT,
    mi TEXT,
    privacy_level INTEGER
);

CREATE TABLE security_groups (
    group_id INTEGER PRIMARY KEY,
    practice_id TEXT NOT NULL,
    enterprise_id TEXT,
    group_name TEXT
);

CREATE TABLE user_group_xref (
    user_id INTEGER NOT NULL,
    group_id INTEGER NOT NULL,
    PRIMARY KEY (user_id, group_id)
);

-- System settings: one row. timezones_enabled_ind 'Y' turns on per-zone time stamps.
CREATE TABLE sys_info (
    limited_user_lic_ind TEXT,
    timezones_enabled_ind TEXT
);

-- Time zones the server stamps times in: reference id, IANA zone name, abbreviations.
CREATE TABLE tz_reference (
    tz_id INTEGER PRIMARY KEY,
    zone_name TEXT NOT NULL UNIQUE,
    std_abbr TEXT NOT NULL,
    dst_abbr TEXT NOT NULL
);

-- Licences.
CREATE TABLE license_mstr (
    product_id TEXT NOT NULL,
    license_key TEXT NOT NULL
);

CREATE TABLE license_detail (
    product_id TEXT NOT NULL,
    limit_id TEXT NOT NULL,
    limit_value TEXT
);

CREATE TABLE active_stations (
    product_id TEXT NOT NULL,
    user_id INTEGER NOT NULL,
    create_timestamp DATETIME NOT NULL
);

-- SQL Server's process and database lists (master.dbo.sysprocesses, master.dbo.sysdatabases);
-- the stand-in has no other sessions to list.
CREATE TABLE sysprocesses (
    spid INTEGER PRIMARY KEY,
    dbid INTEGER,
    hostname TEXT,
    program_name TEXT
);

CREATE TABLE sysdatabases (
    dbid INTEGER PRIMARY KEY,
    name TEXT NOT NULL
);

-- Tables the GalraNo.iFX caches read (ListCache lists and PreferenceCache groups), plain SQLite.
-- Ids are TEXT (GUIDs as text), flags TEXT ('Y'/'N'), dates DATETIME.

CREATE TABLE IF NOT EXISTS provider_mstr (
    provider_id TEXT,
    first_name TEXT,
    last_name TEXT,
    middle_name TEXT,
    degree TEXT,
    description TEXT,
    email_address TEXT,
    national_provider_id TEXT,
    other_lic_id TEXT,
    other_lic_desc TEXT,
    phone TEXT,
    address_line_1 TEXT,
    address_line_2 TEXT,
    city TEXT,
    state TEXT,
    zip TEXT,
    delete_ind TEXT
);

-- user_mstr is in db/schema.sql; the cache also reads:

CREATE TABLE IF NOT EXISTS erx_provider_mstr (
    provider_id TEXT,
    practice_id TEXT,
    spi_nbr TEXT,
    ss_service_level INTEGER,
    enroll_date DATETIME,
    unenroll_date DATETIME,
    require_supervisor_ind TEXT,
    supervising_provider_id TEXT,
    address_line_1 TEXT,
    address_line_2 TEXT,
    city TEXT,
    state TEXT,
    zip TEXT,
    phone TEXT,
    fax TEXT,
    enterprise_id TEXT
);

CREATE TABLE IF NOT EXISTS provider_practice_mstr (
    provider_id TEXT,
    practice_id TEXT,
    dea_nbr TEXT,
    delete_ind TEXT,
    enterprise_id TEXT,
    attending_ind TEXT,
    enable_paq_ind TEXT
);

CREATE TABLE IF NOT EXISTS location_mstr (
    location_id TEXT,
    location_name TEXT,
    address_line_1 TEXT,
    address_line_2 TEXT,
    city TEXT,
    state TEXT,
    zip TEXT,
    phone TEXT,
    fax TEXT,
    sim_exception_id TEXT,
    delete_ind TEXT,
    place_of_service TEXT
);

CREATE TABLE IF NOT EXISTS pharmacy_mstr (
    pharmacy_id TEXT,
    name TEXT,
    ncpdp_id TEXT,
    address_line_1 TEXT,
    address_line_2 TEXT,
    city TEXT,
    state TEXT,
    phone TEXT,
    pharmacy_model TEXT,
    delete_ind TEXT,
    mail_order_ind TEXT,
    rx_by_fax_ind TEXT,
    surescripts_enroll_date DATETIME,
    surescripts_unenroll_date DATETIME,
    rxhub_enroll_date DATETIME,
    rxhub_unenroll_date DATETIME,
    zip TEXT,
    alt_phone TEXT,
    alt_phone_desc TEXT,
    fax TEXT,
    chief_pharm_name TEXT,
    active_erx_ind TEXT
);

CREATE TABLE IF NOT EXISTS enterprise (
    enterprise_id TEXT,
    enterprise_name TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS diagnosis_code_mstr (
    diagnosis_code_id TEXT,
    diagnosis_code_lib_id TEXT,
    icd9cm_code_id TEXT,
    description TEXT
);

CREATE TABLE IF NOT EXISTS mstr_lists (
    mstr_list_item_id TEXT,
    mstr_list_type TEXT,
    mstr_list_item_desc TEXT,
    list_order TEXT, delete_ind TEXT, show_in_emr_ind TEXT, cache_ind TEXT
);

CREATE TABLE IF NOT EXISTS allergy_type_mstr (
    allergy_type_id INTEGER,
    description TEXT,
    legacy_type_id INTEGER,
    legacy_description TEXT
);

CREATE TABLE IF NOT EXISTS user_provider_relationship (
    relationship_id TEXT,
    relationship_desc TEXT
);

-- security_groups is in db/schema.sql; the cache also reads:

CREATE TABLE IF NOT EXISTS practice (
    practice_id TEXT,
    enterprise_id TEXT,
    practice_name TEXT,
    address_line_1 TEXT,
    address_line_2 TEXT,
    city TEXT,
    state TEXT,
    zip TEXT,
    phone TEXT,
    fax TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS icd9cm_code_mstr (
    icd9cm_code_id TEXT,
    description TEXT,
    eff_date DATETIME,
    exp_date DATETIME,
    icd9cm_code_type TEXT, risk_adjust_code_ind TEXT, nghcc_id TEXT, ngrxhcc_id TEXT
);

CREATE TABLE IF NOT EXISTS user_provider_xref (
    user_id INTEGER,
    provider_id TEXT,
    practice_id TEXT,
    relationship_id TEXT,
    enterprise_id TEXT,
    effective_date DATETIME,
    end_date DATETIME
);

CREATE TABLE IF NOT EXISTS timezone_xref (
    zone_name TEXT,
    windows_zone_name TEXT
);

CREATE TABLE IF NOT EXISTS zip_code_mstr (
    zip TEXT,
    city TEXT,
    state TEXT,
    latitude REAL,
    longitude REAL
);

CREATE TABLE IF NOT EXISTS timezone_location (
    zone_name TEXT,
    country_code TEXT
);

CREATE TABLE IF NOT EXISTS resources (
    resource_id TEXT,
    practice_id TEXT,
    description TEXT,
    details TEXT,
    resource_type TEXT,
    phys_id TEXT,
    user_id INTEGER,
    interval INTEGER,
    avail_holiday_ind TEXT,
    daily_template_ind TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS provider_location_xref (
    provider_id TEXT,
    location_id TEXT
);

CREATE TABLE IF NOT EXISTS local_site (
    site_id TEXT
);

CREATE TABLE IF NOT EXISTS ingredient_list_xref (
    list_seqno INTEGER,
    ingredient_code_seqno INTEGER
);

CREATE TABLE IF NOT EXISTS ingredient_code_mstr (
    seqno INTEGER,
    description TEXT,
    ingredient_code_root INTEGER
);

CREATE TABLE IF NOT EXISTS drug_allergy_mstr (
    drug_allergy_id INTEGER,
    allergy_type_id INTEGER,
    description TEXT
);

CREATE TABLE IF NOT EXISTS config_options (
    app_name TEXT,
    instance_name TEXT,
    key_name TEXT,
    option_value TEXT
);

CREATE TABLE IF NOT EXISTS code_tables (
    code_type TEXT,
    code TEXT,
    description TEXT,
    delete_ind TEXT,
    attribute_1 TEXT
);

CREATE TABLE IF NOT EXISTS allergy_reaction_mstr (
    description TEXT,
    snomed_code TEXT,
    delete_ind TEXT,
    reaction_id TEXT,
    common_flag TEXT
);

CREATE TABLE IF NOT EXISTS allergy_mstr (
    allergy_id TEXT,
    allergy_type_id INTEGER,
    description TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS practice_location_xref (
    practice_id TEXT,
    location_id TEXT
);

CREATE TABLE IF NOT EXISTS payer_mstr (
    payer_id TEXT,
    payer_name TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS modifier_mstr (
    modifier_id TEXT,
    description TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS medication_ingredient_xref (
    concept_id INTEGER,
    allergy_type_id INTEGER,
    hic_list_seqno INTEGER
);

CREATE TABLE IF NOT EXISTS group_perms (
    group_id INTEGER,
    seq_no INTEGER,
    info TEXT
);

CREATE TABLE IF NOT EXISTS diagnosis_status_mstr (
    description TEXT,
    delete_ind TEXT,
    status_id TEXT,
    note TEXT
);

CREATE TABLE IF NOT EXISTS diagnosis_severity_mstr (
    description TEXT,
    delete_ind TEXT,
    severity_id TEXT,
    note TEXT
);

CREATE TABLE IF NOT EXISTS country_code_mstr (
    code TEXT,
    display_name TEXT
);

-- PreferenceCache: one row per stored value; item_name is the key's member name.
CREATE TABLE IF NOT EXISTS practice_pref (
    practice_id TEXT,
    item_name TEXT,
    item_value TEXT
);

CREATE TABLE IF NOT EXISTS practice_defaults (
    practice_id TEXT,
    item_name TEXT,
    item_value TEXT
);

CREATE TABLE IF NOT EXISTS enterprise_pref (
    enterprise_id TEXT,
    item_name TEXT,
    item_value TEXT
);

CREATE TABLE IF NOT EXISTS system_information (
    item_name TEXT,
    item_value TEXT
);

-- Universal preferences are the preference_list rows of user -1.
CREATE TABLE IF NOT EXISTS preferences (
    preference_id INTEGER,
    preference_name TEXT
);

CREATE TABLE IF NOT EXISTS preference_list (
    preference_id INTEGER,
    user_id INTEGER,
    preference_value TEXT
);

-- PreferenceHelper user preferences (also written by the user preferences data access).
CREATE TABLE IF NOT EXISTS user_pref (
    enterprise_id TEXT,
    practice_id TEXT,
    user_id INTEGER,
    item_name TEXT,
    item_value TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

-- Audit events written by GalraNo.Audit.Client (AuditLog): one row per event, one trail row per
-- DataTrail entry (field, old and new value) the event carries.
CREATE TABLE IF NOT EXISTS audit_event (
    audit_id          TEXT NOT NULL PRIMARY KEY,
    context_name      TEXT,
    event_time        DATETIME NOT NULL,
    category          TEXT NOT NULL,
    action            TEXT NOT NULL,
    product_id        TEXT,
    enterprise_id     TEXT,
    practice_id       TEXT,
    user_id           INTEGER,
    user_name         TEXT,
    person_id         TEXT,
    person_name       TEXT,
    item_id           TEXT,
    item_description  TEXT
);
CREATE INDEX IF NOT EXISTS ix_audit_event_person ON audit_event (person_id, event_time);

CREATE TABLE IF NOT EXISTS audit_event_trail (
    audit_id     TEXT NOT NULL REFERENCES audit_event (audit_id),
    seq          INTEGER NOT NULL,
    location     TEXT,
    field        TEXT,
    old_value    TEXT,
    new_value    TEXT,
    description  TEXT,
    PRIMARY KEY (audit_id, seq)
);

-- Tables the page-image paths of GalraNo.Engine.ImageProcessor (047) and
-- GalraNo.DataAccess.ECLPatient (077) read and write, plain SQLite.
-- Ids are TEXT (GUIDs as text), dates DATETIME, blobs BLOB.

-- Per-image preferences; preference_type 1000 rows hold the provider's e-signature
-- ("left;top;width;height;n;name"), keyed by item_id.
CREATE TABLE IF NOT EXISTS imaging_preferences (
    enterprise_id TEXT,
    practice_id TEXT,
    ipreference_id TEXT,
    item_id TEXT,
    preference_type INTEGER,
    preference TEXT,
    page_number INTEGER,
    created_by TEXT,
    modified_by TEXT,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

-- Annotation pages of EHR images, one blob per image page (0-based page_number).
CREATE TABLE IF NOT EXISTS imaging_annotation (
    image_id TEXT,
    page_number INTEGER,
    annotation_blob BLOB,
    create_timestamp DATETIME
);

-- ICS (scanned) documents, their pages and the pages' annotations.
CREATE TABLE IF NOT EXISTS document (
    document_id TEXT,
    delete_ind TEXT,
    description TEXT, doc_number TEXT, create_timestamp DATETIME, create_timestamp_tz INTEGER,
    modify_timestamp DATETIME, modify_timestamp_tz INTEGER, practice_id TEXT, doc_type_id TEXT,
    enterprise_id TEXT
);

CREATE TABLE IF NOT EXISTS page (
    page_id TEXT,
    document_id TEXT,
    sequence_nbr INTEGER,
    location TEXT,
    sub_location TEXT,
    file_name TEXT,
    delete_ind TEXT,
    create_timestamp DATETIME, create_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS ics_annotation (
    annotation_id TEXT,
    document_id TEXT,
    page_id TEXT,
    page_number INTEGER,
    annotation_blob BLOB,
    created_by TEXT,
    modified_by TEXT,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

-- Areas added by the job issues follow, one section each.

-- BEGIN appointments
-- Patients and their appointments: the practice-management history (pat_apt_hist, read by
-- provider) and the scheduler's bookings (appointments, their resources in appointment_members,
-- their event types in events). appt_date is 'yyyyMMdd' text, begintime/endtime 'HHmm' text.
CREATE TABLE IF NOT EXISTS person (
    person_id TEXT,
    last_name TEXT,
    first_name TEXT,
    middle_name TEXT,
    date_of_birth TEXT,
    sex TEXT,
    address_line_1 TEXT,
    address_line_2 TEXT,
    city TEXT,
    state TEXT,
    zip TEXT,
    home_phone TEXT,
    day_phone TEXT,
    image_id TEXT,
    enterprise_chart_ind TEXT, enterprise_id TEXT, practice_id TEXT, site_id TEXT, person_nbr TEXT,
    other_id_number TEXT, suffix TEXT, prefix TEXT, degree TEXT, prior_last_name TEXT,
    country TEXT, county TEXT, country_id TEXT, county_id TEXT, sec_address_line_1 TEXT,
    sec_address_line_2 TEXT, sec_city TEXT, sec_state TEXT, sec_zip TEXT, sec_country_id TEXT,
    sec_county_id TEXT, sec_country TEXT, sec_county TEXT, sec_home_phone TEXT, day_phone_ext TEXT,
    alt_phone TEXT, alt_phone_desc TEXT, alt_phone_ext TEXT, ssn TEXT, marital_status TEXT,
    expired_ind TEXT, expired_date TEXT, smoker_ind TEXT, veteran_ind TEXT, race_id TEXT,
    language_id TEXT, religion_id TEXT, church_id TEXT, race TEXT, language TEXT, religion TEXT,
    church TEXT, student_status TEXT, primarycare_prov_id TEXT, primarycare_prov_name TEXT,
    external_id TEXT, email_address TEXT, int_home_phone TEXT, int_work_phone TEXT, int_zip TEXT,
    created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME,
    row_timestamp DATETIME, nickname TEXT, uds_homeless_status_id TEXT,
    uds_migrant_worker_status_id TEXT, uds_language_barrier_id TEXT,
    uds_primary_med_coverage_id TEXT, note TEXT, contact_seq TEXT, home_phone_comment TEXT,
    day_phone_comment TEXT, alt_phone_comment TEXT, sec_home_phone_comment TEXT,
    email_address_comment TEXT, contact_pref_id TEXT, contact_pref_desc TEXT,
    contact_alert_ind TEXT, uds_pub_hsng_pri_care_id TEXT, uds_school_hlth_ctr_id TEXT,
    self_pay_ind TEXT, uds_race_id TEXT, uds_ethnicity_id TEXT, uds_tribal_affiliation_id TEXT,
    uds_blood_quantum_id TEXT, uds_veteran_status TEXT, uds_consent_to_treat_ind TEXT,
    community_code_old TEXT, create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER,
    mothers_maiden_name TEXT, uds_ihs_elig_status_id TEXT, uds_tribal_class_id TEXT,
    uds_decendancy_id TEXT, uds_consent_to_treat_date TEXT, community_code_id TEXT, ethnicity TEXT,
    ethnicity_id TEXT, cell_phone TEXT, cell_phone_comment TEXT, primary_dental_prov_id TEXT,
    primary_dental_prov_name TEXT
);

CREATE TABLE IF NOT EXISTS patient (
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    privacy_level INTEGER,
    first_office_enc_date TEXT, last_office_enc_date TEXT, next_office_enc_date TEXT,
    pharmacy_code_1_id TEXT, pharmacy_code_2_id TEXT, default_location_id TEXT,
    suppress_billing_ind TEXT, no_unresolved_allergies_ind TEXT, no_active_medications_ind TEXT,
    no_active_problems TEXT, preferred_provider_id TEXT, financial_class TEXT, site_id TEXT,
    med_rec_nbr TEXT, guar_id TEXT, guar_type TEXT, contact_person_id TEXT, user_defined1 TEXT,
    user_defined2 TEXT, user_defined3 TEXT, user_defined4 TEXT, user_defined5 TEXT,
    user_defined6 TEXT, user_defined7 TEXT, user_defined8 TEXT, print_stmt_ind TEXT,
    last_letter_date TEXT, rendering_prov_id TEXT, co_managed_ind TEXT, co_managed_prov_id TEXT,
    mrkt_plan_id TEXT, mrkt_source_id TEXT, mrkt_source_type INTEGER, mrkt_comments TEXT,
    referring_prov_id TEXT, last_print_statement_date TEXT, privacy_notice_code_id TEXT,
    privacy_notice_issued TEXT, privacy_notice_received TEXT, nxmd_enrollment TEXT,
    privacy_notice_notes TEXT, head_of_household_id TEXT, outsource_exempt_ind TEXT,
    mrkt_details TEXT, pharmacy_code_mo_id TEXT, created_by INTEGER, create_timestamp DATETIME,
    modified_by INTEGER, modify_timestamp DATETIME, create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

-- A user's include/exclude flags on a patient (read when the user's share type is not None).
CREATE TABLE IF NOT EXISTS user_person_filter (
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    user_id INTEGER,
    incl_ind TEXT,
    excl_ind TEXT
);

CREATE TABLE IF NOT EXISTS pat_apt_hist (
    pat_apt_hist_id TEXT,
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    provider_id TEXT,
    location_id TEXT,
    appointment_date DATETIME,
    date_cancelled DATETIME,
    reason TEXT,
    appt_subject TEXT,
    room TEXT,
    status TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS appointments (
    appt_id TEXT,
    practice_id TEXT,
    appt_date TEXT,
    begintime TEXT,
    endtime TEXT,
    duration INTEGER,
    event_id TEXT,
    person_id TEXT,
    location_id TEXT,
    rendering_provider_id TEXT,
    description TEXT,
    details TEXT,
    workflow_room TEXT,
    workflow_status TEXT,
    appt_type TEXT,
    cancel_ind TEXT,
    delete_ind TEXT,
    enc_id TEXT,
    modified_by INTEGER,
    modify_timestamp DATETIME,
    resched_ind TEXT
);

CREATE TABLE IF NOT EXISTS appointment_members (
    appt_id TEXT,
    appt_date TEXT,
    practice_id TEXT,
    resource_id TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS events (
    event_id TEXT,
    practice_id TEXT,
    event TEXT,
    event_short TEXT,
    duration INTEGER,
    details TEXT,
    suc_event_id TEXT,
    suppress_appt_reminder_ind TEXT,
    def_class_id TEXT,
    require_linked_appt_ind TEXT,
    print_og_ind TEXT,
    delete_ind TEXT,
    req_note_template_ind TEXT,
    req_marketing_data TEXT,
    color_code INTEGER,
    text_color INTEGER
);
-- END appointments

-- BEGIN licence-settings
-- The site id, database package version and knowledge-base update version the mobile server
-- reports (GalraNo.DataAccess.ApplicationInfo); the licence tables are above (license_mstr, ...).
CREATE TABLE IF NOT EXISTS configuration_options (
    app_name TEXT,
    key_name TEXT,
    option_value TEXT
);

CREATE TABLE IF NOT EXISTS version (
    product_id TEXT,
    version TEXT,
    delete_ind TEXT,
    create_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS btu_version (
    btu_version TEXT,
    create_timestamp DATETIME
);
-- END licence-settings

-- BEGIN tasks-alerts
-- Clinical tasks (user_todo_list; person, patient and user_person_filter are in appointments).
-- Codes: task_assgn 'Y' one assignee, 'G' several or a group, 'A' accepted, ' '/'' none;
-- responce_flag/response 'A' accepted, 'D' rejected by the user, 'X' closed for the others;
-- task_completed '1'/'0'; task_deleted, read_flag, rejected_ind 'Y'/'N'; task_priority
-- 1 high, 2 normal, 3 low; pat_item_type one letter (D, I, S, T, R, U) or ' '.
CREATE TABLE IF NOT EXISTS user_todo_list (
    enterprise_id TEXT,
    practice_id TEXT,
    user_id INTEGER,
    task_id TEXT PRIMARY KEY,
    task_priority INTEGER,
    task_due_date DATETIME,
    task_subj TEXT,
    task_desc TEXT,
    task_assgn TEXT,
    task_owner INTEGER,
    task_completed TEXT,
    task_deleted TEXT,
    read_flag TEXT,
    rejected_ind TEXT,
    pat_acct_id TEXT,
    pat_enc_id TEXT,
    pat_item_type TEXT,
    pat_item_id TEXT,
    pat_item_desc TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

-- A task's individual assignees and their answers.
CREATE TABLE IF NOT EXISTS todo_assign (
    task_id TEXT,
    assigned_to INTEGER,
    responce_flag TEXT,
    responce_date DATETIME
);

-- A task's workgroups, the group's answer, and the answers of the group's members.
CREATE TABLE IF NOT EXISTS group_assign (
    task_id TEXT,
    group_id INTEGER,
    response TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS user_response (
    task_id TEXT,
    user_id INTEGER,
    response TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS task_workgroup_mstr (
    enterprise_id TEXT,
    practice_id TEXT,
    workgroup_id INTEGER,
    workgroup_name TEXT,
    workgroup_desc TEXT,
    workgroup_type INTEGER,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS task_workgroup_user_xref (
    workgroup_id INTEGER,
    user_id INTEGER
);

-- Task categories, a task's categories, and a user's tabs (each showing some categories).
CREATE TABLE IF NOT EXISTS todo_categ_list (
    categ_id TEXT,
    categ_name TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS todo_categ_xref (
    categ_id TEXT,
    task_id TEXT
);

CREATE TABLE IF NOT EXISTS todo_tabs (
    tab_id TEXT,
    tab_name TEXT,
    user_id INTEGER,
    tab_order INTEGER
);

CREATE TABLE IF NOT EXISTS todo_tab_xref (
    tab_id TEXT,
    categ_id TEXT
);

-- Templates a task may be attached to (its name gives the telephone template type).
CREATE TABLE IF NOT EXISTS templates (
    template_id TEXT,
    template_name TEXT,
    template_type TEXT, perm_pos TEXT, template_display_name TEXT, source_template TEXT
);

-- Patient alerts: the alert types, the message templates, a person's alerts, their
-- acknowledgements (audit) and change history; delete_ind, flag_ind, disruptive_ind 'Y'/'N'.
CREATE TABLE IF NOT EXISTS ehr_alerttypes_mstr (
    alerttype_id TEXT,
    alerttype_description TEXT,
    order_nbr INTEGER
);

CREATE TABLE IF NOT EXISTS ehr_alerts_mstr (
    enterprise_id TEXT,
    practice_id TEXT,
    alerttype_id TEXT,
    message_id TEXT,
    description TEXT,
    delete_ind TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS patient_alerts_ehr (
    alert_id TEXT PRIMARY KEY,
    practice_id TEXT,
    person_id TEXT,
    source_type TEXT,
    message_id TEXT,
    user_description TEXT,
    comment TEXT,
    delete_ind TEXT,
    flag_ind TEXT,
    disruptive_ind TEXT,
    acknowledge_by TEXT,
    code TEXT,
    code_system TEXT,
    subtype_id TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz TEXT,
    modify_timestamp_tz TEXT
);

CREATE TABLE IF NOT EXISTS patient_alerts_ehr_audit (
    audit_id TEXT,
    alert_id TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS patient_alerts_ehr_history (
    practice_id TEXT,
    alert_id TEXT,
    seq_num INTEGER,
    source_type TEXT,
    person_id TEXT,
    message_id TEXT,
    message TEXT,
    comment TEXT,
    flag_ind TEXT,
    delete_ind TEXT,
    disruptive_ind TEXT,
    acknowledge_by TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

-- Practice settings: show the billing-side alerts on the info bar ('N' hides them), and the
-- reference-scheduling indicator passed to ng_get_alert_msgs.
CREATE TABLE IF NOT EXISTS patient_info_bar_settings (
    practice_id TEXT,
    show_epm_alerts_ind TEXT,
    phone_template_name TEXT, alt_phone_template_name TEXT, create_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS practice_alerts (
    practice_id TEXT,
    alerts_refschedsysalerts_ind TEXT,
    delete_ind TEXT
);

-- The billing-side alerts of a person, shown in view_ind's views ('C' chart) from start_date to
-- end_date ('yyyyMMdd' text, empty for open-ended); reference_scheduling_ind 'Y' rows are shown
-- only to a practice whose indicator is 'Y'.
CREATE TABLE IF NOT EXISTS epm_alerts (
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    msg_type TEXT,
    alertmessage TEXT,
    view_ind TEXT,
    reference_scheduling_ind TEXT,
    start_date TEXT,
    end_date TEXT,
    delete_ind TEXT
);

INSERT INTO standin_procedure (name, params, body) VALUES ('ng_get_alert_msgs',
    '@pi_practice_id, @pi_src_person_id, @pi_today, @pi_view_ind, @pi_reference_scheduling_ind, @pi_enterprise_id',
    'SELECT msg_type, alertmessage FROM epm_alerts WHERE enterprise_id = @pi_enterprise_id AND practice_id = @pi_practice_id AND person_id = @pi_src_person_id AND (delete_ind IS NULL OR delete_ind = ''N'') AND view_ind LIKE ''%'' + @pi_view_ind + ''%'' AND (reference_scheduling_ind IS NULL OR reference_scheduling_ind <> ''Y'' OR @pi_reference_scheduling_ind = ''Y'') AND (start_date IS NULL OR start_date = '''' OR start_date <= @pi_today) AND (end_date IS NULL OR end_date = '''' OR end_date >= @pi_today) ORDER BY msg_type');
-- END tasks-alerts

-- BEGIN approval-queue
-- The provider approval (sign-off) queue: documents, images, scanned (ICS) documents and lab
-- orders waiting on a provider (paq_provider_id; provider_id for ICS), their sign-off comments,
-- history, the practice's queue map, and a user's custom rules and quick comments.
-- signoff_status 'P' pending, 'A' accepted, 'R' rejected; a lab order is signed off when its
-- ngn_status is 'Signed-Off'. paq_signoff_history.signoff_action 'A', 'R', or 'E' reassigned.
CREATE TABLE IF NOT EXISTS patient_encounter (
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    enc_id TEXT,
    enc_timestamp DATETIME,
    enc_timestamp_tz INTEGER,
    rendering_provider_id TEXT,
    enc_nbr INTEGER, lock_ind TEXT, billable_timestamp DATETIME, clinical_ind TEXT,
    billable_ind TEXT, optical_ind TEXT, location_id TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME, case_id TEXT,
    site_id TEXT, enc_status TEXT, parent_enc_id TEXT, lock_timestamp DATETIME,
    lock_timestamp_tz INTEGER, billable_timestamp_tz INTEGER, remarks TEXT, casemgt_case_id TEXT,
    group_enc_id TEXT, source_product_id TEXT, guar_id TEXT, guar_type TEXT,
    create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER, print_stmt_ind TEXT,
    sim_emr_prompt_ind TEXT, bp_systolic TEXT, bp_diastolic TEXT, pulse TEXT,
    prim_er_billing_status TEXT, sec_er_billing_status TEXT, onset_date TEXT, admit_date TEXT,
    discharge_date TEXT, refer_provider_id TEXT, cob1_payer_id TEXT, cob1_insured_person_id TEXT,
    cob1_person_payer_id TEXT, onset_time TEXT, refer_provider_name TEXT, locked_by INTEGER,
    facility_location_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_documents (
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    enc_id TEXT,
    document_id TEXT,
    document_desc TEXT,
    document_file TEXT,
    file_format TEXT,
    signoff_status TEXT,
    paq_provider_id TEXT,
    app_created_by TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER,
    location TEXT, sub_location TEXT
);

CREATE TABLE IF NOT EXISTS patient_documents_archive (
    archive_doc_id TEXT,
    enterprise_id TEXT,
    practice_id TEXT,
    document_id TEXT,
    document_type TEXT,
    document_desc TEXT,
    document_status TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER,
    binarydata BLOB
);

-- Document permission positions (perm_pos) by document name (description), item_type 'D'.
CREATE TABLE IF NOT EXISTS security_items (
    description TEXT,
    item_type TEXT,
    perm_pos INTEGER,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS patient_images (
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    enc_id TEXT,
    image_id TEXT,
    image_desc TEXT,
    image_file TEXT,
    signoff_status TEXT,
    paq_provider_id TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER,
    orig_image_file TEXT, location TEXT, sub_location TEXT
);

CREATE TABLE IF NOT EXISTS patient_ics_images (
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    enc_id TEXT,
    document_id TEXT,
    provider_id TEXT,
    signoff_status TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

-- Lab orders and their results; a result's abnorm_flags (H, L, HH, LL, A, ...) give the order's
-- queue priority: 1 normal, 2 abnormal, 3 low, 4 high, 5 critical.
CREATE TABLE IF NOT EXISTS lab_nor (
    order_num TEXT,
    enterprise_id TEXT,
    practice_id TEXT,
    person_id TEXT,
    enc_id TEXT,
    test_desc TEXT,
    ordering_provider TEXT,
    paq_provider_id TEXT,
    ngn_status TEXT,
    delete_ind TEXT,
    sign_off_date DATETIME,
    sign_off_date_tz INTEGER,
    sign_off_person TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER,
    ufo_num TEXT, generated_by INTEGER, order_type TEXT, test_location TEXT,
    enc_timestamp DATETIME, test_status TEXT, ng_order_ind TEXT, signoff_comments_ind TEXT,
    documents_ind TEXT, enc_timestamp_tz INTEGER, intrf_msg TEXT,
    lab_id INTEGER -- the performing lab's number, which the order data access (011, 026) reads as an int
);

CREATE TABLE IF NOT EXISTS lab_results_obr_p (
    unique_obr_num TEXT,
    ngn_order_num TEXT,
    delete_ind TEXT,
    obs_batt_id TEXT, test_desc TEXT, coll_date_time DATETIME, create_timestamp DATETIME,
    obr_comment TEXT, order_result_stat TEXT, ng_test_desc TEXT, spec_src_code1 TEXT,
    spec_src_code1_txt TEXT, coll_date_time_tz INTEGER, date_time_reported DATETIME,
    date_time_reported_tz INTEGER, create_timestamp_tz INTEGER, confidential_ind TEXT
);

CREATE TABLE IF NOT EXISTS lab_results_obx (
    unique_obr_num TEXT,
    abnorm_flags TEXT,
    delete_ind TEXT,
    obs_id TEXT, result_desc TEXT, observ_value TEXT, units TEXT, ref_range TEXT, obx_seq_num TEXT,
    obs_date_time DATETIME, create_timestamp DATETIME, result_seq_num TEXT, comment_ind TEXT,
    result_comment TEXT, observ_result_stat TEXT, clinical_name TEXT, prod_id_code1 TEXT,
    prod_id_code1_txt TEXT, prod_id_code1_typ TEXT, obs_date_time_tz INTEGER, loinc_code TEXT,
    perf_org_addr_line_1 TEXT, perf_org_addr_line_2 TEXT, perf_org_addr_city TEXT,
    perf_org_addr_state TEXT, perf_org_addr_zip TEXT
);

CREATE TABLE IF NOT EXISTS lab_order_signoff (
    signoff_id TEXT PRIMARY KEY,
    order_id TEXT,
    author_name TEXT,
    signoff_comment TEXT,
    provider_id TEXT,
    delegate_ind TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

-- Sign-off comments of a non-lab item, all in item_notes ("author<TAB>MM/dd/yyyy hh:mm tt zone",
-- CRLF, the note, further comments after a CRLF); item_type is the item's code (D, I, S).
CREATE TABLE IF NOT EXISTS signoff_queue (
    item_key TEXT PRIMARY KEY,
    user_id INTEGER,
    item_type TEXT,
    item_notes TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS paq_signoff_history (
    unique_id TEXT,
    enterprise_id TEXT,
    practice_id TEXT,
    provider_id TEXT,
    person_id TEXT,
    enc_id TEXT,
    item_type TEXT,
    item_id TEXT,
    item_name TEXT,
    item_file TEXT,
    item_format TEXT,
    signoff_user_id TEXT,
    signoff_action TEXT,
    signoff_desc TEXT,
    reassigned_provider_id TEXT,
    app_created_by TEXT,
    created_by TEXT,
    modified_by TEXT,
    create_timestamp DATETIME,
    modify_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

-- The practice's queue map: an item_type 'L' row puts lab orders in the queue; the 'P' row's
-- item_name 'E' or '*' sends them to the encounter's provider, any other to the ordering one.
CREATE TABLE IF NOT EXISTS signoff_map (
    practice_id TEXT,
    item_type TEXT,
    item_name TEXT
);

-- A user's custom rules (event, item and action types as their labels: 'Accept', 'EHR Documents',
-- 'Create ToDo Task', ...) and quick comments.
CREATE TABLE IF NOT EXISTS paq_custom_rules (
    unique_id TEXT,
    user_id INTEGER,
    practice_id TEXT,
    event_type TEXT,
    item_type TEXT,
    item_desc TEXT,
    action_type TEXT,
    encounter_type TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS paq_quick_comments (
    unique_id TEXT,
    user_id INTEGER,
    practice_id TEXT,
    event_type TEXT,
    item_type TEXT,
    comment_text TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    create_timestamp DATETIME,
    modify_timestamp DATETIME
);

-- The provider's queue for one sign-off status ('P' pending, 'R' rejected): lab orders first
-- (pending only; labs are never rejected), then documents, images and ICS documents, each kind
-- when its flag is 1, in the practice (or all the enterprise's practices).
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_provider_approval_queue',
    '@pi_enterprise_id, @pi_practice_id, @pi_provider_id, @pi_all_practices_flag, @pi_signoff_status, @pi_use_documents_flag, @pi_use_notes_flag, @pi_use_images_flag, @pi_use_ics_flag, @pi_use_labs_flag, @pi_provider_type',
    'SELECT * FROM (
SELECT ''L'' AS [Item Type], o.person_id, o.enc_id, pe.enc_timestamp, o.order_num AS [Unique ID], o.test_desc AS [Item Name], o.test_desc AS [Item Desc],
 (SELECT CAST(ISNULL(MAX(CASE WHEN x.abnorm_flags IN (''HH'', ''LL'', ''AA'', ''>'', ''<'') THEN 5 WHEN x.abnorm_flags = ''H'' THEN 4 WHEN x.abnorm_flags = ''L'' THEN 3 WHEN ISNULL(x.abnorm_flags, '''') NOT IN ('''', ''N'') THEN 2 ELSE 1 END), 1) AS VARCHAR(1))
  FROM lab_results_obr_p r JOIN lab_results_obx x ON x.unique_obr_num = r.unique_obr_num WHERE r.ngn_order_num = o.order_num AND ISNULL(r.delete_ind, ''N'') <> ''Y'' AND ISNULL(x.delete_ind, ''N'') <> ''Y'') AS [Item File],
 NULL AS Format, o.created_by, o.create_timestamp, o.modified_by, o.modify_timestamp, NULL AS app_created_by, o.create_timestamp_tz, o.modify_timestamp_tz, pe.enc_timestamp_tz,
 0 AS perm_pos, NULL AS [Secondary ID], p.last_name, p.first_name, p.middle_name, 0 AS kind_order
FROM lab_nor o JOIN person p ON p.person_id = o.person_id LEFT JOIN patient_encounter pe ON pe.enc_id = o.enc_id
WHERE @pi_use_labs_flag = 1 AND @pi_signoff_status = ''P'' AND ISNULL(o.delete_ind, ''N'') <> ''Y'' AND ISNULL(o.ngn_status, '''') <> ''Signed-Off''
 AND o.enterprise_id = @pi_enterprise_id AND (@pi_all_practices_flag = 1 OR o.practice_id = @pi_practice_id)
 AND ISNULL(o.paq_provider_id, CASE WHEN @pi_provider_type = ''O'' THEN o.ordering_provider ELSE pe.rendering_provider_id END) = @pi_provider_id
 AND EXISTS (SELECT 1 FROM lab_results_obr_p r WHERE r.ngn_order_num = o.order_num AND ISNULL(r.delete_ind, ''N'') <> ''Y'')
UNION ALL
SELECT ''D'', d.person_id, d.enc_id, pe.enc_timestamp, d.document_id, d.document_desc, d.document_desc, d.document_file, d.file_format, d.created_by, d.create_timestamp, d.modified_by, d.modify_timestamp,
 d.app_created_by, d.create_timestamp_tz, d.modify_timestamp_tz, pe.enc_timestamp_tz, ISNULL(s.perm_pos, 0), NULL, p.last_name, p.first_name, p.middle_name, 1
FROM patient_documents d JOIN person p ON p.person_id = d.person_id LEFT JOIN patient_encounter pe ON pe.enc_id = d.enc_id
 LEFT JOIN security_items s ON s.description = d.document_desc AND s.item_type = ''D'' AND s.delete_ind = ''N''
WHERE @pi_use_documents_flag = 1 AND d.signoff_status = @pi_signoff_status AND d.paq_provider_id = @pi_provider_id
 AND d.enterprise_id = @pi_enterprise_id AND (@pi_all_practices_flag = 1 OR d.practice_id = @pi_practice_id)
UNION ALL
SELECT ''I'', i.person_id, i.enc_id, pe.enc_timestamp, i.image_id, i.image_desc, i.image_desc, i.image_file, NULL, i.created_by, i.create_timestamp, i.modified_by, i.modify_timestamp,
 NULL, i.create_timestamp_tz, i.modify_timestamp_tz, pe.enc_timestamp_tz, 0, NULL, p.last_name, p.first_name, p.middle_name, 2
FROM patient_images i JOIN person p ON p.person_id = i.person_id LEFT JOIN patient_encounter pe ON pe.enc_id = i.enc_id
WHERE @pi_use_images_flag = 1 AND i.signoff_status = @pi_signoff_status AND i.paq_provider_id = @pi_provider_id
 AND i.enterprise_id = @pi_enterprise_id AND (@pi_all_practices_flag = 1 OR i.practice_id = @pi_practice_id)
UNION ALL
SELECT ''S'', i.person_id, i.enc_id, pe.enc_timestamp, i.document_id, dc.description, dc.description, NULL, NULL, i.created_by, i.create_timestamp, i.modified_by, i.modify_timestamp,
 NULL, i.create_timestamp_tz, i.modify_timestamp_tz, pe.enc_timestamp_tz, 0, NULL, p.last_name, p.first_name, p.middle_name, 3
FROM patient_ics_images i JOIN document dc ON dc.document_id = i.document_id JOIN person p ON p.person_id = i.person_id LEFT JOIN patient_encounter pe ON pe.enc_id = i.enc_id
WHERE @pi_use_ics_flag = 1 AND i.signoff_status = @pi_signoff_status AND i.provider_id = @pi_provider_id AND ISNULL(dc.delete_ind, ''N'') <> ''Y''
 AND i.enterprise_id = @pi_enterprise_id AND (@pi_all_practices_flag = 1 OR i.practice_id = @pi_practice_id)
) q ORDER BY kind_order, modify_timestamp DESC');
-- END approval-queue

-- BEGIN shared-engines
-- Drug knowledge the medication master (GalraNo.DataAccess.MedicationMaster) and the drug
-- utilization review (GalraNo.DataAccess.DrugUtilizationReview) read: medications by NDC
-- (fdb_medication, fdb_med_single), their ingredients and allergy classes (hiclseqnohic: an
-- ingredient list's ingredients; hictbl: ingredient root; dammstr: allergy group dam_agcsp and
-- cross-sensitivity class dam_agccs), drug interactions (drug_inter_codes ties a code to a
-- gcn_seqno; code c interacts with code 32000 - c), age precautions (ages in days), dosing
-- ranges, drug-condition contraindications (ICD-10 tables) and the DUR audit.
CREATE TABLE IF NOT EXISTS fdb_medication (
    ndc_id TEXT,
    medid INTEGER,
    gcn TEXT,
    gcn_seqno INTEGER,
    hicl_seqno INTEGER,
    hic3 TEXT,
    brand_name TEXT,
    generic_name TEXT,
    generic_indicator INTEGER,
    dose TEXT,
    dose_form_id TEXT,
    dose_form_desc TEXT,
    dose_form_inter TEXT,
    route_id TEXT,
    route_desc TEXT,
    route_abbrev TEXT,
    route_inter TEXT,
    med_class_id TEXT,
    med_cat_class_id TEXT,
    med_cat_class_desc TEXT,
    dea_id TEXT,
    ahfs_class TEXT,
    drug_form_id TEXT,
    awp REAL,
    med_source TEXT,
    available_ind TEXT,
    lblrid TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS fdb_med_single (
    ndc_id TEXT,
    medid INTEGER,
    gcn_seqno INTEGER,
    brand_name TEXT,
    generic_name TEXT,
    dea_id TEXT,
    hicl_seqno INTEGER, generic_indicator INTEGER, route_desc TEXT, available_ind TEXT,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS gcnseqnotbl (
    gcn_seqno INTEGER,
    hicl_seqno INTEGER,
    hic3 TEXT
);

-- Prescribing defaults of a medication (id is fdb_medication.medid); default_generic_ok 'Y'/'N'.
CREATE TABLE IF NOT EXISTS medication_defaults (
    id INTEGER,
    default_qty TEXT,
    default_refills TEXT,
    default_sig TEXT,
    default_generic_ok TEXT
);

-- Dosing ranges by gcn_seqno: adult (rmmadma1), geriatric (rmmgdma0), pediatric by age in days.
CREATE TABLE IF NOT EXISTS rmmadma1 (
    gcn_seqno INTEGER,
    mma_mnd REAL,
    mma_mndu TEXT,
    mma_mnu REAL,
    mma_mnuf TEXT,
    mma_mxd REAL,
    mma_mxu REAL
);

CREATE TABLE IF NOT EXISTS rmmgdma0 (
    gcn_seqno INTEGER,
    mmg_mnd REAL,
    mmg_mndu TEXT,
    mmg_mnu REAL,
    mmg_mnuf TEXT,
    mmg_mxd REAL,
    mmg_mxu REAL
);

CREATE TABLE IF NOT EXISTS ped_dosing (
    gcn_seqno INTEGER,
    pdm_mnage INTEGER,
    pdm_mxage INTEGER,
    pdm_mnd REAL,
    doseu_desc TEXT,
    pdm_mnu REAL,
    unitf_desc TEXT,
    pdm_mxd REAL,
    pdm_mxu REAL,
    pdm_nted REAL,
    pdm_ntedu TEXT,
    ntedu_desc TEXT,
    pdm_nteu REAL,
    pdm_nteuf TEXT,
    nteuf_desc TEXT
);

CREATE TABLE IF NOT EXISTS hiclseqnohic (
    hicl_seqno INTEGER,
    hic_seqn INTEGER
);

CREATE TABLE IF NOT EXISTS hictbl (
    hic_seqn INTEGER,
    hic_root INTEGER,
    hic_desc TEXT
);

CREATE TABLE IF NOT EXISTS dammstr (
    hic_seqn INTEGER,
    dam_agcsp INTEGER,
    dam_agccs INTEGER
);

CREATE TABLE IF NOT EXISTS damagcdesc (
    dam_agcsp INTEGER,
    dam_agcspd TEXT
);

CREATE TABLE IF NOT EXISTS damacsdesc (
    dam_agccs INTEGER,
    dam_agccsd TEXT
);

CREATE TABLE IF NOT EXISTS drug_inter_master (
    di_code INTEGER,
    di_desc TEXT,
    sig_lvl INTEGER,
    mono_id INTEGER,
    clinical_effect TEXT
);

CREATE TABLE IF NOT EXISTS drug_inter_codes (
    di_code INTEGER,
    gcn_seqno INTEGER
);

CREATE TABLE IF NOT EXISTS drug_inter_mono (
    mono_id INTEGER,
    mono_section TEXT,
    mono_line INTEGER,
    mono_desc TEXT
);

CREATE TABLE IF NOT EXISTS radimef0 (
    adi_efftc TEXT,
    adi_efftxt TEXT
);

CREATE TABLE IF NOT EXISTS rpedima0 (
    pedi_code INTEGER,
    pedi_desc TEXT,
    pedi_sl INTEGER,
    pedi_minag INTEGER,
    pedi_maxag INTEGER,
    pedi_prctn TEXT
);

CREATE TABLE IF NOT EXISTS rpedigc0 (
    pedi_code INTEGER,
    gcn_seqno INTEGER
);

CREATE TABLE IF NOT EXISTS rgerima0 (
    geri_code INTEGER,
    geri_desc TEXT,
    geri_sl INTEGER,
    geri_rnl TEXT,
    geri_hep TEXT,
    geri_card TEXT,
    geri_pulm TEXT,
    geri_neur TEXT,
    geri_end TEXT,
    geri_cmnt TEXT
);

CREATE TABLE IF NOT EXISTS rgerigc0 (
    geri_code INTEGER,
    gcn_seqno INTEGER
);

-- Drug-condition contraindications, ICD-10 form (the review uses it when rfmlisr1 and rfmlisx0
-- both exist): search code -> related condition (rfmlisr1, minus the rfmlisx0 exclusions),
-- condition -> drug groups with severity (rddcmma1), drug group -> gcn_seqno (rddcmg0).
CREATE TABLE IF NOT EXISTS rfmlisr1 (
    search_icd_cd TEXT,
    icd_cd_type TEXT,
    related_dxid INTEGER,
    fml_clin_code TEXT,
    fml_nav_code INTEGER
);

CREATE TABLE IF NOT EXISTS rfmlisx0 (
    search_icd_cd TEXT,
    icd_cd_type TEXT,
    related_dxid INTEGER,
    fml_clin_code TEXT,
    clin_drug_group INTEGER
);

CREATE TABLE IF NOT EXISTS rfmldx0 (
    dxid INTEGER,
    dxid_desc56 TEXT
);

CREATE TABLE IF NOT EXISTS rddcmma1 (
    ddxcn INTEGER,
    dxid INTEGER,
    ddxcn_sl INTEGER
);

CREATE TABLE IF NOT EXISTS rddcmg0 (
    ddxcn INTEGER,
    gcn_seqno INTEGER
);

-- A provider's stock reasons for overriding a DUR warning (in_use_ind 'Y'/'N').
CREATE TABLE IF NOT EXISTS dur_audit_override_xref (
    provider_id TEXT,
    sort_order INTEGER,
    comments TEXT,
    in_use_ind TEXT
);

-- SQL Server's sysobjects (name, xtype 'U' table, 'V' view) over SQLite's catalogue.
CREATE VIEW IF NOT EXISTS sysobjects AS
SELECT name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE type END AS xtype FROM sqlite_master;

-- DUR events: one row per warning shown, overridden or cancelled (and per allergy review), under
-- its audit id; event_type_id is the EventType number, event_data the cause.
CREATE TABLE IF NOT EXISTS dur_audit (
    audit_id TEXT,
    uniq_id TEXT,
    created_by INTEGER,
    modified_by INTEGER,
    event_type_id INTEGER,
    event_data TEXT,
    event_text TEXT,
    dur_source INTEGER,
    dur_action INTEGER,
    causative_agent TEXT,
    override_text TEXT,
    create_timestamp DATETIME,
    create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

-- One DUR event (a warning shown, overridden or a cancelled prescription) under its audit id.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_med_audit_dur',
    '@po_result_code OUTPUT, @po_result_message OUTPUT, @uniq_audit_id, @created_by, @event_type_id, @dur_source, @dur_action, @event_data, @event_text, @uniq_event_id, @causative_agent, @override_text, @create_timestamp_tz, @modify_timestamp_tz',
    'INSERT INTO dur_audit (audit_id, uniq_id, created_by, modified_by, event_type_id, event_data, event_text, dur_source, dur_action, causative_agent, override_text, create_timestamp, create_timestamp_tz, modify_timestamp_tz) VALUES (@uniq_audit_id, @uniq_event_id, @created_by, @created_by, @event_type_id, @event_data, @event_text, @dur_source, @dur_action, @causative_agent, @override_text, GETDATE(), @create_timestamp_tz, @modify_timestamp_tz); SET @po_result_code = 0; SET @po_result_message = ''''');
-- END shared-engines

-- BEGIN clinical-chart
-- The clinical chart (081 and the person, problem, vital sign and application info data access):
-- person and patient rows, encounters, allergies, diagnoses, procedures, medications, orders and
-- results, histories, documents and telephone calls. Counters (system_counters) hand out encounter,
-- account and medical record numbers. User-defined functions are rows of standin_function (name, params, body:
-- one SQL expression over the params), which the stand-in inlines where the SQL calls dbo.<name>(...).
CREATE TABLE IF NOT EXISTS standin_function (
    name TEXT PRIMARY KEY COLLATE NOCASE,
    params TEXT NOT NULL DEFAULT '',
    body TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS system_counters (
    counter_type TEXT PRIMARY KEY,
    counter_nbr INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS accounts (
    acct_id TEXT, enterprise_id TEXT, practice_id TEXT, site_id TEXT, acct_nbr INTEGER, guar_id TEXT,
    guar_type TEXT, created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER,
    modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS encounters_ud_specific (
    practice_id TEXT, enc_id TEXT, ud_specific1 TEXT, ud_specific2 TEXT, ud_specific3 TEXT, ud_specific4 TEXT,
    ud_specific5 TEXT, ud_specific6 TEXT, ud_specific7 TEXT, ud_specific8 TEXT, ud_specific9 TEXT,
    ud_specific10 TEXT, ud_specific11 TEXT, ud_specific12 TEXT, ud_specific13 TEXT, ud_specific14 TEXT,
    ud_specific15 TEXT, ud_specific16 TEXT, ud_specific17 TEXT, ud_specific18 TEXT, ud_specific19 TEXT,
    ud_specific20 TEXT, ud_specific21 TEXT, ud_specific22 TEXT, ud_specific23 TEXT, ud_specific24 TEXT,
    ud_specific25 TEXT, ud_specific26 TEXT, ud_specific27 TEXT, ud_specific28 TEXT, ud_specific29 TEXT,
    ud_specific30 TEXT, ud_specific31 TEXT, ud_specific32 TEXT, ud_specific33 TEXT, ud_specific34 TEXT,
    ud_specific35 TEXT, ud_specific36 TEXT, ud_specific37 TEXT, ud_specific38 TEXT, ud_specific39 TEXT,
    ud_specific40 TEXT, ud_specific41 TEXT, ud_specific42 TEXT, ud_specific43 TEXT, ud_specific44 TEXT,
    ud_specific45 TEXT, ud_specific46 TEXT, ud_specific47 TEXT, ud_specific48 TEXT, ud_specific49 TEXT,
    ud_specific50 TEXT, create_timestamp DATETIME, created_by INTEGER, modify_timestamp DATETIME,
    modified_by INTEGER, create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS patient_reports (
    report_desc TEXT, report_id TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_email (
    email_desc TEXT, email_id TEXT, email_file TEXT, location TEXT, sub_location TEXT, enterprise_id TEXT,
    practice_id TEXT, person_id TEXT, enc_id TEXT,
    created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME,
    create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS patient_problems (
    uniq_id TEXT, enterprise_id TEXT, practice_id TEXT, concept_id TEXT, description TEXT,
    fully_specified_name TEXT, side_id TEXT, site TEXT, onset_date TEXT, last_addressed_date TEXT,
    resolved_date TEXT, resolved_reason TEXT, resolved_by INTEGER, problem_status_id TEXT,
    clinical_status_id TEXT, chronic_ind TEXT, secondary_condition_ind TEXT, location_id TEXT,
    provider_id TEXT, recorded_elsewhere_ind TEXT, recorded_elsewhere_source TEXT, created_by INTEGER,
    modified_by INTEGER, create_timestamp DATETIME, create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER,
    modify_timestamp DATETIME, concept_effdate TEXT, concept_expdate TEXT, person_id TEXT, delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS extract_snomed_concept (
    conceptcode TEXT
);

CREATE TABLE IF NOT EXISTS tracked_problem_xref (
    problem_id TEXT, user_id INTEGER, created_by INTEGER, modified_by INTEGER
);

CREATE TABLE IF NOT EXISTS encounter_diags (
    practice_id TEXT, enc_id TEXT, person_id TEXT, icd9cm_code_id TEXT, icd9cm_code_desc TEXT, seq_nbr TEXT,
    create_timestamp DATETIME, created_by INTEGER, modify_timestamp DATETIME, modified_by INTEGER
);

CREATE TABLE IF NOT EXISTS encounter_payer (
    enterprise_id TEXT, practice_id TEXT, enc_id TEXT, person_payer_id TEXT, person_id TEXT,
    insured_person_id TEXT, encounter_copay_amt TEXT, ins_type TEXT, claim_type TEXT, payer_id TEXT,
    notify_user_id TEXT, verify_date TEXT, precert_nbr TEXT, cob TEXT, release_of_info TEXT, pro_date TEXT,
    pro_procedure TEXT, pro_state TEXT, opt_claim_value_1 TEXT, notify_date TEXT, verify_user_id TEXT,
    gabetterhealth_nbr TEXT, use_rem_enc_auth_ind TEXT, auth_code_id TEXT, create_timestamp DATETIME,
    created_by INTEGER, modify_timestamp DATETIME, modified_by INTEGER
);

CREATE TABLE IF NOT EXISTS person_payer (
    policy_exp_date TEXT, policy_eff_date TEXT, delete_ind TEXT, active_ind TEXT, payer_id TEXT,
    person_payer_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_group_members (
    person_id TEXT, group_id TEXT
);

CREATE TABLE IF NOT EXISTS encounter_audit (
    enterprise_id TEXT, practice_id TEXT, uniq_id TEXT, person_id TEXT, enc_id TEXT, enc_create_time TEXT,
    enc_modify_time TEXT, user_id INTEGER, audit_type TEXT, audit_timestamp DATETIME,
    enc_create_time_tz INTEGER, enc_modify_time_tz INTEGER, audit_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS claims (
    enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_allergy (
    uniq_id TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT, allergy_id TEXT,
    rxn_desc TEXT, date_onset TEXT, date_resolved TEXT, allergy_type TEXT, allergy_comment TEXT,
    provider_id TEXT, location_id TEXT, created_by INTEGER, create_timestamp DATETIME,
    create_timestamp_tz INTEGER, modified_by INTEGER, modify_timestamp DATETIME, modify_timestamp_tz INTEGER,
    allergy_type_id INTEGER, source_product_id TEXT, intolerance_ind TEXT, causative_agent TEXT,
    severity_code TEXT, row_timestamp DATETIME, audit_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_allergy_reactions (
    patient_allergy_id TEXT, reaction_desc TEXT, reaction_code TEXT, created_by INTEGER, modified_by INTEGER,
    create_timestamp DATETIME, modify_timestamp DATETIME, severity_code TEXT, rank INTEGER
);

CREATE TABLE IF NOT EXISTS allergy_delete_reason (
    comments TEXT, Provider_Id TEXT, sort_order INTEGER, in_use_ind TEXT, created_by INTEGER,
    modified_by INTEGER
);

CREATE TABLE IF NOT EXISTS patient_diagnosis (
    enterprise_id TEXT, practice_id TEXT, person_id TEXT, uniq_id TEXT, enc_id TEXT, provider_id TEXT,
    location_id TEXT, status_id TEXT, severity_id TEXT, diagnosis_code_id TEXT, icd9cm_code_id TEXT,
    description TEXT, date_onset_sympt TEXT, date_diagnosed TEXT, date_resolved TEXT, note TEXT,
    dx_priority INTEGER, encounter_dx_priority INTEGER, source_product_id TEXT, created_by INTEGER,
    modified_by INTEGER, create_timestamp DATETIME, modify_timestamp DATETIME, create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER, row_timestamp DATETIME, chronic_ind TEXT, diagnosis_code_lib_id TEXT,
    recorded_elsewhere_ind TEXT, nghcc_id TEXT, ngrxhcc_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_procedure (
    uniq_id TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT, service_item_lib_id TEXT,
    service_item_id TEXT, service_item_desc TEXT, service_date TEXT, cpt4_code_id TEXT, provider_id TEXT,
    location_id TEXT, modifier_id_1 TEXT, modifier_id_2 TEXT, modifier_id_3 TEXT, modifier_id_4 TEXT,
    diagnosis_code_id_1 TEXT, diagnosis_code_id_2 TEXT, diagnosis_code_id_3 TEXT, diagnosis_code_id_4 TEXT,
    diagnosis_code_id_5 TEXT, diagnosis_code_id_6 TEXT, diagnosis_code_id_7 TEXT, diagnosis_code_id_8 TEXT,
    diagnosis_code_lib_id_1 TEXT, diagnosis_code_lib_id_2 TEXT, diagnosis_code_lib_id_3 TEXT,
    diagnosis_code_lib_id_4 TEXT, diagnosis_code_lib_id_5 TEXT, diagnosis_code_lib_id_6 TEXT,
    diagnosis_code_lib_id_7 TEXT, diagnosis_code_lib_id_8 TEXT, place_of_service TEXT, units TEXT,
    amount TEXT, suppress_billing_ind TEXT, tooth TEXT, surface TEXT, quadrant TEXT, delete_ind TEXT,
    note TEXT, source_product_id TEXT, created_by INTEGER, modified_by INTEGER, create_timestamp DATETIME,
    modify_timestamp DATETIME, create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER, date_resolved TEXT,
    row_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS patient_medication (
    uniq_id TEXT, created_by INTEGER, create_timestamp DATETIME, create_timestamp_tz INTEGER,
    modified_by INTEGER, modify_timestamp DATETIME, modify_timestamp_tz INTEGER, person_id TEXT, enc_id TEXT,
    enterprise_id TEXT, practice_id TEXT, location_id TEXT, provider_id TEXT, medication_name TEXT,
    ndc_id TEXT, gcn_seqno INTEGER, start_date TEXT, date_stopped TEXT, sig_codes TEXT, rx_quanity TEXT,
    rx_refills TEXT, generic_ok_ind TEXT, samples_ind TEXT, dispense_as_writtn_ind TEXT, org_refills TEXT,
    date_last_refilled TEXT, sig_desc TEXT, prescribed_else_ind TEXT, rx_units TEXT, rx_comment TEXT,
    rx_special_instruction TEXT, print_spanish_ind TEXT, selected_generic_ind TEXT, diagnosis_code_id TEXT,
    diagnosis_code_id2 TEXT, diagnosis_code_id3 TEXT, reprndc_ind TEXT, prn_ind TEXT, prn_reason TEXT,
    formulary_id TEXT, Formu_Override_code TEXT, Formu_Override_text TEXT, original_rx_ndc TEXT,
    formu_status TEXT, dur_audit_mask INTEGER, dur_audit_id TEXT, send_audit_id TEXT, last_audit_type TEXT,
    lot_number TEXT, expiration_date TEXT, renew_parent_id TEXT, ng_med_rx_unit_code TEXT, old_uniq_id TEXT,
    rx_renew_note TEXT, poeostrid TEXT, refill_limit TEXT, refill_limit_date TEXT,
    prescribed_else_location TEXT, prior_auth_ind TEXT, prior_auth_id TEXT, prior_auth_date TEXT,
    privacy_ind TEXT, refills_left TEXT, custom_dosage_order_id TEXT, auto_calc_ind TEXT, pbm_id TEXT,
    formu_data TEXT, formu_summ_data TEXT, source_product_id TEXT, medid INTEGER,
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS prescription_audit (
    create_timestamp DATETIME, operation_type TEXT, destination TEXT, uniq_id TEXT,
    operation_id TEXT, enc_id TEXT, medication_uniq_id TEXT, destination_2 TEXT,
    created_by INTEGER, gcn INTEGER, export_id TEXT, pres_desc TEXT, create_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS med_rx_notes (
    note_id TEXT, note_type TEXT, note TEXT, medication_id TEXT, created_by INTEGER, modified_by INTEGER,
    create_timestamp DATETIME, modify_timestamp DATETIME, create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS active_modules (
    active_module_id TEXT, user_id INTEGER, person_id TEXT, workstation_id TEXT, module_id INTEGER,
    created_by INTEGER, modified_by INTEGER, create_timestamp DATETIME, modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS telephone_med_quest_ (
    enc_id TEXT, txt_contact_type TEXT, txt_call_time TEXT, chk_patient TEXT, txt_name TEXT,
    txt_relationship TEXT, txt_urgency TEXT, txt_concern TEXT, txt_duration TEXT, txt_comment TEXT,
    chk_sched_appt TEXT, txt_appt_when TEXT, chk_referral TEXT, txt_send_ref TEXT, chk_new_med TEXT,
    txt_new_med TEXT, chk_adjust_med TEXT, txt_adjust_med TEXT, chk_send_results TEXT, txt_test_resul TEXT,
    chk_counsel_pt TEXT, txt_counsel_pt TEXT, chk_other_action TEXT, txt_other TEXT,
    opt_preferred_contact TEXT, txt_task_priority TEXT, chk_com_appt TEXT, chk_com_referral TEXT,
    chk_com_new_med TEXT, chk_com_adjust TEXT, chk_com_send_res TEXT, chk_com_counsel TEXT,
    chk_com_other TEXT, txt_call_date TEXT, txt_phone_other TEXT, txt_phone_other_ext TEXT,
    chk_already_saved TEXT, txt_call_takenby TEXT, txt_tasked_to TEXT, txt_call_takenby_uid TEXT,
    txt_tasked_to_uid TEXT, txt_call_type TEXT,
    enterprise_id TEXT, practice_id TEXT, person_id TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME,
    create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS telephone_call_ (
    opt_medquest_status TEXT, enc_id TEXT, opt_medmngt_status TEXT, chk_rx_renewal_dp TEXT,
    opt_outgoingcall_status TEXT, opt_other_status TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT,
    msg_date TEXT, mas_time TEXT, taken_by TEXT, created_by INTEGER, create_timestamp DATETIME,
    modified_by INTEGER, modify_timestamp DATETIME, create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER,
    call_details TEXT, chk_med_quest_dp TEXT, chk_outgoing_call_dp TEXT, chk_other_dp TEXT
);

CREATE TABLE IF NOT EXISTS telephone_med_mngt_ (
    txt_contact_type TEXT, txt_call_time TEXT, chk_patient TEXT, txt_name TEXT, txt_relationship TEXT,
    txt_urgency TEXT, txt_concern TEXT, txt_duration TEXT, txt_comment TEXT, opt_preferred_contact TEXT,
    txt_task_priority TEXT, txt_call_date TEXT, txt_phone_other TEXT, txt_phone_other_ext TEXT,
    txt_call_takenby TEXT, txt_tasked_to TEXT, txt_call_takenby_uid TEXT, txt_tasked_to_uid TEXT,
    txt_call_type TEXT, txt_contact_type_hld TEXT, txt_relationship_hld TEXT, txt_initial_user_name TEXT,
    pre_pharmacy TEXT, RxRefill_PharSelect TEXT, chk_req_notification TEXT, txt_notification TEXT,
    txt_return_call TEXT, txt_ext TEXT, txt_email TEXT, txt_med TEXT, txt_med2 TEXT, txt_med3 TEXT,
    txt_med4 TEXT, txt_med5 TEXT, txt_med6 TEXT, opt_med_pop TEXT, opt_med_pop1 TEXT, opt_med_pop2 TEXT,
    opt_med_pop3 TEXT, opt_med_pop4 TEXT, opt_med_pop5 TEXT, opt_med_pop6 TEXT, txt_strength1 TEXT,
    txt_strength2 TEXT, txt_strength3 TEXT, txt_strength4 TEXT, txt_strength5 TEXT, txt_strength6 TEXT,
    txt_com_qu_ref1 TEXT, txt_com_qu_ref2 TEXT, txt_com_qu_ref3 TEXT, txt_com_qu_ref4 TEXT,
    txt_com_qu_ref5 TEXT, txt_com_qu_ref6 TEXT, chk_not_approved TEXT, chk_not_approved2 TEXT,
    chk_not_approved3 TEXT, chk_not_approved4 TEXT, chk_not_approved5 TEXT, chk_not_approved6 TEXT,
    chk_e_rx TEXT, chk_e_rx2 TEXT, chk_e_rx3 TEXT, chk_e_rx4 TEXT, chk_e_rx5 TEXT, chk_e_rx6 TEXT,
    chk_printed TEXT, chk_printed2 TEXT, chk_printed3 TEXT, chk_printed4 TEXT, chk_printed5 TEXT,
    chk_printed6 TEXT, chk_approved TEXT, chk_approved2 TEXT, chk_approved3 TEXT, chk_approved4 TEXT,
    chk_approved5 TEXT, chk_approved6 TEXT, chk_appt_sched TEXT, chk_appt_sched2 TEXT, chk_appt_sched3 TEXT,
    chk_appt_sched4 TEXT, chk_appt_sched5 TEXT, chk_appt_sched6 TEXT, chk_call TEXT, chk_call2 TEXT,
    chk_call3 TEXT, chk_call4 TEXT, chk_call5 TEXT, chk_call6 TEXT, chk_fax TEXT, chk_fax2 TEXT,
    chk_fax3 TEXT, chk_fax4 TEXT, chk_fax5 TEXT, chk_fax6 TEXT, enc_id TEXT, person_id TEXT,
    modified_by INTEGER, modify_timestamp DATETIME, modify_timestamp_tz INTEGER,
    enterprise_id TEXT, practice_id TEXT, created_by INTEGER, create_timestamp DATETIME,
    create_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS telephone_med_prescribe_ (
    txt_sig_desc1 TEXT, txt_sig_desc2 TEXT, txt_sig_desc3 TEXT, txt_sig_desc5 TEXT, txt_sig_desc6 TEXT,
    txt_sig_desc7 TEXT, enc_id TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME, create_timestamp_tz INTEGER,
    modify_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS patient_ (
    pharm_1 TEXT, pharm_phone1 TEXT, pharm1Fax TEXT, pharm_2 TEXT, pharm_phone2 TEXT, pharm2Fax TEXT,
    person_id TEXT, cell_phone TEXT, enterprise_id TEXT, practice_id TEXT, DiabeticFlag TEXT
);

CREATE TABLE IF NOT EXISTS telephone_outgoing_ (
    enc_id TEXT, txt_contact_type TEXT, txt_call_time TEXT, chk_patient TEXT, txt_name TEXT,
    txt_relationship TEXT, txt_urgency TEXT, txt_comment TEXT, chk_action_1 TEXT, txt_actions_1 TEXT,
    chk_action_2 TEXT, txt_actions_2 TEXT, chk_action_3 TEXT, txt_actions_3 TEXT, chk_action_4 TEXT,
    txt_actions_4 TEXT, chk_action_5 TEXT, txt_actions_5 TEXT, chk_action_6 TEXT, txt_actions_6 TEXT,
    opt_preferred_contact TEXT, txt_task_priority TEXT, txt_call_date TEXT, txt_phone_other TEXT,
    txt_phone_other_ext TEXT, chk_already_saved TEXT, txt_call_takenby TEXT, txt_tasked_to TEXT,
    txt_call_takenby_uid TEXT, txt_tasked_to_uid TEXT, txt_call_type TEXT,
    enterprise_id TEXT, practice_id TEXT, person_id TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME,
    create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS telephoneother_ (
    enc_id TEXT, txt_contact_type TEXT, txt_call_time TEXT, chk_patient TEXT, txt_name TEXT,
    txt_relationship TEXT, txt_urgency TEXT, txt_comment TEXT, chk_action_1 TEXT, txt_actions_1 TEXT,
    chk_action_2 TEXT, txt_actions_2 TEXT, chk_action_3 TEXT, txt_actions_3 TEXT, chk_action_4 TEXT,
    txt_actions_4 TEXT, chk_action_5 TEXT, txt_actions_5 TEXT, chk_action_6 TEXT, txt_actions_6 TEXT,
    chk_action_7 TEXT, txt_actions_7 TEXT, opt_preferred_contact TEXT, txt_task_priority TEXT,
    chk_com_act1 TEXT, chk_com_act2 TEXT, chk_com_act3 TEXT, chk_com_act4 TEXT, chk_com_act5 TEXT,
    chk_com_act6 TEXT, chk_com_act7 TEXT, txt_call_date TEXT, txt_phone_other TEXT, txt_phone_other_ext TEXT,
    chk_already_saved TEXT, txt_call_takenby TEXT, txt_tasked_to TEXT, txt_call_takenby_uid TEXT,
    txt_tasked_to_uid TEXT, txt_call_type TEXT,
    enterprise_id TEXT, practice_id TEXT, person_id TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME,
    create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS fdb_med_name_search_mstr (
    med_name TEXT, medid_desc TEXT, medid INTEGER,
    med_name_id INTEGER, med_strength TEXT, med_strength_uom TEXT, gcn_seqno INTEGER,
    med_ref_dea_class_code TEXT, generic_medid INTEGER, med_route_id INTEGER,
    med_dosage_form_id INTEGER, med_dosage_form_desc TEXT, med_strength_numeric REAL
);

CREATE TABLE IF NOT EXISTS order_schedule (
    future_ind TEXT, nextdue_date TEXT, stop_date TEXT, stop_reason TEXT, order_id TEXT
);

CREATE TABLE IF NOT EXISTS view_history (
    cat_id TEXT, enc_id TEXT, object_id TEXT, object_type TEXT, person_id TEXT, practice_id TEXT,
    view_history_id TEXT, enc_timestamp DATETIME, enterprise_id TEXT, enc_timestamp_tz INTEGER,
    object_desc TEXT
);

CREATE TABLE IF NOT EXISTS view_categories_mstr (
    cat_desc TEXT, delete_ind TEXT, cat_id TEXT
);

CREATE TABLE IF NOT EXISTS index_value (
    document_id TEXT, enc_id TEXT, person_id TEXT,
    doc_field_id TEXT, value TEXT
);

CREATE TABLE IF NOT EXISTS doc_type_mstr (
    description TEXT, doc_type_id TEXT
);

CREATE TABLE IF NOT EXISTS template_audit (
    enterprise_id TEXT, practice_id TEXT, enc_id TEXT, group_enc_id TEXT, person_id TEXT, template_id TEXT,
    template_type TEXT, created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER,
    modify_timestamp DATETIME, parent_template_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_case (
    casemgt_case_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_equip_rpt (
    uniq_id TEXT, create_timestamp DATETIME, test_status TEXT, enterprise_id TEXT, practice_id TEXT,
    person_id TEXT, delete_ind TEXT, equip_report_num TEXT
);

CREATE TABLE IF NOT EXISTS equip_report_types (
    equip_report_description TEXT, equip_report_num TEXT
);

CREATE TABLE IF NOT EXISTS encounter_ub92_information (
    practice_id TEXT, enc_id TEXT
);

CREATE TABLE IF NOT EXISTS enc_sliding_fee_schedules (
    practice_id TEXT, enc_id TEXT
);

CREATE TABLE IF NOT EXISTS ng_export (
    enc_id TEXT
);

CREATE TABLE IF NOT EXISTS intrf_enc_g_xref (
    guid_id TEXT
);

CREATE TABLE IF NOT EXISTS intrf_enc_xref (
    internal_rec_id TEXT
);

CREATE TABLE IF NOT EXISTS task_encounter_xref (
    encounter_id TEXT, practice_id TEXT, task_id TEXT
);

CREATE TABLE IF NOT EXISTS task_mstr (
    task_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS charges (
    source_id TEXT, source_type TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS pending_charge (
    enc_id TEXT, practice_id TEXT,
    uniq_id TEXT, created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER,
    modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS ext_charge_holding_tank (
    transaction_id TEXT, enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS transactions (
    source_id TEXT, source_type TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS trans_detail (
    source_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS encounter_notes (
    enc_id TEXT, delete_ind TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS encounters_proc_codes (
    enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_notes (
    person_id TEXT, enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS doc_queue_final (
    person_id TEXT, enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS doc_queue_pend (
    person_id TEXT, enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS equipment_tests (
    person_id TEXT, enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_audio (
    person_id TEXT, enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_referral (
    person_id TEXT, enc_id TEXT, practice_id TEXT
);

CREATE TABLE IF NOT EXISTS allergy_rxns_mstr (
    snomed_code TEXT, description TEXT
);

CREATE TABLE IF NOT EXISTS lab_results_specimen (
    specimen_src_site_id TEXT, specimen_src_site_text TEXT, specimen_reject_reason TEXT,
    specimen_condition TEXT, unique_obr_num TEXT
);

CREATE TABLE IF NOT EXISTS telephone_contact_ (
    txt_reason TEXT, enc_id TEXT, person_id TEXT, enterprise_id TEXT, practice_id TEXT, seq_no TEXT,
    created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME,
    create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER, comments TEXT, contactDate TEXT,
    contactTime TEXT, employee TEXT, mt TEXT, txt_contact_by TEXT, txt_type TEXT, txt_tasked_to TEXT
);

CREATE TABLE IF NOT EXISTS view_cat_assign_mstr (
    cat_id TEXT, object_name TEXT, create_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS person_race_xref (
    race TEXT, person_id TEXT, race_item_id TEXT
);

CREATE TABLE IF NOT EXISTS patient_problems_history (
    problem_id TEXT, seq_num TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, concept_id TEXT,
    description TEXT, fully_specified_name TEXT, side_id TEXT, site TEXT, onset_date TEXT,
    last_addressed_date TEXT, resolved_date TEXT, resolved_reason TEXT, resolved_by INTEGER,
    problem_status_id TEXT, clinical_status_id TEXT, chronic_ind TEXT, secondary_condition_ind TEXT,
    delete_ind TEXT, location_id TEXT, provider_id TEXT, recorded_elsewhere_ind TEXT,
    recorded_elsewhere_source TEXT, created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER,
    modify_timestamp DATETIME, create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER
);

CREATE TABLE IF NOT EXISTS problem_clinical_status_mstr (
    status_id TEXT, description TEXT, delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS problem_note_xref (
    note_id TEXT, problem_id TEXT, note TEXT, created_by INTEGER, create_timestamp_tz INTEGER,
    modified_by INTEGER, modify_timestamp_tz INTEGER, delete_ind TEXT, create_timestamp DATETIME,
    modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS patient_snomed_icd_xref (
    uniq_id TEXT, person_id TEXT, snomed_concept_id TEXT, icd_code TEXT, created_by INTEGER,
    modified_by INTEGER
);

CREATE TABLE IF NOT EXISTS practice_misc (
    diagnosis_code_lib_id TEXT, practice_id TEXT,
    use_simple_sig_ind TEXT
);

CREATE TABLE IF NOT EXISTS master_im_ (
    chk_diabetic_flag TEXT, person_id TEXT, create_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS vital_signs_ (
    height_cm TEXT, height_in TEXT, height_ft TEXT, person_id TEXT, enterprise_id TEXT, practice_id TEXT,
    vitalSignsDate TEXT, height_date TEXT, height_m TEXT, modify_timestamp DATETIME,
    seq_no TEXT, enc_id TEXT, encounterID TEXT, vitalSignsTime TEXT, measured_by TEXT,
    temp_deg_F FLOAT, temp_deg_C FLOAT, temp_targt_site_cd TEXT, height_method TEXT,
    ht_in_graph FLOAT, ht_cm_graph FLOAT, weight_lb FLOAT, weight_kg FLOAT, wt_lb_graph FLOAT,
    wt_kg_graph FLOAT, weight_oz FLOAT, weight_context TEXT, bp_systolic TEXT, bp_diastolic TEXT,
    bp_body_position_2 TEXT, bp_method TEXT, bp_display TEXT, BP_target_site TEXT,
    BP_target_side TEXT, bp_target_site_cd TEXT, bp_cuff_size TEXT, bp_cuff_size1 TEXT,
    bp_cuff_size2 TEXT, bp_cuff_size3 TEXT, bp_cuff_size4 TEXT, pulse_rate TEXT,
    pulse_pattern_2 TEXT, respiration_rate TEXT, sp_o2_dtl TEXT, txt_pulse_ox_amb TEXT,
    spO2Timing TEXT, txt_ox_lpm TEXT, opt_O2_sat TEXT, painScoreDisplay TEXT, txt_pain_method TEXT,
    HAQ_Score FLOAT, neck_circ_in FLOAT, waist_circ_in FLOAT, hip_circ_in FLOAT,
    head_circ_in FLOAT, neck_circ_cm FLOAT, waist_circ_cm FLOAT, hip_circ_cm FLOAT,
    head_circ_cm FLOAT, waist_hip_ratio FLOAT, FiO2 TEXT, txt_02LPM TEXT,
    Fio2_delivery_method TEXT, txt_Fio2_room_air TEXT, peakFlow TEXT, peakFlowTiming TEXT,
    peakFlowMethod TEXT, comments TEXT, BMI_calc FLOAT, body_surface_area FLOAT,
    created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER
);

CREATE TABLE IF NOT EXISTS ngkbm_config_ (
    txt_peds_age TEXT, create_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS birth_hx_ (
    gest_weeks TEXT, enc_id TEXT, person_id TEXT, enterprise_id TEXT, practice_id TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS ros_gyn_ (
    LMP TEXT, enc_id TEXT, person_id TEXT, enterprise_id TEXT, practice_id TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS histories_ (
    opt_menopausal_stage TEXT, enc_id TEXT, person_id TEXT, enterprise_id TEXT, practice_id TEXT,
    created_by INTEGER, create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME,
    create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER, pregnantNow TEXT, gravida TEXT,
    living TEXT, paraLive TEXT, paraTerm TEXT, paraPreTerm TEXT, paraAbortion TEXT
);

CREATE TABLE IF NOT EXISTS vs_wa_std_ (
    enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS fdb_tall_man_name_mstr (
    Medid INTEGER, tm_alt_medid_desc TEXT, tm_alt_med_name_desc TEXT
);

-- ng_get_system_counter_nbr: the next number of a counter type (1 the first time).
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_get_system_counter_nbr',
'@po_result_code OUTPUT, @po_result_message OUTPUT, @pi_counter_type, @po_counter_nbr OUTPUT',
'INSERT INTO system_counters (counter_type, counter_nbr) SELECT @pi_counter_type, 0 WHERE NOT EXISTS (SELECT 1 FROM system_counters WHERE counter_type = @pi_counter_type);
UPDATE system_counters SET counter_nbr = counter_nbr + 1 WHERE counter_type = @pi_counter_type;
SET @po_counter_nbr = (SELECT counter_nbr FROM system_counters WHERE counter_type = @pi_counter_type);
SET @po_result_code = CASE WHEN @po_counter_nbr IS NULL THEN 1 ELSE 0 END;
SET @po_result_message = CASE WHEN @po_counter_nbr IS NULL THEN ''No counter type given'' ELSE '''' END');

-- ng_add_account: a new account of the guarantor in the practice, numbered per practice.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_add_account',
'@po_result_code OUTPUT, @po_result_message OUTPUT, @pi_practice_id, @pi_enterprise_id, @pi_site_id, @pio_acct_id OUTPUT, @po_acct_nbr OUTPUT, @pi_guar_id, @pi_guar_type, @pi_user_id',
'SET @pio_acct_id = CASE WHEN IFNULL(@pio_acct_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000'') THEN NEWID() ELSE @pio_acct_id END;
INSERT INTO system_counters (counter_type, counter_nbr) SELECT @pi_practice_id || ''account'', 0 WHERE NOT EXISTS (SELECT 1 FROM system_counters WHERE counter_type = @pi_practice_id || ''account'');
UPDATE system_counters SET counter_nbr = counter_nbr + 1 WHERE counter_type = @pi_practice_id || ''account'';
SET @po_acct_nbr = (SELECT counter_nbr FROM system_counters WHERE counter_type = @pi_practice_id || ''account'');
INSERT INTO accounts (acct_id, enterprise_id, practice_id, site_id, acct_nbr, guar_id, guar_type, created_by, create_timestamp, modified_by, modify_timestamp) VALUES (@pio_acct_id, @pi_enterprise_id, @pi_practice_id, @pi_site_id, @po_acct_nbr, @pi_guar_id, @pi_guar_type, @pi_user_id, GETDATE(), @pi_user_id, GETDATE());
SET @po_result_code = 0;
SET @po_result_message = ''''');

-- ng_lab_get_results: the person's result panels with their observations, newest panel first.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_lab_get_results',
'@pi_person_id, @pi_enterprise_id, @pi_practice_id',
'SELECT r.obs_batt_id, r.test_desc, x.obs_id, l.enc_id, x.result_desc, x.observ_value, x.abnorm_flags, r.coll_date_time, l.create_timestamp AS orderTime, x.units, x.ref_range, x.obx_seq_num, r.unique_obr_num, x.obs_date_time, x.create_timestamp AS resultTime, x.result_seq_num, x.comment_ind, r.ngn_order_num, x.result_comment AS comments, r.create_timestamp AS panelTime, r.obr_comment, r.order_result_stat AS panelStatus, x.observ_result_stat, r.ng_test_desc, x.clinical_name, r.coll_date_time_tz, l.create_timestamp_tz AS order_create_timestamp_tz, r.date_time_reported, r.date_time_reported_tz, r.create_timestamp_tz AS panel_create_timestamp_tz, x.obs_date_time_tz, x.loinc_code FROM lab_nor l JOIN lab_results_obr_p r ON r.ngn_order_num = l.order_num LEFT JOIN lab_results_obx x ON x.unique_obr_num = r.unique_obr_num AND IFNULL(x.delete_ind, ''N'') <> ''Y'' WHERE l.person_id = @pi_person_id AND l.enterprise_id = @pi_enterprise_id AND (IFNULL(@pi_practice_id, '''') = '''' OR l.practice_id = @pi_practice_id) AND IFNULL(l.delete_ind, ''N'') <> ''Y'' AND IFNULL(r.delete_ind, ''N'') <> ''Y'' ORDER BY r.create_timestamp DESC, r.test_desc, x.result_seq_num');

-- ng_add_patient: the person (unless only the patient is added) and its patient row; a new medical
-- record number from the practice counter when none is given.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_add_patient',
'@po_result_code OUTPUT, @po_result_message OUTPUT, @pio_person_id OUTPUT, @pio_med_rec_nbr OUTPUT, @pi_enterprise_id, @pi_practice_id, @pi_last_name, @pi_first_name, @pi_user_id, @pi_add_patient_only_ind, @pi_create_timestamp_tz, @pi_site_id, @pi_middle_name, @pi_prior_last_name, @pi_address_line_1, @pi_address_line_2, @pi_city, @pi_state, @pi_zip, @pi_country_id, @pi_county_id, @pi_country, @pi_county, @pi_home_phone, @pi_sec_address_line_1, @pi_sec_address_line_2, @pi_sec_city, @pi_sec_state, @pi_sec_zip, @pi_sec_country_id, @pi_sec_county_id, @pi_sec_country, @pi_sec_county, @pi_sec_home_phone, @pi_day_phone, @pi_day_phone_ext, @pi_alt_phone, @pi_alt_phone_desc, @pi_alt_phone_ext, @pi_date_of_birth, @pi_sex, @pi_ssn, @pi_marital_status, @pi_expired_ind, @pi_expired_date, @pi_smoker_ind, @pi_veteran_ind, @pi_race_id, @pi_language_id, @pi_religion_id, @pi_church_id, @pi_race, @pi_language, @pi_religion, @pi_church, @pi_student_status, @pi_primarycare_prov_id, @pi_primarycare_prov_name, @pi_image_id, @pi_external_id, @pi_other_id_number, @pi_email_address, @pi_int_home_phone, @pi_int_work_phone, @pi_int_zip, @pi_nickname, @pi_first_office_enc_date, @pi_last_office_enc_date, @pi_next_office_enc_date, @pi_pharmacy_code_1_id, @pi_pharmacy_code_2_id, @pi_default_location_id, @pi_privacy_level, @pi_suppress_billing_ind, @pi_preferred_provider_id, @pi_financial_class, @pi_guar_id, @pi_guar_type, @pi_contact_person_id, @pi_user_defined1, @pi_user_defined2, @pi_user_defined3, @pi_user_defined4, @pi_print_stmt_ind, @pi_last_letter_date, @pi_rendering_prov_id, @pi_co_managed_ind, @pi_co_managed_prov_id, @pi_mrkt_plan_id, @pi_mrkt_source_id, @pi_mrkt_source_type, @pi_mrkt_comments, @pi_referring_prov_id, @pi_last_print_statement_date, @pi_privacy_notice_code_id, @pi_privacy_notice_issued, @pi_privacy_notice_received, @pi_privacy_notice_notes, @pi_uds_homeless_status_id, @pi_uds_migrant_wkr_status_id, @pi_uds_language_barrier_id, @pi_uds_primary_med_coverage_id, @pi_home_phone_comment, @pi_day_phone_comment, @pi_alt_phone_comment, @pi_sec_home_phone_comment, @pi_email_address_comment, @pi_contact_pref_id, @pi_contact_pref_desc, @pi_contact_seq, @pi_contact_alert_ind, @pi_user_defined5, @pi_user_defined6, @pi_user_defined7, @pi_user_defined8, @pi_uds_pub_hsng_pri_care_id, @pi_uds_school_hlth_ctr_id, @pi_self_pay, @pi_enterprise_chart_ind, @pi_uds_race_id, @pi_uds_ethnicity_id, @pi_uds_tribal_affiliation_id, @pi_uds_blood_quantum_id, @pi_uds_veteran_status, @pi_uds_consent_to_treat, @pi_community_code_id, @pi_head_of_household_id, @pi_uds_ihs_elig_status_id, @pi_uds_tribal_class_id, @pi_uds_decendancy_id, @pi_uds_consent_to_treat_date, @pi_mothers_maiden_name, @pi_ethnicity_id, @pi_primary_dental_prov_id, @pi_primary_dental_prov_name',
'SET @pio_person_id = CASE WHEN IFNULL(@pio_person_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000'') THEN NEWID() ELSE @pio_person_id END;
INSERT INTO system_counters (counter_type, counter_nbr) SELECT @pi_practice_id || ''med_rec_nbr'', 0 WHERE (IFNULL(@pio_med_rec_nbr, '''') = '''') AND NOT EXISTS (SELECT 1 FROM system_counters WHERE counter_type = @pi_practice_id || ''med_rec_nbr'');
UPDATE system_counters SET counter_nbr = counter_nbr + 1 WHERE counter_type = @pi_practice_id || ''med_rec_nbr'' AND (IFNULL(@pio_med_rec_nbr, '''') = '''');
SET @pio_med_rec_nbr = CASE WHEN (IFNULL(@pio_med_rec_nbr, '''') = '''') THEN (SELECT counter_nbr FROM system_counters WHERE counter_type = @pi_practice_id || ''med_rec_nbr'') ELSE @pio_med_rec_nbr END;
INSERT INTO person (person_id, enterprise_chart_ind, enterprise_id, practice_id, last_name, first_name, site_id, middle_name, prior_last_name, address_line_1, address_line_2, city, state, zip, country_id, county_id, country, county, home_phone, sec_address_line_1, sec_address_line_2, sec_city, sec_state, sec_zip, sec_country_id, sec_county_id, sec_country, sec_county, sec_home_phone, day_phone, day_phone_ext, alt_phone, alt_phone_desc, alt_phone_ext, date_of_birth, sex, ssn, marital_status, expired_ind, expired_date, smoker_ind, veteran_ind, race_id, language_id, religion_id, church_id, race, language, religion, church, student_status, primarycare_prov_id, primarycare_prov_name, image_id, external_id, other_id_number, email_address, int_home_phone, int_work_phone, int_zip, nickname, uds_homeless_status_id, uds_migrant_worker_status_id, uds_language_barrier_id, uds_primary_med_coverage_id, home_phone_comment, day_phone_comment, alt_phone_comment, sec_home_phone_comment, email_address_comment, contact_pref_id, contact_pref_desc, contact_seq, contact_alert_ind, uds_pub_hsng_pri_care_id, uds_school_hlth_ctr_id, self_pay_ind, uds_race_id, uds_ethnicity_id, uds_tribal_affiliation_id, uds_blood_quantum_id, uds_veteran_status, uds_consent_to_treat_ind, community_code_id, uds_ihs_elig_status_id, uds_tribal_class_id, uds_decendancy_id, uds_consent_to_treat_date, mothers_maiden_name, ethnicity_id, primary_dental_prov_id, primary_dental_prov_name, created_by, create_timestamp, create_timestamp_tz, modified_by, modify_timestamp, modify_timestamp_tz) SELECT @pio_person_id, @pi_enterprise_chart_ind, @pi_enterprise_id, @pi_practice_id, @pi_last_name, @pi_first_name, @pi_site_id, @pi_middle_name, @pi_prior_last_name, @pi_address_line_1, @pi_address_line_2, @pi_city, @pi_state, @pi_zip, @pi_country_id, @pi_county_id, @pi_country, @pi_county, @pi_home_phone, @pi_sec_address_line_1, @pi_sec_address_line_2, @pi_sec_city, @pi_sec_state, @pi_sec_zip, @pi_sec_country_id, @pi_sec_county_id, @pi_sec_country, @pi_sec_county, @pi_sec_home_phone, @pi_day_phone, @pi_day_phone_ext, @pi_alt_phone, @pi_alt_phone_desc, @pi_alt_phone_ext, @pi_date_of_birth, @pi_sex, @pi_ssn, @pi_marital_status, @pi_expired_ind, @pi_expired_date, @pi_smoker_ind, @pi_veteran_ind, @pi_race_id, @pi_language_id, @pi_religion_id, @pi_church_id, @pi_race, @pi_language, @pi_religion, @pi_church, @pi_student_status, @pi_primarycare_prov_id, @pi_primarycare_prov_name, @pi_image_id, @pi_external_id, @pi_other_id_number, @pi_email_address, @pi_int_home_phone, @pi_int_work_phone, @pi_int_zip, @pi_nickname, @pi_uds_homeless_status_id, @pi_uds_migrant_wkr_status_id, @pi_uds_language_barrier_id, @pi_uds_primary_med_coverage_id, @pi_home_phone_comment, @pi_day_phone_comment, @pi_alt_phone_comment, @pi_sec_home_phone_comment, @pi_email_address_comment, @pi_contact_pref_id, @pi_contact_pref_desc, @pi_contact_seq, @pi_contact_alert_ind, @pi_uds_pub_hsng_pri_care_id, @pi_uds_school_hlth_ctr_id, @pi_self_pay, @pi_uds_race_id, @pi_uds_ethnicity_id, @pi_uds_tribal_affiliation_id, @pi_uds_blood_quantum_id, @pi_uds_veteran_status, @pi_uds_consent_to_treat, @pi_community_code_id, @pi_uds_ihs_elig_status_id, @pi_uds_tribal_class_id, @pi_uds_decendancy_id, @pi_uds_consent_to_treat_date, @pi_mothers_maiden_name, @pi_ethnicity_id, @pi_primary_dental_prov_id, @pi_primary_dental_prov_name, @pi_user_id, GETDATE(), @pi_create_timestamp_tz, @pi_user_id, GETDATE(), @pi_create_timestamp_tz WHERE IFNULL(@pi_add_patient_only_ind, ''N'') <> ''Y'';
INSERT INTO patient (person_id, med_rec_nbr, enterprise_id, practice_id, site_id, first_office_enc_date, last_office_enc_date, next_office_enc_date, pharmacy_code_1_id, pharmacy_code_2_id, default_location_id, privacy_level, suppress_billing_ind, preferred_provider_id, financial_class, guar_id, guar_type, contact_person_id, user_defined1, user_defined2, user_defined3, user_defined4, print_stmt_ind, last_letter_date, rendering_prov_id, co_managed_ind, co_managed_prov_id, mrkt_plan_id, mrkt_source_id, mrkt_source_type, mrkt_comments, referring_prov_id, last_print_statement_date, privacy_notice_code_id, privacy_notice_issued, privacy_notice_received, privacy_notice_notes, user_defined5, user_defined6, user_defined7, user_defined8, head_of_household_id, created_by, create_timestamp, create_timestamp_tz, modified_by, modify_timestamp, modify_timestamp_tz) VALUES (@pio_person_id, @pio_med_rec_nbr, @pi_enterprise_id, @pi_practice_id, @pi_site_id, @pi_first_office_enc_date, @pi_last_office_enc_date, @pi_next_office_enc_date, @pi_pharmacy_code_1_id, @pi_pharmacy_code_2_id, @pi_default_location_id, @pi_privacy_level, @pi_suppress_billing_ind, @pi_preferred_provider_id, @pi_financial_class, @pi_guar_id, @pi_guar_type, @pi_contact_person_id, @pi_user_defined1, @pi_user_defined2, @pi_user_defined3, @pi_user_defined4, @pi_print_stmt_ind, @pi_last_letter_date, @pi_rendering_prov_id, @pi_co_managed_ind, @pi_co_managed_prov_id, @pi_mrkt_plan_id, @pi_mrkt_source_id, @pi_mrkt_source_type, @pi_mrkt_comments, @pi_referring_prov_id, @pi_last_print_statement_date, @pi_privacy_notice_code_id, @pi_privacy_notice_issued, @pi_privacy_notice_received, @pi_privacy_notice_notes, @pi_user_defined5, @pi_user_defined6, @pi_user_defined7, @pi_user_defined8, @pi_head_of_household_id, @pi_user_id, GETDATE(), @pi_create_timestamp_tz, @pi_user_id, GETDATE(), @pi_create_timestamp_tz);
SET @po_result_code = 0;
SET @po_result_message = ''''');

-- ng_update_person: saves the person's fields; result 0 when the person row was there.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_update_person',
'@po_result_code OUTPUT, @po_result_message OUTPUT, @pi_person_id, @pi_user_id, @pi_modify_timestamp_tz, @pi_last_name, @pi_first_name, @pi_middle_name, @pi_prior_last_name, @pi_address_line_1, @pi_address_line_2, @pi_city, @pi_state, @pi_zip, @pi_country_id, @pi_county_id, @pi_country, @pi_county, @pi_home_phone, @pi_sec_address_line_1, @pi_sec_address_line_2, @pi_sec_city, @pi_sec_state, @pi_sec_zip, @pi_sec_country_id, @pi_sec_county_id, @pi_sec_country, @pi_sec_county, @pi_sec_home_phone, @pi_day_phone, @pi_day_phone_ext, @pi_alt_phone, @pi_alt_phone_desc, @pi_alt_phone_ext, @pi_date_of_birth, @pi_sex, @pi_ssn, @pi_marital_status, @pi_expired_ind, @pi_expired_date, @pi_smoker_ind, @pi_veteran_ind, @pi_race_id, @pi_language_id, @pi_religion_id, @pi_church_id, @pi_race, @pi_language, @pi_religion, @pi_church, @pi_student_status, @pi_primarycare_prov_id, @pi_primarycare_prov_name, @pi_image_id, @pi_external_id, @pi_other_id_number, @pi_email_address, @pi_int_home_phone, @pi_int_work_phone, @pi_int_zip, @pi_nickname, @pi_home_phone_comment, @pi_day_phone_comment, @pi_alt_phone_comment, @pi_sec_home_phone_comment, @pi_email_address_comment, @pi_contact_pref_id, @pi_contact_pref_desc, @pi_contact_seq, @pi_contact_alert_ind, @pi_enterprise_id, @pi_enterprise_chart_ind, @pi_community_code_id, @pi_mothers_maiden_name, @pi_ethnicity, @pi_ethnicity_id, @pi_primary_dental_prov_id, @pi_primary_dental_prov_name, @pi_cell_phone, @pi_cell_phone_comment',
'UPDATE person SET modify_timestamp_tz = @pi_modify_timestamp_tz, last_name = @pi_last_name, first_name = @pi_first_name, middle_name = @pi_middle_name, prior_last_name = @pi_prior_last_name, address_line_1 = @pi_address_line_1, address_line_2 = @pi_address_line_2, city = @pi_city, state = @pi_state, zip = @pi_zip, country_id = @pi_country_id, county_id = @pi_county_id, country = @pi_country, county = @pi_county, home_phone = @pi_home_phone, sec_address_line_1 = @pi_sec_address_line_1, sec_address_line_2 = @pi_sec_address_line_2, sec_city = @pi_sec_city, sec_state = @pi_sec_state, sec_zip = @pi_sec_zip, sec_country_id = @pi_sec_country_id, sec_county_id = @pi_sec_county_id, sec_country = @pi_sec_country, sec_county = @pi_sec_county, sec_home_phone = @pi_sec_home_phone, day_phone = @pi_day_phone, day_phone_ext = @pi_day_phone_ext, alt_phone = @pi_alt_phone, alt_phone_desc = @pi_alt_phone_desc, alt_phone_ext = @pi_alt_phone_ext, date_of_birth = @pi_date_of_birth, sex = @pi_sex, ssn = @pi_ssn, marital_status = @pi_marital_status, expired_ind = @pi_expired_ind, expired_date = @pi_expired_date, smoker_ind = @pi_smoker_ind, veteran_ind = @pi_veteran_ind, race_id = @pi_race_id, language_id = @pi_language_id, religion_id = @pi_religion_id, church_id = @pi_church_id, race = @pi_race, language = @pi_language, religion = @pi_religion, church = @pi_church, student_status = @pi_student_status, primarycare_prov_id = @pi_primarycare_prov_id, primarycare_prov_name = @pi_primarycare_prov_name, image_id = @pi_image_id, external_id = @pi_external_id, other_id_number = @pi_other_id_number, email_address = @pi_email_address, int_home_phone = @pi_int_home_phone, int_work_phone = @pi_int_work_phone, int_zip = @pi_int_zip, nickname = @pi_nickname, home_phone_comment = @pi_home_phone_comment, day_phone_comment = @pi_day_phone_comment, alt_phone_comment = @pi_alt_phone_comment, sec_home_phone_comment = @pi_sec_home_phone_comment, email_address_comment = @pi_email_address_comment, contact_pref_id = @pi_contact_pref_id, contact_pref_desc = @pi_contact_pref_desc, contact_seq = @pi_contact_seq, contact_alert_ind = @pi_contact_alert_ind, enterprise_chart_ind = IFNULL(@pi_enterprise_chart_ind, enterprise_chart_ind), community_code_id = @pi_community_code_id, mothers_maiden_name = @pi_mothers_maiden_name, ethnicity = @pi_ethnicity, ethnicity_id = @pi_ethnicity_id, primary_dental_prov_id = @pi_primary_dental_prov_id, primary_dental_prov_name = @pi_primary_dental_prov_name, cell_phone = @pi_cell_phone, cell_phone_comment = @pi_cell_phone_comment, modified_by = @pi_user_id, modify_timestamp = GETDATE() WHERE person_id = @pi_person_id;
SET @po_result_code = CASE WHEN changes() > 0 THEN 0 ELSE 1 END;
SET @po_result_message = CASE WHEN @po_result_code = 0 THEN '''' ELSE ''The person id could not be found.'' END');

-- ng_add_patient_med / ng_renew_patient_med: a new patient_medication row (a renewal copies the old row
-- under the values given); with none given and creation allowed, a clinical encounter is opened for it
-- (@po_result_code carries its number until the result is set).
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_add_patient_med',
'@po_result_code OUTPUT, @po_result_message OUTPUT, @po_new_med_id OUTPUT, @pio_enc_id OUTPUT, @pi_enterprise_id, @pi_practice_id, @pi_person_id, @pi_can_create_encounter, @pi_ndc_id, @pi_provider_id, @pi_user_id, @pi_location_id, @pi_start_date, @pi_stop_date, @pi_sig_codes, @pi_rx_quantity, @pi_rx_refill, @pi_generic_ok, @pi_samples, @pi_dispensed_as_wrtn, @pi_org_refills, @pi_date_last_refill, @pi_sig_desc, @pi_rxelsewhere, @pi_rx_units, @pi_rx_comment, @pi_old_uniqid, @pi_print_spanish, @pi_sel_generic, @pi_diagcode, @pi_reprndc, @pi_formu_id, @pi_formu_over_code, @pi_formu_over_text, @pi_orig_ndc, @pi_formu_status, @pi_dur_audit_mask, @pi_dur_audit_id, @pi_rx_unit_code, @pi_renew_parent_id, @pi_refill_limit, @pi_last_refill_allowed_date, @pi_prescribed_else_location, @pi_prior_auth_ind, @pi_prior_auth_id, @pi_prior_auth_date, @pi_privacy_ind, @pi_secondary_diagcode, @pi_thirtiary_diagcode, @pi_sample_exp_date, @pi_sample_lot, @pi_special_instructions, @pi_custom_dosage_id, @pi_poeostr_id, @pi_refills_left, @pi_auto_calc_ind, @pi_prn_ind, @pi_prn_reason, @pi_pbm_id, @pi_create_timestamp_tz, @pi_modify_timestamp_tz, @pi_formu_summ_data, @pi_formu_data, @pi_source_product, @pi_med_id, @pi_gcn_seqno, @pi_medication_name, @pi_enc_creating_provider_id, @pi_enc_creating_location_id',
'SET @po_new_med_id = CASE WHEN IFNULL(@po_new_med_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000'') THEN NEWID() ELSE @po_new_med_id END;
INSERT INTO system_counters (counter_type, counter_nbr) SELECT @pi_practice_id || ''encounter'', 0 WHERE ((@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000''))) AND NOT EXISTS (SELECT 1 FROM system_counters WHERE counter_type = @pi_practice_id || ''encounter'');
UPDATE system_counters SET counter_nbr = counter_nbr + 1 WHERE counter_type = @pi_practice_id || ''encounter'' AND ((@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000'')));
SET @po_result_code = CASE WHEN ((@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000''))) THEN (SELECT counter_nbr FROM system_counters WHERE counter_type = @pi_practice_id || ''encounter'') ELSE @po_result_code END;
INSERT INTO patient_encounter (enc_id, enterprise_id, practice_id, person_id, enc_nbr, enc_timestamp, billable_timestamp, clinical_ind, billable_ind, optical_ind, lock_ind, rendering_provider_id, location_id, created_by, create_timestamp, modified_by, modify_timestamp) SELECT NEWID(), @pi_enterprise_id, @pi_practice_id, @pi_person_id, @po_result_code, GETDATE(), GETDATE(), ''Y'', ''N'', ''N'', ''N'', @pi_enc_creating_provider_id, @pi_enc_creating_location_id, @pi_user_id, GETDATE(), @pi_user_id, GETDATE() WHERE (@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000''));
SET @pio_enc_id = CASE WHEN (@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000'')) THEN (SELECT enc_id FROM patient_encounter WHERE rowid = last_insert_rowid()) ELSE @pio_enc_id END;
INSERT INTO patient_medication (uniq_id, enc_id, enterprise_id, practice_id, person_id, ndc_id, provider_id, location_id, start_date, date_stopped, sig_codes, rx_quanity, rx_refills, generic_ok_ind, samples_ind, dispense_as_writtn_ind, org_refills, date_last_refilled, sig_desc, prescribed_else_ind, rx_units, rx_comment, old_uniq_id, print_spanish_ind, selected_generic_ind, diagnosis_code_id, reprndc_ind, formulary_id, Formu_Override_code, Formu_Override_text, original_rx_ndc, formu_status, dur_audit_mask, dur_audit_id, ng_med_rx_unit_code, renew_parent_id, refill_limit, refill_limit_date, prescribed_else_location, prior_auth_ind, prior_auth_id, prior_auth_date, privacy_ind, diagnosis_code_id2, diagnosis_code_id3, expiration_date, lot_number, rx_special_instruction, custom_dosage_order_id, poeostrid, refills_left, auto_calc_ind, prn_ind, prn_reason, pbm_id, create_timestamp_tz, modify_timestamp_tz, formu_summ_data, formu_data, source_product_id, medid, gcn_seqno, medication_name, created_by, create_timestamp, modified_by, modify_timestamp) VALUES (@po_new_med_id, @pio_enc_id, @pi_enterprise_id, @pi_practice_id, @pi_person_id, @pi_ndc_id, @pi_provider_id, @pi_location_id, @pi_start_date, @pi_stop_date, @pi_sig_codes, @pi_rx_quantity, @pi_rx_refill, @pi_generic_ok, @pi_samples, @pi_dispensed_as_wrtn, @pi_org_refills, @pi_date_last_refill, @pi_sig_desc, @pi_rxelsewhere, @pi_rx_units, @pi_rx_comment, @pi_old_uniqid, @pi_print_spanish, @pi_sel_generic, @pi_diagcode, @pi_reprndc, @pi_formu_id, @pi_formu_over_code, @pi_formu_over_text, @pi_orig_ndc, @pi_formu_status, @pi_dur_audit_mask, @pi_dur_audit_id, @pi_rx_unit_code, @pi_renew_parent_id, @pi_refill_limit, @pi_last_refill_allowed_date, @pi_prescribed_else_location, @pi_prior_auth_ind, @pi_prior_auth_id, @pi_prior_auth_date, @pi_privacy_ind, @pi_secondary_diagcode, @pi_thirtiary_diagcode, @pi_sample_exp_date, @pi_sample_lot, @pi_special_instructions, @pi_custom_dosage_id, @pi_poeostr_id, @pi_refills_left, @pi_auto_calc_ind, @pi_prn_ind, @pi_prn_reason, @pi_pbm_id, @pi_create_timestamp_tz, @pi_modify_timestamp_tz, @pi_formu_summ_data, @pi_formu_data, @pi_source_product, @pi_med_id, @pi_gcn_seqno, @pi_medication_name, @pi_user_id, GETDATE(), @pi_user_id, GETDATE());
SET @po_result_code = 0;
SET @po_result_message = ''''');

INSERT INTO standin_procedure (name, params, body) VALUES ('ng_renew_patient_med',
'@po_result_code OUTPUT, @po_result_message OUTPUT, @po_new_med_id OUTPUT, @pio_enc_id OUTPUT, @pi_can_create_encounter, @pi_old_med_id, @pi_provider_id, @pi_user_id, @pi_dur_audit_mask = NULL, @pi_dur_audit_id, @pi_formu_status = NULL, @pi_formu_override_text = NULL, @pi_formu_override_code = NULL, @pi_location_id = NULL, @pi_start_date = NULL, @pi_stop_date = NULL, @pi_sig_codes = NULL, @pi_rx_quantity, @pi_rx_refill, @pi_generic_ok = NULL, @pi_samples = NULL, @pi_dispensed_as_wrtn = NULL, @pi_date_last_refill = NULL, @pi_sig_desc = NULL, @pi_rxelsewhere = NULL, @pi_rx_units = NULL, @pi_rx_unit_code = NULL, @pi_rx_comment = NULL, @pi_old_uniqid = NULL, @pi_print_spanish = NULL, @pi_sel_generic = NULL, @pi_diagcode = NULL, @pi_reprndc = NULL, @pi_formu_id = NULL, @pi_formu_over_code = NULL, @pi_formu_over_text = NULL, @pi_orig_ndc = NULL, @pi_refill_limit = NULL, @pi_last_refill_allowed_date = NULL, @pi_prescribed_else_location = NULL, @pi_prior_auth_ind = NULL, @pi_prior_auth_id = NULL, @pi_prior_auth_date = NULL, @pi_privacy_ind = NULL, @pi_secondary_diagcode = NULL, @pi_thirtiary_diagcode = NULL, @pi_special_instructions = NULL, @pi_custom_dosage_id = NULL, @pi_refills_left = NULL, @pi_poeostr_id = NULL, @pi_auto_calc_ind = NULL, @pi_prn_ind = NULL, @pi_prn_reason = NULL, @pi_practice_id = NULL, @pi_ndc_id = NULL, @pi_pbm_id = NULL, @pi_modify_timestamp_tz, @pi_source_product = NULL, @pi_med_id = NULL, @pi_gcn_seqno = NULL, @pi_medication_name = NULL, @pi_enc_creating_provider_id = NULL, @pi_enc_creating_location_id = NULL',
'SET @po_new_med_id = NEWID();
SET @pi_enc_creating_provider_id = IFNULL(@pi_enc_creating_provider_id, @pi_provider_id);
INSERT INTO system_counters (counter_type, counter_nbr) SELECT IFNULL(@pi_practice_id, (SELECT practice_id FROM patient_medication WHERE uniq_id = @pi_old_med_id)) || ''encounter'', 0 WHERE ((@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000''))) AND NOT EXISTS (SELECT 1 FROM system_counters WHERE counter_type = IFNULL(@pi_practice_id, (SELECT practice_id FROM patient_medication WHERE uniq_id = @pi_old_med_id)) || ''encounter'');
UPDATE system_counters SET counter_nbr = counter_nbr + 1 WHERE counter_type = IFNULL(@pi_practice_id, (SELECT practice_id FROM patient_medication WHERE uniq_id = @pi_old_med_id)) || ''encounter'' AND ((@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000'')));
SET @po_result_code = CASE WHEN ((@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000''))) THEN (SELECT counter_nbr FROM system_counters WHERE counter_type = IFNULL(@pi_practice_id, (SELECT practice_id FROM patient_medication WHERE uniq_id = @pi_old_med_id)) || ''encounter'') ELSE @po_result_code END;
INSERT INTO patient_encounter (enc_id, enterprise_id, practice_id, person_id, enc_nbr, enc_timestamp, billable_timestamp, clinical_ind, billable_ind, optical_ind, lock_ind, rendering_provider_id, location_id, created_by, create_timestamp, modified_by, modify_timestamp) SELECT NEWID(), (SELECT enterprise_id FROM patient_medication WHERE uniq_id = @pi_old_med_id), IFNULL(@pi_practice_id, (SELECT practice_id FROM patient_medication WHERE uniq_id = @pi_old_med_id)), (SELECT person_id FROM patient_medication WHERE uniq_id = @pi_old_med_id), @po_result_code, GETDATE(), GETDATE(), ''Y'', ''N'', ''N'', ''N'', @pi_enc_creating_provider_id, @pi_enc_creating_location_id, @pi_user_id, GETDATE(), @pi_user_id, GETDATE() WHERE (@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000''));
SET @pio_enc_id = CASE WHEN (@pi_can_create_encounter IN (1, ''Y'', ''y'', ''True'', ''true'') AND IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000'')) THEN (SELECT enc_id FROM patient_encounter WHERE rowid = last_insert_rowid()) ELSE @pio_enc_id END;
INSERT INTO patient_medication (uniq_id, renew_parent_id, enc_id, provider_id, dur_audit_mask, dur_audit_id, formu_status, location_id, start_date, date_stopped, sig_codes, rx_quanity, rx_refills, generic_ok_ind, samples_ind, dispense_as_writtn_ind, date_last_refilled, sig_desc, prescribed_else_ind, rx_units, ng_med_rx_unit_code, rx_comment, old_uniq_id, print_spanish_ind, selected_generic_ind, diagnosis_code_id, reprndc_ind, formulary_id, Formu_Override_code, Formu_Override_text, original_rx_ndc, refill_limit, refill_limit_date, prescribed_else_location, prior_auth_ind, prior_auth_id, prior_auth_date, privacy_ind, diagnosis_code_id2, diagnosis_code_id3, rx_special_instruction, custom_dosage_order_id, refills_left, poeostrid, auto_calc_ind, prn_ind, prn_reason, practice_id, ndc_id, pbm_id, modify_timestamp_tz, source_product_id, medid, gcn_seqno, medication_name, enterprise_id, person_id, org_refills, create_timestamp_tz, formu_summ_data, formu_data, created_by, create_timestamp, modified_by, modify_timestamp) SELECT @po_new_med_id, o.uniq_id, CASE WHEN IFNULL(@pio_enc_id, '''') IN ('''', ''00000000-0000-0000-0000-000000000000'') THEN o.enc_id ELSE @pio_enc_id END, IFNULL(@pi_provider_id, o.provider_id), IFNULL(@pi_dur_audit_mask, o.dur_audit_mask), IFNULL(@pi_dur_audit_id, o.dur_audit_id), IFNULL(@pi_formu_status, o.formu_status), IFNULL(@pi_location_id, o.location_id), IFNULL(@pi_start_date, o.start_date), IFNULL(@pi_stop_date, o.date_stopped), IFNULL(@pi_sig_codes, o.sig_codes), IFNULL(@pi_rx_quantity, o.rx_quanity), IFNULL(@pi_rx_refill, o.rx_refills), IFNULL(@pi_generic_ok, o.generic_ok_ind), IFNULL(@pi_samples, o.samples_ind), IFNULL(@pi_dispensed_as_wrtn, o.dispense_as_writtn_ind), IFNULL(@pi_date_last_refill, o.date_last_refilled), IFNULL(@pi_sig_desc, o.sig_desc), IFNULL(@pi_rxelsewhere, o.prescribed_else_ind), IFNULL(@pi_rx_units, o.rx_units), IFNULL(@pi_rx_unit_code, o.ng_med_rx_unit_code), IFNULL(@pi_rx_comment, o.rx_comment), IFNULL(@pi_old_uniqid, o.old_uniq_id), IFNULL(@pi_print_spanish, o.print_spanish_ind), IFNULL(@pi_sel_generic, o.selected_generic_ind), IFNULL(@pi_diagcode, o.diagnosis_code_id), IFNULL(@pi_reprndc, o.reprndc_ind), IFNULL(@pi_formu_id, o.formulary_id), IFNULL(@pi_formu_over_code, IFNULL(@pi_formu_override_code, o.Formu_Override_code)), IFNULL(@pi_formu_over_text, IFNULL(@pi_formu_override_text, o.Formu_Override_text)), IFNULL(@pi_orig_ndc, o.original_rx_ndc), IFNULL(@pi_refill_limit, o.refill_limit), IFNULL(@pi_last_refill_allowed_date, o.refill_limit_date), IFNULL(@pi_prescribed_else_location, o.prescribed_else_location), IFNULL(@pi_prior_auth_ind, o.prior_auth_ind), IFNULL(@pi_prior_auth_id, o.prior_auth_id), IFNULL(@pi_prior_auth_date, o.prior_auth_date), IFNULL(@pi_privacy_ind, o.privacy_ind), IFNULL(@pi_secondary_diagcode, o.diagnosis_code_id2), IFNULL(@pi_thirtiary_diagcode, o.diagnosis_code_id3), IFNULL(@pi_special_instructions, o.rx_special_instruction), IFNULL(@pi_custom_dosage_id, o.custom_dosage_order_id), IFNULL(@pi_refills_left, o.refills_left), IFNULL(@pi_poeostr_id, o.poeostrid), IFNULL(@pi_auto_calc_ind, o.auto_calc_ind), IFNULL(@pi_prn_ind, o.prn_ind), IFNULL(@pi_prn_reason, o.prn_reason), IFNULL(@pi_practice_id, o.practice_id), IFNULL(@pi_ndc_id, o.ndc_id), IFNULL(@pi_pbm_id, o.pbm_id), IFNULL(@pi_modify_timestamp_tz, o.modify_timestamp_tz), IFNULL(@pi_source_product, o.source_product_id), IFNULL(@pi_med_id, o.medid), IFNULL(@pi_gcn_seqno, o.gcn_seqno), IFNULL(@pi_medication_name, o.medication_name), o.enterprise_id, o.person_id, o.org_refills, o.create_timestamp_tz, o.formu_summ_data, o.formu_data, @pi_user_id, GETDATE(), @pi_user_id, GETDATE() FROM patient_medication o WHERE o.uniq_id = @pi_old_med_id;
SET @po_result_code = CASE WHEN changes() > 0 THEN 0 ELSE 1 END;
SET @po_new_med_id = CASE WHEN @po_result_code = 0 THEN @po_new_med_id ELSE NULL END;
SET @po_result_message = CASE WHEN @po_result_code = 0 THEN '''' ELSE ''The medication to renew was not found.'' END');

-- ng_med_set_no_active_meds_ind: the patient's no-active-medications flag in the practice.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_med_set_no_active_meds_ind',
'@pi_sPracticeId, @pi_sPersonId, @pi_sNoActiveMeds',
'UPDATE patient SET no_active_medications_ind = @pi_sNoActiveMeds WHERE person_id = @pi_sPersonId AND practice_id = @pi_sPracticeId');

-- dbo.fn_is_encounter_Locked(enc_id): 'Y' when the encounter is locked, else 'N'.
INSERT INTO standin_function (name, params, body) VALUES ('fn_is_encounter_Locked',
'@enc_id',
'(SELECT CASE WHEN MAX(lock_ind) = ''Y'' THEN ''Y'' ELSE ''N'' END FROM patient_encounter WHERE enc_id = @enc_id)');
-- END clinical-chart

-- BEGIN portal
-- The patient portal's own tables (GalraNo.GaldaRel), beside the EHR's. Practices enrolled in the
-- portal (its own id for each); secure messages of an EHR practice with their recipients and
-- attachments and each user's read/deleted state; medication renewal requests of a portal
-- practice, their medication lines (patient_medication rows), categories and the routing rules
-- that send a category to a principal; notes on portal objects; canned replies; pharmacies a
-- patient named. Principals (senders, recipients, assignees, rule targets) are a type, an
-- EmrPrincipalTypes name (User, Provider, TaskGroup, SecurityGroup, Patient), and an id as text
-- (user_id, provider_id, workgroup_id, group_id, person_id). Times are UTC.
CREATE TABLE IF NOT EXISTS portal_practice (
    portal_practice_id TEXT PRIMARY KEY,
    enterprise_id TEXT,
    practice_id TEXT,
    enabled_ind TEXT
);
CREATE TABLE IF NOT EXISTS portal_message (
    message_id TEXT PRIMARY KEY,
    practice_id TEXT,
    sender_id TEXT,
    sender_type TEXT,
    sender_name TEXT,
    provider_id TEXT,
    location_id TEXT,
    subject TEXT,
    body TEXT,
    category TEXT,
    high_priority_ind TEXT,
    read_receipt_ind TEXT,
    unread_notify_ind TEXT,
    unread_notify_interval INTEGER,
    person_id TEXT,
    enc_id TEXT,
    parent_id TEXT,
    clinically_relevant_ind TEXT,
    draft_ind TEXT,
    sent_when DATETIME,
    delivery_date DATETIME,
    created_by INTEGER,
    create_timestamp DATETIME
);
CREATE TABLE IF NOT EXISTS portal_message_recipient (
    message_id TEXT,
    recipient_id TEXT,
    recipient_type TEXT,
    recipient_name TEXT,
    address_id TEXT
);
CREATE TABLE IF NOT EXISTS portal_message_state (
    message_id TEXT,
    user_id INTEGER,
    read_when DATETIME,
    deleted_ind TEXT
);
-- item_type: 0 template, 1 form, 2 file, 3 document, 4 image, 5 report, 6 e-mail, 7 scanned
-- document, 8 patient education.
CREATE TABLE IF NOT EXISTS portal_message_attachment (
    attachment_id TEXT PRIMARY KEY,
    message_id TEXT,
    person_id TEXT,
    item_id TEXT,
    item_name TEXT,
    item_type INTEGER,
    enc_id TEXT,
    enc_timestamp DATETIME,
    delete_ind TEXT
);
-- category_type: a MessageCategories name (Prescription).
CREATE TABLE IF NOT EXISTS portal_category (
    category_id TEXT PRIMARY KEY,
    portal_practice_id TEXT,
    category_type TEXT,
    category_name TEXT
);
CREATE TABLE IF NOT EXISTS portal_routing_rule (
    rule_id TEXT PRIMARY KEY,
    portal_practice_id TEXT,
    category_id TEXT,
    rule_name TEXT,
    principal_type TEXT,
    principal_id TEXT
);
-- request_reason as the portal stores it, HTML-encoded.
CREATE TABLE IF NOT EXISTS portal_renewal_request (
    request_id TEXT PRIMARY KEY,
    portal_practice_id TEXT,
    person_id TEXT,
    category_id TEXT,
    pharmacy_id TEXT,
    alt_pharmacy_id TEXT,
    request_reason TEXT,
    request_date DATETIME,
    read_when DATETIME,
    handled_when DATETIME,
    response_date DATETIME,
    renewal_response TEXT,
    assigned_to TEXT,
    assigned_to_type TEXT,
    enc_id TEXT,
    delete_ind TEXT,
    exported_when DATETIME,
    modified_by INTEGER,
    modify_timestamp DATETIME
);
-- item_status: Pending, Approved, ApprovedWithChanges or Rejected.
CREATE TABLE IF NOT EXISTS portal_renewal_item (
    item_id TEXT PRIMARY KEY,
    request_id TEXT,
    medication_id TEXT,
    item_status TEXT,
    delete_ind TEXT
);
CREATE TABLE IF NOT EXISTS portal_object_note (
    note_id TEXT PRIMARY KEY,
    object_id TEXT,
    note_type TEXT,
    note_text TEXT,
    created_by_first_name TEXT,
    created_by_last_name TEXT,
    create_timestamp DATETIME
);
CREATE TABLE IF NOT EXISTS portal_default_response (
    response_id TEXT PRIMARY KEY,
    practice_id TEXT,
    response_name TEXT,
    response_text TEXT
);
CREATE TABLE IF NOT EXISTS portal_alt_pharmacy (
    alt_pharmacy_id TEXT,
    person_id TEXT,
    name TEXT,
    address_line_1 TEXT,
    city TEXT,
    state TEXT,
    zip TEXT,
    phone TEXT,
    alt_phone TEXT
);
-- END portal

-- BEGIN problems
-- SNOMED CT concepts by display term (description) and fully specified name. The problem search
-- (ng_search_snomed) offers those of the problem-list extract (extract_snomed_concept), which
-- leaves out the medication terms.
CREATE TABLE IF NOT EXISTS snomed_concept (
    concept_id TEXT PRIMARY KEY,
    description TEXT,
    fully_specified_name TEXT
);

-- A SNOMED CT concept's ICD codes (ng_map_snomed_to_icd); a map with dates ('yyyyMMdd', empty
-- when open) holds for encounters from map_eff_date up to, not including, map_exp_date.
CREATE TABLE IF NOT EXISTS snomed_icd_map (
    concept_id TEXT,
    icd9cm_code_id TEXT,
    map_eff_date TEXT,
    map_exp_date TEXT
);

-- SQL Server fills a new problem note's defaults: not deleted, created and modified now.
CREATE TRIGGER IF NOT EXISTS problem_note_xref_defaults AFTER INSERT ON problem_note_xref
BEGIN
    UPDATE problem_note_xref SET delete_ind = IFNULL(NEW.delete_ind, 'N'),
        create_timestamp = IFNULL(NEW.create_timestamp, datetime('now', 'localtime')),
        modify_timestamp = IFNULL(NEW.modify_timestamp, datetime('now', 'localtime'))
    WHERE rowid = NEW.rowid;
END;

-- Diagnosis categories: a provider's own, in order, else the practice's (practice_mstr_files
-- lists the master files a practice uses); their codes by diagnosis_code_id.
CREATE TABLE IF NOT EXISTS icd_category_mstr (
    icd_category_id TEXT,
    description TEXT,
    delete_ind TEXT,
    show_in_ehr_ind TEXT
);

CREATE TABLE IF NOT EXISTS provider_icd_category_mstr (
    provider_id TEXT,
    icd_category_id TEXT,
    seq_nbr INTEGER
);

CREATE TABLE IF NOT EXISTS practice_mstr_files (
    practice_id TEXT,
    mstr_file_id TEXT
);

CREATE TABLE IF NOT EXISTS icd_category_xref (
    icd_category_id TEXT,
    diagnosis_code_id TEXT,
    seq_nbr INTEGER
);

-- A user's favourite diagnosis lists and their codes.
CREATE TABLE IF NOT EXISTS diagnosis_favorite_mstr (
    diag_favorite_id TEXT,
    diag_favorite_name TEXT,
    user_id INTEGER,
    seq_no INTEGER
);

CREATE TABLE IF NOT EXISTS diagnosis_favorite_xref (
    diag_favorite_id TEXT,
    diagnosis_code_id TEXT,
    seq_no INTEGER
);

-- SQL Server's sys.parameters (the stand-in reads sys.X as sys_x; OBJECT_ID gives an object's
-- name, its id here): the declared parameters of the procedures.
CREATE VIEW IF NOT EXISTS sys_parameters AS
SELECT SPECIFIC_NAME AS object_id, PARAMETER_NAME AS name, ORDINAL_POSITION AS parameter_id FROM information_schema_parameters;

-- Problem search: concepts of the extract whose term or fully specified name holds the phrase.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_search_snomed',
    '@pi_search, @pi_user, @pi_practice_id',
    'SELECT c.concept_id, c.description, c.fully_specified_name FROM snomed_concept c
     WHERE EXISTS (SELECT 1 FROM extract_snomed_concept e WHERE e.conceptcode = c.concept_id)
     AND (c.description LIKE ''%'' + @pi_search + ''%'' OR c.fully_specified_name LIKE ''%'' + @pi_search + ''%'')
     ORDER BY c.description');

-- A concept's ICD codes for an encounter date ('yyyyMMdd'; today when empty), within the
-- practice's diagnosis library (every code for the default library, the empty id).
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_map_snomed_to_icd',
    '@pi_concept_id, @pi_diag_lib_id, @pi_encounter_date, @pi_user, @pi_practice_id',
    'SET @pi_encounter_date = IFNULL(NULLIF(@pi_encounter_date, ''''), CONVERT(char(8), GETDATE(), 112));
     SELECT i.icd9cm_code_id AS ICD, i.description AS TERM, i.nghcc_id AS NGHCC_ID, i.ngrxhcc_id AS NGRxHCC_ID
     FROM snomed_icd_map m JOIN icd9cm_code_mstr i ON i.icd9cm_code_id = m.icd9cm_code_id
     WHERE m.concept_id = @pi_concept_id
     AND (IFNULL(m.map_eff_date, '''') = '''' OR m.map_eff_date <= @pi_encounter_date)
     AND (IFNULL(m.map_exp_date, '''') = '''' OR m.map_exp_date > @pi_encounter_date)
     AND (@pi_diag_lib_id = ''00000000-0000-0000-0000-000000000000''
          OR EXISTS (SELECT 1 FROM diagnosis_code_mstr d WHERE d.diagnosis_code_lib_id = @pi_diag_lib_id AND d.icd9cm_code_id = m.icd9cm_code_id))
     ORDER BY i.icd9cm_code_id');

-- Diagnosis search in a library: codes starting with the phrase or descriptions holding it,
-- those whose code or description starts with it first (Rank 1).
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_search_diagnosis',
    '@pi_search, @pi_diag_lib_id',
    'SELECT d.icd9cm_code_id, d.diagnosis_code_id, i.description, d.description AS user_description, i.risk_adjust_code_ind,
            d.icd9cm_code_id AS ICD, i.description AS term, CONVERT(char(8), i.eff_date, 112) AS eff_date, CONVERT(char(8), i.exp_date, 112) AS exp_date,
            CASE WHEN d.diagnosis_code_id LIKE @pi_search + ''%'' OR d.description LIKE @pi_search + ''%'' THEN 1 ELSE 2 END AS Rank
     FROM diagnosis_code_mstr d JOIN icd9cm_code_mstr i ON i.icd9cm_code_id = d.icd9cm_code_id
     WHERE d.diagnosis_code_lib_id = @pi_diag_lib_id
     AND (d.diagnosis_code_id LIKE @pi_search + ''%'' OR d.description LIKE ''%'' + @pi_search + ''%'' OR i.description LIKE ''%'' + @pi_search + ''%'')
     ORDER BY Rank, d.description');

-- The codes of one of the user's favourite lists, in order.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_search_favorite',
    '@pi_search, @pi_favorite_id, @pi_diag_lib_id, @pi_practice_id, @pi_user',
    'SELECT d.icd9cm_code_id, d.diagnosis_code_id, i.description, d.description AS user_description, i.risk_adjust_code_ind,
            d.icd9cm_code_id AS ICD, i.description AS term, CONVERT(char(8), i.eff_date, 112) AS eff_date, CONVERT(char(8), i.exp_date, 112) AS exp_date
     FROM diagnosis_favorite_mstr f JOIN diagnosis_favorite_xref x ON x.diag_favorite_id = f.diag_favorite_id
     JOIN diagnosis_code_mstr d ON d.diagnosis_code_id = x.diagnosis_code_id AND d.diagnosis_code_lib_id = @pi_diag_lib_id
     JOIN icd9cm_code_mstr i ON i.icd9cm_code_id = d.icd9cm_code_id
     WHERE f.diag_favorite_id = @pi_favorite_id AND f.user_id = @pi_user
     AND (@pi_search IS NULL OR d.description LIKE ''%'' + @pi_search + ''%'')
     ORDER BY x.seq_no');

-- The codes of a diagnosis category, in order.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_search_categories',
    '@pi_search, @pi_category_id, @pi_provider_id, @pi_user, @pi_diag_lib_id, @pi_practice_id',
    'SELECT d.icd9cm_code_id, d.diagnosis_code_id, i.description, d.description AS user_description, i.risk_adjust_code_ind,
            d.icd9cm_code_id AS ICD, i.description AS term, CONVERT(char(8), i.eff_date, 112) AS eff_date, CONVERT(char(8), i.exp_date, 112) AS exp_date
     FROM icd_category_xref x
     JOIN diagnosis_code_mstr d ON d.diagnosis_code_id = x.diagnosis_code_id AND d.diagnosis_code_lib_id = @pi_diag_lib_id
     JOIN icd9cm_code_mstr i ON i.icd9cm_code_id = d.icd9cm_code_id
     WHERE x.icd_category_id = @pi_category_id
     AND (@pi_search IS NULL OR d.description LIKE ''%'' + @pi_search + ''%'')
     ORDER BY x.seq_nbr');

-- The patient's chronic (@pi_chronic_ind ''Y'') or other (''N'') diagnoses in the practice, once each.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_search_patient_diag',
    '@pi_search, @pi_patient_id, @pi_diag_lib_id, @pi_chronic_ind, @pi_practice_id, @pi_enterprise_id',
    'SELECT DISTINCT pd.icd9cm_code_id, pd.diagnosis_code_id, i.description, pd.description AS user_description, i.risk_adjust_code_ind,
            pd.icd9cm_code_id AS ICD, i.description AS term, CONVERT(char(8), i.eff_date, 112) AS eff_date, CONVERT(char(8), i.exp_date, 112) AS exp_date
     FROM patient_diagnosis pd JOIN icd9cm_code_mstr i ON i.icd9cm_code_id = pd.icd9cm_code_id
     WHERE pd.person_id = @pi_patient_id AND pd.enterprise_id = @pi_enterprise_id AND pd.practice_id = @pi_practice_id
     AND IFNULL(pd.chronic_ind, ''N'') = @pi_chronic_ind
     AND (@pi_search IS NULL OR pd.description LIKE ''%'' + @pi_search + ''%'')
     ORDER BY user_description');
-- END problems

-- BEGIN chart
-- The chart's vital signs, history templates and refill requests (022, 063, 055 with 109, 081 and
-- 118): the vital signs template (its table is the universal preference TemplateTable, named
-- vital_signs_ by the reads), the family, medical and surgical, tobacco, social, pediatric social
-- and employment history templates, and eRx refill requests (counted on the chart summary).
-- Measurements are FLOAT (REAL affinity): Mono.Data.Sqlite reads a column declared REAL as a Single.
CREATE TABLE IF NOT EXISTS family_hx_dtl_ (
    seq_no TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT, dx_yes_no TEXT, dx_dtl TEXT,
    family_mbr_dtl TEXT, family_mbr_name TEXT, age_dtl_2 TEXT, comment2 TEXT, created_by INTEGER,
    create_timestamp DATETIME
);

-- One row per past disease (disease ...) or surgery (sx_procedure ...).
CREATE TABLE IF NOT EXISTS histories_master_ (
    seq_no TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT, Med_System TEXT,
    diseaseNum TEXT, disease TEXT, diseaseSide TEXT, monthNumberDx TEXT, year_dx TEXT, date_dx TEXT,
    sx_procedure TEXT, procedureSide TEXT, monthNumberPx TEXT, year_px TEXT, date_px TEXT, hospital TEXT, md TEXT,
    md1st TEXT, outcome TEXT, comment2 TEXT, created_by INTEGER, create_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS tobacco_usage_ (
    seq_no TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT, create_timestamp DATETIME,
    txt_max_tobacco_free_duration TEXT, txt_pack_years TEXT, txt_passive_exposure TEXT, txt_relapse_reason TEXT,
    txt_tobacco_type TEXT, txt_tobacco_use_status TEXT, txt_total_pack_years TEXT, txt_tried_to_quit TEXT,
    txt_units_per_day TEXT, txt_year_quit TEXT, txt_yrs_used TEXT
);

CREATE TABLE IF NOT EXISTS employment_dmp_ (
    seq_no TEXT, enterprise_id TEXT, practice_id TEXT, person_id TEXT, name TEXT, mstr_list_item_desc TEXT,
    txt_restrictions TEXT, description TEXT, retire_date TEXT, phone TEXT, extention TEXT, create_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS social_hx_ (
    create_timestamp DATETIME, create_timestamp_tz INTEGER, created_by INTEGER, modify_timestamp DATETIME,
    modify_timestamp_tz INTEGER, modified_by INTEGER, enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT,
    language_at_home TEXT, birthplace TEXT, opt_right_left_hnd TEXT, education_level TEXT, txt_bh_degree TEXT,
    txt_bh_degree_country TEXT, hazard1 TEXT, hazard2 TEXT, opt_military_experience TEXT, txt_military_type TEXT,
    txt_military_branch TEXT, txt_military_years_served TEXT, txt_military_discharge_type TEXT,
    opt_military_stat_overseas TEXT, txt_military_overseas_where TEXT, opt_military_noise_exp TEXT,
    opt_military_biohazard_exp TEXT, previous_widowed TEXT, prev_widow_times TEXT, previous_divorce TEXT,
    prev_divorce_times TEXT, children TEXT, number_sons TEXT, number_daughter TEXT, txt_support_netwk_comments TEXT,
    txt_suuport_network TEXT, txt_primary_res_comments TEXT, tobacco_yes TEXT, tobacco_type TEXT, pack_per_day TEXT,
    txt_unit TEXT, Yrs_Smoked TEXT, packyears TEXT, opt_current_past TEXT, tobaccoQuit TEXT, tobacco_date_stop TEXT,
    txt_prd_tobac_free TEXT, txt_reason_relapse TEXT, passiveSmoke TEXT, txt_concat TEXT, alcohol_yes TEXT,
    caffeine_yes TEXT, caffeine_type TEXT, caffeine_type2 TEXT, caffeine_per_day TEXT, activity_level TEXT,
    helath_club_mbr TEXT, exercise_freq TEXT, exerciseHrsWk TEXT, exercise_type TEXT, exerciseType2 TEXT,
    exerciseType3 TEXT, hobby1 TEXT, hobby2 TEXT, hobby3 TEXT, diet_hx1 TEXT, diet_hx2 TEXT, diet_hx3 TEXT,
    diet_hx4 TEXT, diet_hx5 TEXT, animals TEXT, birds TEXT, dogs TEXT, rodents TEXT, reptiles TEXT, other TEXT,
    txt_pets_doc_txt TEXT, animals_clean TEXT, opt_sleep TEXT, opt_religious_affillation TEXT,
    opt_practice_religion TEXT, opt_spiritual_beliefs TEXT, opt_importance_spirituality TEXT, smoke_detectors TEXT,
    co_detectors TEXT, radon TEXT, homeHeating TEXT, seat_belts TEXT, firearms_yes TEXT, transfusion_yes TEXT,
    travelState INTEGER, txt_travel_out_state TEXT, travelCountry INTEGER, txt_travel_out_counrty TEXT,
    txt_travel_rgn TEXT, chk_travelexposure INTEGER, txt_travel_exposure TEXT, dt_directives_reviewed TEXT,
    ADR_none TEXT, ADR_refused TEXT, ADR_DNR TEXT, ADR_livingwill TEXT, ADR_life_support TEXT, ADR_Attorney TEXT,
    ADR_hcproxy TEXT, proxy_name TEXT, ADR_incremented TEXT, ADR_sum_discussed TEXT, comments TEXT,
    etoh_date_stopped TEXT, alcoholType TEXT, etohfrequency TEXT, last_alcoholic_bev TEXT, amount_per_day TEXT
);

-- Pediatric social history, with the animals at home from two review-of-systems templates.
CREATE TABLE IF NOT EXISTS social_hx_peds_ (
    create_timestamp DATETIME, create_timestamp_tz INTEGER, created_by INTEGER, modify_timestamp DATETIME,
    modify_timestamp_tz INTEGER, modified_by INTEGER, enterprise_id TEXT, practice_id TEXT, person_id TEXT, enc_id TEXT,
    primary_residence TEXT, secondary_res TEXT, care_parent TEXT, weeklyMother INTEGER, careFather TEXT,
    weeklyFather INTEGER, care_grandparent TEXT, weeklyGrandparents INTEGER, care_sibling TEXT, weeklySibling INTEGER,
    care_nanny TEXT, weeklyNanny INTEGER, care_daycare TEXT, weeklyDaycare INTEGER, care_sitter TEXT,
    weeklySitter INTEGER, daycareName TEXT, passiveSmokeDetail TEXT, parentOccupation1 TEXT, txt_prnt_guardian_1 TEXT,
    parentOccupation2 TEXT, txt_prnt_guardian_2 TEXT, parentRelationship TEXT, relationFamilyFri TEXT,
    relationTeacher TEXT, relationFriend TEXT, relationSexes TEXT, relationsGeneral TEXT, relationsConcerns TEXT,
    relationSiblings TEXT, home_neighborhood TEXT, home_type TEXT, home_age TEXT, home_privacy TEXT, home_safe TEXT,
    water_well TEXT, water_city TEXT, water_chlorine TEXT, fluoridated TEXT, home_lead TEXT, helmet TEXT,
    schoolName TEXT, schoolLevel TEXT, gradesEarned TEXT, learningDisab TEXT, learnDisability TEXT,
    specialNeeds TEXT, specialNeedsType TEXT, giftProgram TEXT, school_grade_level TEXT, opt_repeated_grades TEXT,
    txt_repeated_grade TEXT, txt_repeated_grade_detail TEXT, opt_suspended TEXT, txt_suspended_detail TEXT,
    opt_like_school TEXT, opt_truancy TEXT, sleep_naps TEXT, sleep_parents TEXT, sleepQuality TEXT,
    sleep_adequate TEXT, sleepNightmares TEXT, exerciseHrsDay TEXT, tvPerDay TEXT
);
CREATE TABLE IF NOT EXISTS symptom_master2_ (enc_id TEXT, animals_at_home TEXT);
CREATE TABLE IF NOT EXISTS ros_allergic_ (enc_id TEXT, animals_home1 TEXT, animals_home2 TEXT);

-- eRx refill requests from pharmacies, each with its workflow task (user_todo_list).
CREATE TABLE IF NOT EXISTS rx_refill_request (
    request_id TEXT, workflow_task_id TEXT, message_id TEXT, response_id TEXT, provider_id TEXT,
    matched_person_id TEXT, unmatched_request_ind TEXT, refill_response TEXT, ndc_id TEXT, request_med TEXT,
    rx_request_name TEXT, requesting_ncpdp_id TEXT, req_refill_qty TEXT, requested_amount TEXT, sig TEXT,
    days_supply TEXT, last_fill_date TEXT, notes TEXT, dea_class TEXT, created_by INTEGER,
    create_timestamp DATETIME, modified_by INTEGER, modify_timestamp DATETIME,
    written_date TEXT
);
-- END chart

-- BEGIN med-search-fax
-- Medication searches (GalraNo.DataAccess.Mobile.StandardMedicationSearch and
-- .FavoriteMedicationSearch): the drug-name search list (a medid of a name, strength, route and
-- form; generic_medid 0 for a generic), routes, therapeutic classes (hic3), medications hidden
-- from searches (hidden_flag 'Y'), and a provider's favorite groups and the favorite orders in
-- them (medid of a listed drug, or ndc_id 'UDM...' of a locally defined one in fdb_medication).

CREATE TABLE IF NOT EXISTS fdb_med_route_mstr (
    med_route_id INTEGER,
    med_route_desc TEXT
);

CREATE TABLE IF NOT EXISTS fdb_hic3d2 (
    hic3 TEXT,
    hic3_desc TEXT
);

CREATE TABLE IF NOT EXISTS medication_hidden (
    medid INTEGER,
    hidden_flag TEXT,
    enterprise_id TEXT
);

CREATE TABLE IF NOT EXISTS provider_order_group_xref (
    order_group_id TEXT,
    provider_id TEXT,
    group_name TEXT,
    private_group_ind TEXT,
    seq_num INTEGER,
    default_ind TEXT
);

CREATE TABLE IF NOT EXISTS provider_order_mstr (
    order_id TEXT,
    order_group_id TEXT,
    medid INTEGER,
    ndc_id TEXT,
    rx_units TEXT,
    sig_desc TEXT,
    sig_id TEXT, custom_sig_ind TEXT, refills INTEGER, quantity TEXT, duration INTEGER,
    generic_ok_ind TEXT, prn_ind TEXT, limit_renewal TEXT, rx_comment TEXT
);

-- Pharmacies (GalraNo.DataAccess.Mobile.Pharmacy): mail-order permission of a patient, and the
-- pharmacies within @radius miles of a zip code's point in zip_code_mstr (or, with no such zip,
-- of @latitude/@longitude), nearest first, each pharmacy placed at its own 5-digit zip code's point
-- (great-circle distance, earth radius 3958.8 miles).
CREATE TABLE IF NOT EXISTS patient_eligibility (
    person_id TEXT,
    mail_order_authorized_ind TEXT
);

INSERT INTO standin_procedure (name, params, body) VALUES ('ng_get_pharmacies_by_zipcode_radius', '@uZipCode, @radius, @latitude, @longitude',
'SET @latitude = ISNULL((SELECT TOP 1 latitude FROM zip_code_mstr WHERE zip = @uZipCode), @latitude);
 SET @longitude = ISNULL((SELECT TOP 1 longitude FROM zip_code_mstr WHERE zip = @uZipCode), @longitude);
 SELECT * FROM (SELECT p.pharmacy_id AS PharmacyID, p.name AS Name, p.address_line_1 AS AddressLine1,
     p.address_line_2 AS AddressLine2, p.city AS City, p.state AS State, p.zip AS Zip, p.phone AS Phone,
     p.alt_phone AS AlternatePhone, p.alt_phone_desc AS AltPhoneDesc, p.fax AS Fax, p.ncpdp_id AS NcpdpId,
     p.chief_pharm_name AS ChiefPharmName, p.rx_by_fax_ind AS RxByFaxInd, p.active_erx_ind AS ActiveErxInd,
     p.surescripts_enroll_date AS SurescriptsEnrollDate, p.surescripts_unenroll_date AS SurescriptsUnenrollDate,
     7917.6 * ASIN(SQRT(POWER(SIN(RADIANS(z.latitude - @latitude) / 2), 2)
         + COS(RADIANS(@latitude)) * COS(RADIANS(z.latitude)) * POWER(SIN(RADIANS(z.longitude - @longitude) / 2), 2))) AS Distance
     FROM pharmacy_mstr p INNER JOIN zip_code_mstr z ON z.zip = SUBSTRING(p.zip, 1, 5)
     WHERE ISNULL(p.delete_ind, ''N'') <> ''Y'') d
 WHERE Distance <= @radius ORDER BY Distance');

-- Faxes (GalraNo.DataAccess.Fax): a fax for the fax server to send (fax_status Pending until it
-- does; doc_id the record faxed, a patient_medication uniq_id for a prescription) and its audit.
CREATE TABLE IF NOT EXISTS fax_result (
    fax_result_id TEXT, enterprise_id TEXT, practice_id TEXT, location_id TEXT, user_id INTEGER,
    to_name TEXT, to_company TEXT, to_fax TEXT, to_comments TEXT, fax_status TEXT,
    year_sent INTEGER, month_sent INTEGER, day_sent INTEGER, hour_sent INTEGER, minute_sent INTEGER, second_sent INTEGER,
    doc_id TEXT, doc_type TEXT, created_by INTEGER, modified_by INTEGER,
    to_address_line_1 TEXT, to_address_line_2 TEXT, to_city TEXT, to_state TEXT, to_zip TEXT,
    person_id TEXT, toll_ind TEXT, coverpage_ind TEXT, create_timestamp_tz INTEGER, modify_timestamp_tz INTEGER, enc_id TEXT
);

CREATE TABLE IF NOT EXISTS audit_fax_print (
    uniq_id TEXT, person_id TEXT, user_id INTEGER, enc_id TEXT, file_id TEXT, description TEXT,
    operation_type TEXT, send_to TEXT, enterprise_id TEXT, practice_id TEXT, fax_number TEXT,
    audit_timestamp DATETIME, audit_timestamp_tz INTEGER
);
-- END med-search-fax

-- BEGIN medications
-- Prescribing knowledge of the medication master (GalraNo.DataAccess.MedicationMaster): drug
-- directions (sigs) by poeostrid (fdb_med_dosage_order_def, whose fields are never null: empty
-- or 0 when not given; the default ones of a gcn_seqno in
-- fdb_med_dosage_default_xref, the others in fdb_med_dxid_gcn_xref, their extra text pieces by
-- text_code in order of text_sequence), a provider's own directions (fdb_med_dosage_order_custom)
-- and how often a provider used each (fdb_med_provider_sig_xref; poeostrid 0 with
-- custom_dosage_uniq_id for an own one), quantity units (potency units of a dose form, and the
-- units of own directions), the practices' simple sig lists (sig_order_mstr rows of sig_mstr
-- directions), a provider's favorite orders, PRN reasons, and states' restrictions of a drug.

CREATE TABLE IF NOT EXISTS fdb_med_dosage_order_def (
    poeostrid INTEGER, admin_direction TEXT DEFAULT '', admin_direction2 TEXT DEFAULT '', route_description_code INTEGER DEFAULT 0, route TEXT DEFAULT '',
    dosage_form_amount_low TEXT DEFAULT '', dosage_form_amount_high TEXT DEFAULT '', dosage_form_amount_unit_low TEXT DEFAULT '', dosage_form_amount_unit_high TEXT DEFAULT '',
    dosage_low REAL DEFAULT 0, dosage_high REAL DEFAULT 0, dosage_unit_low TEXT DEFAULT '', dosage_unit_high TEXT DEFAULT '',
    frequency_low REAL DEFAULT 0, frequency_high REAL DEFAULT 0, frequency_low2 REAL DEFAULT 0, frequency_high2 REAL DEFAULT 0,
    interval_low REAL DEFAULT 0, interval_high REAL DEFAULT 0, interval_low2 REAL DEFAULT 0, interval_high2 REAL DEFAULT 0,
    interval_unit_high TEXT DEFAULT '', interval_unit_low TEXT DEFAULT '', interval_unit_high2 TEXT DEFAULT '', interval_unit_low2 TEXT DEFAULT '',
    duration_low REAL DEFAULT 0, duration_high REAL DEFAULT 0, duration_unit_low TEXT DEFAULT '', duration_unit_high TEXT DEFAULT '',
    text_code INTEGER DEFAULT 0, dose_calculation_unit TEXT DEFAULT '', calc_required TEXT DEFAULT '', per_day_calc INTEGER DEFAULT 0
);

CREATE TABLE IF NOT EXISTS fdb_med_dosage_default_xref (gcn_seqno INTEGER, poeosetid INTEGER);

CREATE TABLE IF NOT EXISTS fdb_med_dxid_gcn_xref (gcn_seqno INTEGER, poeosetid INTEGER);

CREATE TABLE IF NOT EXISTS fdb_med_dosage_default_text (text_code INTEGER, text_sequence INTEGER, text TEXT);

CREATE TABLE IF NOT EXISTS fdb_med_dosage_order_custom (
    uniq_id TEXT, provider_id TEXT, location_id TEXT, gcn_seqno INTEGER, admin_direction TEXT, admin_direction2 TEXT,
    route_description_code INTEGER, route TEXT,
    dosage_form_amount_low TEXT, dosage_form_amount_high TEXT, dosage_form_amount_unit_low TEXT, dosage_form_amount_unit_high TEXT,
    dosage_low REAL, dosage_high REAL, dosage_unit_low TEXT, dosage_unit_high TEXT,
    frequency_low REAL, frequency_high REAL, frequency_low2 REAL, frequency_high2 REAL,
    interval_low REAL, interval_high REAL, interval_low2 REAL, interval_high2 REAL,
    interval_unit_high TEXT, interval_unit_low TEXT, interval_unit_high2 TEXT, interval_unit_low2 TEXT,
    duration_low REAL, duration_high REAL, duration_unit_low TEXT, duration_unit_high TEXT,
    additional_text TEXT, special_instruction TEXT, created_by INTEGER, modified_by INTEGER,
    create_timestamp DATETIME, modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS fdb_med_provider_sig_xref (
    uniq_id TEXT, location_id TEXT, provider_id TEXT, poeostrid INTEGER, custom_dosage_uniq_id TEXT, gcn_seqno INTEGER,
    usage_count INTEGER, created_by INTEGER, modified_by INTEGER, create_timestamp DATETIME, modify_timestamp DATETIME
);

CREATE TABLE IF NOT EXISTS fdb_ncpdp_potency_mstr (
    quantity_qualifier_id INTEGER, quantity_qualifier_code TEXT, quantity_qualifier_desc TEXT, available_ind TEXT
);

CREATE TABLE IF NOT EXISTS fdb_ncpdp_qq_mstr (quantity_qualifier_code TEXT, quantity_qualifier_desc TEXT, available_ind TEXT);

CREATE TABLE IF NOT EXISTS fdb_dose_form_qq_xref (dose_form_id TEXT, quantity_qualifier_id INTEGER);

CREATE TABLE IF NOT EXISTS sig_mstr (sig_key INTEGER, description TEXT);

CREATE TABLE IF NOT EXISTS sig_order_mstr (
    unique_id TEXT, med_id INTEGER, sig_code INTEGER, quantity TEXT, refills TEXT, is_generic_ok TEXT,
    sequence_num INTEGER, delete_ind TEXT
);

-- Prescribing defaults by NDC of databases before version 5.7 (medication_defaults since).
CREATE TABLE IF NOT EXISTS medication (
    ndc_id TEXT, default_generic_ok TEXT, default_sig TEXT, default_qty TEXT, default_refills TEXT
);

CREATE TABLE IF NOT EXISTS medication_provider_mstr (provider_id TEXT, ndc_id TEXT, no_dea_check_ind TEXT);

CREATE TABLE IF NOT EXISTS med_state_dea_reg_mstr (med_id INTEGER, disable_fax_ind TEXT, disable_erx_ind TEXT);

CREATE TABLE IF NOT EXISTS medication_reasons (medication_reason_desc TEXT, delete_ind TEXT);
-- END medications

-- BEGIN procedures
-- A patient's procedures and charges and the procedure master (065, 092, 014 with 091, 020, 135,
-- 075, 096 and 064): the service item library (prices, place of service, modifiers; eff_date and
-- exp_date are 'yyyyMMdd' text), its groups (members; by payer and location), its price exceptions
-- (chosen through provider_practice_payers), the service categories, and the pending charge each
-- billed procedure leaves. fn_GetTopPatientProcedures: the procedures a user added most at a
-- location in the last days, from one library (a table function, inlined into its FROM).

CREATE TABLE IF NOT EXISTS service_item_mstr (
    service_item_lib_id TEXT, service_item_id TEXT, description TEXT, cpt4_code_id TEXT, place_of_service TEXT,
    current_price DECIMAL, current_price_facility DECIMAL, def_quantity INTEGER, modifier_1 TEXT, modifier_2 TEXT,
    sim_exception_detail_id TEXT, eff_date TEXT, exp_date TEXT, delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS sim_groups (
    service_item_lib_id TEXT, service_item_group_name TEXT, description TEXT, delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS sim_group_members (
    service_item_lib_id TEXT, service_item_group_name TEXT, service_item_id TEXT, quantity INTEGER, seq_nbr INTEGER
);

CREATE TABLE IF NOT EXISTS sim_group_location_payer (
    service_item_lib_id TEXT, service_item_group_name TEXT, all_payer_ind TEXT, payer_id TEXT, all_loc_ind TEXT,
    location_id TEXT
);

CREATE TABLE IF NOT EXISTS sim_exception (
    service_item_lib_id TEXT, sim_exception_id TEXT, description TEXT, delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS sim_exception_detail (
    service_item_lib_id TEXT, sim_exception_id TEXT, sim_exception_detail_id TEXT, amt DECIMAL, fac_amt DECIMAL,
    place_of_service TEXT, modifier_1 TEXT, modifier_2 TEXT
);

CREATE TABLE IF NOT EXISTS provider_practice_payers (
    practice_id TEXT, provider_id TEXT, payer_id TEXT, location_id TEXT, eff_date TEXT, exp_date TEXT,
    sim_exception_id TEXT, contract_exception_id TEXT, default_payer_ind TEXT, default_location_ind TEXT
);

CREATE TABLE IF NOT EXISTS svc_category_mstr (svc_category_id TEXT, description TEXT, delete_ind TEXT);

CREATE TABLE IF NOT EXISTS provider_svc_category_mstr (provider_id TEXT, svc_category_id TEXT);

CREATE TABLE IF NOT EXISTS svc_xref_mstr (svc_category_id TEXT, service_item_id TEXT);

INSERT INTO standin_function (name, params, body) VALUES ('fn_GetTopPatientProcedures',
'@location_id, @top_n, @user_id, @days_back, @service_item_lib_id',
'SELECT p.service_item_desc, p.service_item_id, p.cpt4_code_id, COUNT(*) AS times FROM patient_procedure p
 WHERE p.location_id = @location_id AND p.created_by = @user_id AND p.service_item_lib_id = @service_item_lib_id
 AND p.delete_ind <> ''Y'' AND p.create_timestamp >= DATEADD(day, -@days_back, GETDATE())
 GROUP BY p.service_item_id, p.service_item_desc, p.cpt4_code_id ORDER BY COUNT(*) DESC, p.service_item_desc LIMIT @top_n');
-- END procedures

-- BEGIN telephone
-- Telephone calls (103 with 081's TelephoneCallDataAccess) use the call tables of the clinical
-- chart. The mobile note (023) is stored as a
-- patient document (077): the practice's document storage (practice_emr.document_storage_id ->
-- storage; a FILE storage's connection_info is the folder), the document's location columns and
-- database-stored documents (binarydatadoc).
CREATE TABLE IF NOT EXISTS practice_emr (
    practice_id TEXT, document_storage_id TEXT
);

CREATE TABLE IF NOT EXISTS storage (
    storage_id TEXT, description TEXT, connection_info TEXT, storage_type TEXT
);

CREATE TABLE IF NOT EXISTS binarydatadoc (
    enterprise_id TEXT, practice_id TEXT, binaryid TEXT, binarytype TEXT, binarydescription TEXT,
    created_by INTEGER, modified_by INTEGER, create_timestamp DATETIME, modify_timestamp DATETIME, binarydata BLOB
);

-- END telephone

-- BEGIN documents
-- A patient's documents, images and scanned pages (108 with 090, 077, 114): EHR images kept as
-- files name their folder (location, sub_location) as documents do; a user's annotation settings.
CREATE TABLE IF NOT EXISTS epm_user_pref (
    user_id INTEGER, annotation_font_size INTEGER, annotation_font TEXT, annotation_color TEXT,
    single_click_signature_ind TEXT, disable_signature_warning_ind TEXT, spool_each_page_ind TEXT,
    default_watermark_text_ind TEXT, default_watermark_text TEXT
);

-- Index fields of scanned documents (date of service, rendering provider).
CREATE TABLE IF NOT EXISTS doc_field_mstr (
    doc_field_id TEXT, description TEXT
);
-- END documents

-- BEGIN erx
-- eRx messages: each sent or received SCRIPT message (a refill request under its request id, with
-- the response written to it), the outbox the SureScripts sender reads, the pharmacies of the eRx
-- network, the patient notices of a refill answer (text kept as a blob when the enterprise says so)
-- and the SureScripts settings.
CREATE TABLE IF NOT EXISTS erx_message_history (
    enterprise_id TEXT, practice_id TEXT, message_id TEXT, erx_type TEXT, request_type TEXT, request_message TEXT,
    response_type TEXT, response_message TEXT, pharmacy_id TEXT, provider_id TEXT, person_id TEXT, medication_id TEXT,
    created_by INTEGER, modified_by INTEGER, create_timestamp DATETIME, modify_timestamp DATETIME
);
CREATE TABLE IF NOT EXISTS surescripts_msg_export (
    message_id TEXT, message_type TEXT, status TEXT, sent_count INTEGER, last_sent DATETIME, err_message_id TEXT,
    message TEXT, created_by INTEGER, create_timestamp DATETIME, response_text TEXT, response_status TEXT,
    description TEXT, code TEXT, data TEXT, modified_by INTEGER, modify_timestamp DATETIME, row_timestamp BLOB
);
CREATE TABLE IF NOT EXISTS erx_pharmacy_mstr (
    ncpdp_id TEXT, name TEXT, address_line_1 TEXT, city TEXT, state TEXT, zip TEXT, phone TEXT
);
CREATE TABLE IF NOT EXISTS erx_pharmacy_xref (ncpdp_id TEXT, pharmacy_id TEXT);
CREATE TABLE IF NOT EXISTS binarydataemail (
    enterprise_id TEXT, practice_id TEXT, binaryid TEXT, binarytype TEXT, binarydescription TEXT, binarydata BLOB,
    created_by INTEGER, modified_by INTEGER, create_timestamp DATETIME, modify_timestamp DATETIME
);
CREATE TABLE IF NOT EXISTS surescripts_config (config_id TEXT, config_value TEXT);

-- ng_ss_get_unmatched_requests: the provider's open refill requests no patient is matched to yet.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_ss_get_unmatched_requests',
'@pi_user_id, @pi_provider_id, @pi_enterprise_id, @pi_practice_id',
'SELECT r.request_id, r.workflow_task_id, r.request_med, r.sig, r.rx_request_name, r.written_date, r.matched_person_id, '''' AS AccessibleToUser, r.req_refill_qty FROM rx_refill_request r INNER JOIN user_todo_list t ON t.task_id = r.workflow_task_id WHERE r.provider_id = @pi_provider_id AND r.unmatched_request_ind = ''Y'' AND r.refill_response IS NULL AND t.task_completed = 0 AND t.task_deleted IS NULL AND t.enterprise_id = @pi_enterprise_id AND t.practice_id = @pi_practice_id ORDER BY r.create_timestamp');

-- ng_ss_match_refill_item: matches a refill request to the patient (the request and its task); gives the task id.
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_ss_match_refill_item',
'@po_task_id OUTPUT, @pi_person_id, @pi_request_id',
'UPDATE rx_refill_request SET matched_person_id = @pi_person_id, unmatched_request_ind = ''N'', modify_timestamp = GETDATE() WHERE request_id = @pi_request_id;
UPDATE user_todo_list SET pat_acct_id = @pi_person_id, pat_item_type = ''R'' WHERE task_id = (SELECT workflow_task_id FROM rx_refill_request WHERE request_id = @pi_request_id);
SET @po_task_id = (SELECT workflow_task_id FROM rx_refill_request WHERE request_id = @pi_request_id)');

-- ng_ss_get_refill_med_id: the patient's latest prescription of the NDC in the practice (result 1 when none).
INSERT INTO standin_procedure (name, params, body) VALUES ('ng_ss_get_refill_med_id',
'@po_result_code OUTPUT, @po_result_message OUTPUT, @po_medication_id OUTPUT, @pi_person_id, @pi_ndc_id, @pi_practice_id',
'SET @po_medication_id = (SELECT MAX(uniq_id) FROM patient_medication WHERE person_id = @pi_person_id AND ndc_id = @pi_ndc_id AND practice_id = @pi_practice_id AND create_timestamp = (SELECT MAX(create_timestamp) FROM patient_medication WHERE person_id = @pi_person_id AND ndc_id = @pi_ndc_id AND practice_id = @pi_practice_id));
SET @po_result_code = CASE WHEN @po_medication_id IS NULL THEN 1 ELSE 0 END;
SET @po_result_message = CASE WHEN @po_medication_id IS NULL THEN ''No prescription of the medication was found.'' ELSE '''' END');
-- END erx
