#!/usr/bin/env bash
# 在本机运行 iQSAsst 所需的替代环境：Debian 软件包、MariaDB（代替 SQL Server/Access 数据库）及表结构、
# Xvfb（没有 DISPLAY 时）和 ISMP 服务替代品。
#   bash stubs/run.sh test            安装、准备数据库、编译并运行测试
#   bash stubs/run.sh start [端口 [服务替代品的选项]]  准备数据库、编译，启动 ISMP 服务替代品和 iQSAsst
set -euo pipefail
cd "$(dirname "$0")/.."

SUDO=""
[ "$(id -u)" = 0 ] || SUDO=sudo
missing=""
for p in mono-devel libmono-system-web-services4.0-cil libmono-system-windows-forms4.0-cil xvfb mariadb-server fonts-wqy-zenhei locales; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  $SUDO apt-get update -q
  DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q $missing
fi

# 程序按 zh_CN.UTF-8 格式化日期、写日志
if ! locale -a | grep -qi '^zh_CN.utf8$'; then
  echo 'zh_CN.UTF-8 UTF-8' | $SUDO tee -a /etc/locale.gen >/dev/null
  $SUDO locale-gen
fi

# MariaDB：账号 iqs/iqs（OleDb 替代品的默认值），数据库 telnoto_iQS、telnoto_iDecl、database
# （Jet 的 telnoto_iQS.mdb 和 module10\database.mdb）以及测试用的 iqs_test
mysqladmin ping >/dev/null 2>&1 || $SUDO service mariadb start
sql="CREATE USER IF NOT EXISTS 'iqs'@'localhost' IDENTIFIED BY 'iqs';"
for db in telnoto_iQS telnoto_iDecl database iqs_test; do
  sql="$sql CREATE DATABASE IF NOT EXISTS \`$db\` DEFAULT CHARSET utf8mb4; GRANT ALL ON \`$db\`.* TO 'iqs'@'localhost';"
done
$SUDO mysql -e "$sql"
for db in telnoto_iQS telnoto_iDecl database iqs_test; do
  cat db/schema.sql stubs/OleDb/cdate.sql | $SUDO mysql "$db"
done

# 没有 DISPLAY 时启动自己的 Xvfb，由它选一个空闲的显示号（旧的 /tmp/.X11-unix 套接字不算数）
pids=""
trap '[ -z "$pids" ] || kill $pids' EXIT
if [ -z "${DISPLAY:-}" ]; then
  fd="$(mktemp)"
  Xvfb -displayfd 3 -screen 0 1024x768x24 3>"$fd" >/dev/null 2>&1 &
  pids="$!"
  for i in $(seq 100); do [ -s "$fd" ] && break; sleep 0.1; done
  export DISPLAY=":$(head -1 "$fd")"
  rm -f "$fd"
fi
export MONO_IOMAP=all LANG=zh_CN.UTF-8

case "${1:-start}" in
  test)
    dotnet build
    dotnet test tests/iQSAsst.Tests
    ;;
  start)
    port="${2:-8090}"
    dotnet build
    dotnet build stubs/ISMPService
    mono stubs/ISMPService/bin/Debug/net48/ISMPService.exe "$port" "${@:3}" &
    pids="$pids $!"
    echo "ISMP 服务替代品监听端口 $port：在“我要配置系统参数”的代理服务器设置中填 localhost 和 $port"
    mono bin/Debug/net48/iQSAsst.exe
    ;;
esac
