CREATE TABLE app_log_ent (
    id_job INTEGER PRIMARY KEY,
    li_job VARCHAR(255),
    li_status VARCHAR(50),
    dt_job TIMESTAMP NULL,
    dt_end_job TIMESTAMP NULL,
    li_userlaunch VARCHAR(255)
);
CREATE TABLE app_log_lig (
    id_ligne INTEGER PRIMARY KEY,
    id_job INTEGER,
    dt_event TIMESTAMP NULL,
    li_origin VARCHAR(255),
    li_level VARCHAR(50),
    li_classe VARCHAR(255),
    li_function VARCHAR(255),
    li_message VARCHAR(4000)
);
