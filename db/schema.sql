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
    enterprise_id TEXT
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
    mstr_list_item_desc TEXT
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
    exp_date DATETIME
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
    payer_name TEXT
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
    delete_ind TEXT
);

CREATE TABLE IF NOT EXISTS page (
    page_id TEXT,
    document_id TEXT,
    sequence_nbr INTEGER,
    location TEXT,
    sub_location TEXT,
    file_name TEXT,
    delete_ind TEXT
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
