#!/bin/bash
# Tworzy bazę KPWeb na lokalnym serwerze Firebird 3 (localhost:3050) i zakłada w niej
# schemat z kpbaza.sql (obok tego skryptu).
# Użycie: db/utworz_baze.sh <ścieżka-pliku-bazy>
# Gdy plik bazy już istnieje, skrypt niczego nie zmienia.
# Hasło SYSDBA: zmienna ISC_PASSWORD, a bez niej ISC_PASSWORD z pliku pakietu Debiana
# /etc/firebird/3.0/SYSDBA.password; użytkownik: ISC_USER (domyślnie SYSDBA).
# Kod wyjścia różny od 0 przy każdym błędzie SQL (plik bazy jest wtedy usuwany).
set -u

KATALOG="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
SKRYPT="$KATALOG/kpbaza.sql"
PLIK_HASLA=/etc/firebird/3.0/SYSDBA.password

if [ $# -ne 1 ] || [ -z "$1" ]; then
    echo "Użycie: $0 <ścieżka-pliku-bazy>" >&2
    exit 2
fi

BAZA="$(realpath -m -- "$1")"

if [ -e "$BAZA" ]; then
    echo "Baza $BAZA już istnieje - pomijam tworzenie."
    exit 0
fi

if [ -z "${ISC_PASSWORD:-}" ]; then
    if [ -r "$PLIK_HASLA" ]; then
        ISC_PASSWORD="$(. "$PLIK_HASLA" && echo "${ISC_PASSWORD:-}")"
    fi
fi
if [ -z "${ISC_PASSWORD:-}" ]; then
    echo "Brak hasła SYSDBA: ustaw ISC_PASSWORD albo udostępnij $PLIK_HASLA." >&2
    exit 1
fi
export ISC_USER="${ISC_USER:-SYSDBA}"
export ISC_PASSWORD

mkdir -p "$(dirname "$BAZA")"

WYNIK="$(isql-fb -q 2>&1 <<SQL
CREATE DATABASE 'localhost/3050:$BAZA' PAGE_SIZE 16384 DEFAULT CHARACTER SET WIN1250;
SQL
)"
if [ $? -ne 0 ] || [ ! -e "$BAZA" ] || [ -n "$WYNIK" ]; then
    echo "Nie udało się utworzyć bazy $BAZA:" >&2
    echo "$WYNIK" >&2
    exit 1
fi

WYNIK="$(isql-fb -q -b -i "$SKRYPT" "localhost/3050:$BAZA" 2>&1)"
KOD=$?
if [ $KOD -ne 0 ] || [ -n "$WYNIK" ]; then
    echo "Błąd podczas wykonywania $SKRYPT w bazie $BAZA:" >&2
    echo "$WYNIK" >&2
    rm -f -- "$BAZA"
    exit 1
fi

echo "Utworzono bazę $BAZA."
