#!/bin/bash
# Uruchamia serwer Firebird 3 (pakiet Debiana firebird3.0-server) w tle, jeśli nic
# nie nasłuchuje na localhost:3050, i czeka, aż serwer przyjmuje połączenia.
# Użycie: db/start_firebird.sh
set -u

PORT=3050
SERWER=/usr/sbin/firebird
DZIENNIK="${TMPDIR:-/tmp}/firebird-server.log"

nasluchuje() {
    (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null
}

if nasluchuje; then
    echo "Firebird już nasłuchuje na porcie $PORT."
    exit 0
fi

if [ ! -x "$SERWER" ]; then
    echo "Brak $SERWER (zainstaluj pakiet firebird3.0-server)." >&2
    exit 1
fi

nohup "$SERWER" >>"$DZIENNIK" 2>&1 </dev/null &
PID=$!

for _ in $(seq 1 60); do
    if nasluchuje; then
        echo "Firebird uruchomiony (pid $PID, port $PORT, dziennik $DZIENNIK)."
        exit 0
    fi
    if ! kill -0 "$PID" 2>/dev/null; then
        echo "Serwer Firebird zakończył się przy starcie; zob. $DZIENNIK." >&2
        exit 1
    fi
    sleep 0.5
done

echo "Firebird nie przyjmuje połączeń na porcie $PORT po 30 s; zob. $DZIENNIK." >&2
exit 1
