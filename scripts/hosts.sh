#!/usr/bin/env bash
# Installs what is missing and starts the hosts moBlog talks to: MariaDB and the real WordPress,
# served at http://127.0.0.1:$WP_PORT with the admin account $WP_USER / $WP_PASSWORD.
# Sourced by test.sh and start.sh.
set -e
export WP_PORT=${WP_PORT:-8080} WP_USER=${WP_USER:-admin} WP_PASSWORD=${WP_PASSWORD:-moblog-pass}
packages="mono-devel libmono-system-windows-forms4.0-cil libgdata2.1-cil xvfb xauth wordpress php-cli php-mysql php-xml mariadb-server curl"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $packages
fi
service mariadb start >/dev/null || (mysqld_safe >/dev/null 2>&1 &)
until mysqladmin ping --silent >/dev/null 2>&1; do sleep 1; done
mysql -e "CREATE DATABASE IF NOT EXISTS wordpress; CREATE USER IF NOT EXISTS wordpress@localhost IDENTIFIED BY 'wordpress'; GRANT ALL ON wordpress.* TO wordpress@localhost;"
cat > /etc/wordpress/config-127.0.0.1.php <<'PHP'
<?php
define('DB_NAME', 'wordpress');
define('DB_USER', 'wordpress');
define('DB_PASSWORD', 'wordpress');
define('DB_HOST', 'localhost');
PHP
wp="http://127.0.0.1:$WP_PORT"
if ! curl -s -o /dev/null "$wp/xmlrpc.php"; then
  (php -S 127.0.0.1:$WP_PORT -t /usr/share/wordpress >/tmp/wordpress.log 2>&1 &)
  until curl -s -o /dev/null "$wp/xmlrpc.php"; do sleep 1; done
fi
curl -s -o /dev/null "$wp/wp-admin/install.php?step=2" --data-urlencode weblog_title=moBlog --data-urlencode user_name=$WP_USER \
  --data-urlencode admin_password=$WP_PASSWORD --data-urlencode admin_password2=$WP_PASSWORD -d pw_weak=1 -d admin_email=admin@example.com
for category in News Tech "Tech News"; do
  curl -s -o /dev/null "$wp/xmlrpc.php" -H 'Content-Type: text/xml' -d "<methodCall><methodName>wp.newCategory</methodName><params>
<param><value>1</value></param><param><value>$WP_USER</value></param><param><value>$WP_PASSWORD</value></param>
<param><value><struct><member><name>name</name><value>$category</value></member></struct></value></param></params></methodCall>"
done
# The stand-in for Google sign-in, Blogger, Picasa and LiveSpaces, reached as an HTTP proxy; its
# certificate is trusted by Mono, and the program reaches it through http_proxy.
export STANDIN_PORT=${STANDIN_PORT:-8118} STANDIN_USER=${STANDIN_USER:-writer@example.com} STANDIN_PASSWORD=${STANDIN_PASSWORD:-standin-pass}
if ! (exec 3<>/dev/tcp/127.0.0.1/$STANDIN_PORT) 2>/dev/null; then
  dotnet build -v q stubs/GoogleStandIn -o /tmp/standin >/dev/null
  rm -f /tmp/standin.pem
  (dotnet /tmp/standin/GoogleStandIn.dll $STANDIN_PORT "$wp/xmlrpc.php" /tmp/standin.pem 2 "$STANDIN_USER:$STANDIN_PASSWORD:Tales,Notes,Diary" >/tmp/standin.log 2>&1 &)
  until [ -s /tmp/standin.pem ]; do sleep 1; done
  cert-sync --user /tmp/standin.pem >/dev/null
fi
export http_proxy=http://127.0.0.1:$STANDIN_PORT
