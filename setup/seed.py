"""Loads the main database schema and the rows the code needs (MariaDB), and writes the control
database from its schema (SQLite). Called by setup.sh, which exports the AM_* settings."""
import os
import sqlite3
import sys

import pymysql

main_schema, control_schema, control_file = sys.argv[1:4]
env = os.environ

db = pymysql.connect(host=env["AM_DB_HOST"], port=int(env["AM_DB_PORT"]), user=env["AM_DB_USER"],
                     password=env["AM_DB_PASSWORD"], database=env["AM_DB_NAME"], autocommit=True)
with db.cursor() as cur:
    body = "\n".join(l for l in open(main_schema) if not l.startswith("--"))
    for statement in body.split(";"):
        if statement.strip():
            cur.execute(statement)
    cur.executemany("INSERT INTO access_rid (table_type, RID) VALUES (%s, 0)",
                    [(t,) for t in ("USER", "DEPARTMENT", "GROUPS", "GROUPS_RIGHT", "HOLIDAY", "BELLSCHEDULE", "EVENTLOG")])
    # ConfigType: AutoSync 1, DBVersion 2, SMSversion 3, Emailversion 4, APBMode 5.
    cur.executemany("INSERT INTO access_config (ConfigID, Value, Descriptions) VALUES (%s, %s, %s)",
                    [(1, 1, "AutoSync"), (2, 1, "DBVersion"), (3, 0, ""), (4, 0, ""), (5, 0, "APBMode")])
    cur.execute("INSERT INTO access_terminal_settings (Terminal_Group, apb_method, apb_level, timezone, sntp_enable,"
                " sntp_server, magic_str, agent_server_type, agent_server_ip, agent_port, agent_end_point,"
                " access_server_ip) VALUES (%s, 0, %s, %s, 0, %s, %s, 0, %s, %s, %s, %s)",
                ("Default", "0", env["AM_TIMEZONE"], "", env["AM_MAGIC"], env["AM_SERVER_IP"],
                 int(env.get("AM_PORT", "8080")), "/AgentService.asmx", env["AM_SERVER_IP"]))
    cur.execute("INSERT INTO access_department (DepartmentID, DepartmentName, DepartmentDesc) VALUES (0, %s, %s)",
                ("Default", "Default"))
    cur.execute("INSERT INTO access_group (GroupID, GroupName, DepartmentID) VALUES (0, %s, 0)", ("Default",))
db.close()

if os.path.exists(control_file):
    os.remove(control_file)
ctl = sqlite3.connect(control_file)
ctl.executescript(open(control_schema).read())
ctl.execute("INSERT INTO access_database_setup (ApplicationID, DatabaseType, DatabaseServer, DatabaseInstance,"
            " DatabasePort, DatabaseName, DatabaseUser, DatabasePassword) VALUES (1, 1, ?, '', ?, ?, ?, ?)",
            (env["AM_DB_HOST"], env["AM_DB_PORT"], env["AM_DB_NAME"], env["AM_DB_USER"], env["AM_DB_PASSWORD"]))
ctl.execute("INSERT INTO access_account (AccountID, AccountLogin, AccountPassword, AccountName, Admin, Activate,"
            " DepartmentID) VALUES (1, ?, ?, ?, 1, 1, 0)", (env["AM_ACCOUNT"], env["AM_ACCOUNT_PASSWORD"], "Administrator"))
ctl.execute("INSERT INTO access_timezone (StandardName, ZoneName) VALUES (?, ?)", (env["AM_TIMEZONE"], env["AM_TIMEZONE"]))
ctl.commit()
ctl.close()
