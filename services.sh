#!/bin/bash
# Installs (Debian) and starts the services AccurateUpdate needs on this machine:
# MariaDB with the databases eldelix and eldelix_dev, and an FTP server on 127.0.0.1.
set -e
cd "$(dirname "$0")"
FTP_PORT=2121
FTP_ROOT=/tmp/accurateupdate-ftp

if ! command -v mono >/dev/null || ! command -v mariadbd >/dev/null || ! /usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mariadb-server python3-pyftpdlib >/dev/null
fi

mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -e "CREATE USER IF NOT EXISTS 'accurate'@'%' IDENTIFIED BY 'accurate';"
for db in eldelix eldelix_dev; do
    mysql -e "CREATE DATABASE IF NOT EXISTS $db CHARACTER SET utf8mb4; GRANT ALL ON $db.* TO 'accurate'@'%';"
    mysql "$db" < src/AccurateUpdate/schema.sql
    mysql "$db" -e "REPLACE INTO tb_sys_config (ConfigItem, ConfigValue) VALUES
        ('FtpIPAddress', '127.0.0.1:$FTP_PORT'), ('FtpUser', 'accurate'),
        ('FtpPassword', 'accurate'), ('FtpFullUpgradeDir', 'full');"
done

mkdir -p "$FTP_ROOT/full"
if ! (exec 3<>/dev/tcp/127.0.0.1/$FTP_PORT) 2>/dev/null; then
    nohup /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p $FTP_PORT -u accurate -P accurate -d "$FTP_ROOT" -w \
        >/tmp/accurateupdate-ftp.log 2>&1 &
    for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$FTP_PORT) 2>/dev/null && break; sleep 0.2; done
fi
