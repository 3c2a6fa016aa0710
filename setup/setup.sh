#!/usr/bin/env bash
# Sets up this machine's databases: starts MariaDB if it is not running, creates the main
# database and its user, loads the schema and the rows the code needs, and writes the control
# database (AccessManager_Config) with the access_database_setup row and one active account.
# Settings (environment, with their defaults):
#   AM_DB_HOST=127.0.0.1 AM_DB_PORT=3306 AM_DB_NAME=accessmanager AM_DB_USER=am AM_DB_PASSWORD=am
#   AM_ACCOUNT=admin AM_ACCOUNT_PASSWORD=admin
#   AM_SERVER_IP: this machine's address as the services see it (default: the first IPv4
#     address that Mono resolves for the host name, as Utility.GetAllIPAddress does)
#   AM_MAGIC=belsanix: the terminal group's magic string (the agent's log key)
#   AM_TIMEZONE=UTC
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/.." && pwd)
export AM_DB_HOST=${AM_DB_HOST:-127.0.0.1} AM_DB_PORT=${AM_DB_PORT:-3306}
export AM_DB_NAME=${AM_DB_NAME:-accessmanager} AM_DB_USER=${AM_DB_USER:-am} AM_DB_PASSWORD=${AM_DB_PASSWORD:-am}
export AM_ACCOUNT=${AM_ACCOUNT:-admin} AM_ACCOUNT_PASSWORD=${AM_ACCOUNT_PASSWORD:-admin}
export AM_SERVER_IP=${AM_SERVER_IP:-$(csharp -e 'foreach (var a in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList) if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) { print(a); break; }')}
export AM_MAGIC=${AM_MAGIC:-belsanix} AM_TIMEZONE=${AM_TIMEZONE:-UTC}
# CommonApplicationData is /usr/share on Mono; the code names this folder.
data=/usr/share/Belsanix/AccessManager

if ! mysqladmin --protocol=socket -uroot status >/dev/null 2>&1; then
  (service mariadb start || service mysql start) >/dev/null
fi
mysql --protocol=socket -uroot <<SQL
CREATE DATABASE IF NOT EXISTS \`$AM_DB_NAME\`;
CREATE USER IF NOT EXISTS '$AM_DB_USER'@'localhost' IDENTIFIED BY '$AM_DB_PASSWORD';
CREATE USER IF NOT EXISTS '$AM_DB_USER'@'%' IDENTIFIED BY '$AM_DB_PASSWORD';
GRANT ALL ON \`$AM_DB_NAME\`.* TO '$AM_DB_USER'@'localhost';
GRANT ALL ON \`$AM_DB_NAME\`.* TO '$AM_DB_USER'@'%';
SQL
mkdir -p "$data"
# The code spells the folder both Belsanix and BelsaNix: one folder under both names.
[ -e /usr/share/BelsaNix ] || ln -s Belsanix /usr/share/BelsaNix
cp "$here/app_settings.xml" "$data/app_settings.xml"
/usr/bin/python3 "$here/seed.py" "$root/001_AccessManagerCore/src/AccessManagerCore/Mappings/AccessManager.mariadb.sql" \
  "$root/001_AccessManagerCore/src/AccessManagerCore/ControlDB.sql" "$data/AccessManager_Config"
