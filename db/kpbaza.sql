/*
 * KPWeb - schemat bazy danych Firebird 3 (dialekt 3).
 *
 * Uruchamiany na istniejącej, pustej bazie utworzonej z DEFAULT CHARACTER SET WIN1250:
 *     isql-fb -q -i db/kpbaza.sql <baza>          (zwykle przez db/utworz_baze.sh)
 * Skrypt jest w UTF-8, ale teksty z polskimi znakami mają prefiks _UTF8, więc działa
 * przy dowolnym zestawie znaków połączenia isql.
 *
 * Zasady typów (notatki schema-A/B/C): INTEGER dla identyfikatorów, flag 0/1 i kodów
 * (kod robi (int)); DOUBLE PRECISION dla kwot i godzin; TIMESTAMP tam, gdzie zapisywany
 * jest czas; VARCHAR(31) dla symboli osób (= login = użytkownik Firebirda, CURRENT_USER).
 * Bez BOOLEAN, SMALLINT i NUMERIC.
 *
 * Układ: generatory; tabele pogrupowane modułami (w module alfabetycznie);
 * tabele łączące; prawa; rejestr zmian; klucze obce; indeksy; wyzwalacze; procedury;
 * uprawnienia; dane stałe. Nowe kolumny dopisywać w CREATE TABLE danej tabeli.
 */

SET SQL DIALECT 3;

/* Nazwy kluczy obcych INTEG_* (niżej) są też nazwami, które Firebird nadaje sam
   ograniczeniom NOT NULL. Rezerwujemy je tu, a zwalniamy tuż przed kluczami obcymi. */
CREATE TABLE REZERWACJA_NAZW_INTEG (
    X INTEGER,
    CONSTRAINT INTEG_236 CHECK (X IS NULL),
    CONSTRAINT INTEG_243 CHECK (X IS NULL),
    CONSTRAINT INTEG_247 CHECK (X IS NULL),
    CONSTRAINT INTEG_262 CHECK (X IS NULL),
    CONSTRAINT INTEG_279 CHECK (X IS NULL),
    CONSTRAINT INTEG_340 CHECK (X IS NULL)
);

/* ===================================================================== */
/* Generatory (wywoływane w kodzie przez GEN_ID(nazwa, 1))               */
/* ===================================================================== */

CREATE SEQUENCE CYKLE_AN;                        /* TERMINY.CYKL_ID nowego cyklu */
CREATE SEQUENCE GEN_CZYNNOSCI;
CREATE SEQUENCE GEN_CZYNNOSCI_KOSZTY;            /* CZYNNOSCI_KOSZTY i CZYNNOSCI_ZADANIA */
CREATE SEQUENCE GEN_CZYNNOSCI_TERMINY_ID;
CREATE SEQUENCE GEN_DOK_CZY_TER;                 /* DOKUMENTY_TERMINY_CZYNNOSCI */
CREATE SEQUENCE GEN_DOKUMENTY;
CREATE SEQUENCE GEN_DOKUMENTY_KOSZTY;
CREATE SEQUENCE GEN_DOKUMENTY_MODYFIKACJE;
CREATE SEQUENCE GEN_DOKUMENTY_WERSJE;            /* DOKUMENTY_WERSJE (nadaje serwer DMS) */
CREATE SEQUENCE GEN_DMS_POWIADOMIENIA;
CREATE SEQUENCE GEN_DOKUMENTY_ZADANIA;
CREATE SEQUENCE GEN_FIRMY;
CREATE SEQUENCE GEN_FIRMY_ODBIORCY_GIODO_ID;
CREATE SEQUENCE GEN_KONTAKTY_FIRMY;
CREATE SEQUENCE GEN_KOSZTY;
CREATE SEQUENCE GEN_REP_FIRMY;
CREATE SEQUENCE GEN_SPRAWY;
CREATE SEQUENCE GEN_SPRAWY_INNI_PROWADZACY;
CREATE SEQUENCE GEN_TERMINY_ID;
CREATE SEQUENCE GEN_TERMINY_KOSZTY;
CREATE SEQUENCE GEN_TERMINY_PRZYPOMINACZ_OSOBY;
CREATE SEQUENCE GEN_TERMINY_ZADANIA;
CREATE SEQUENCE GEN_ZADANIA;
CREATE SEQUENCE GEN_ZADANIA_KOSZTY;

/* ===================================================================== */
/* Moduł wspólny: pracownicy i loginy, grupy, ustawienia, słowniki       */
/* (WSBase, WSCommon)                                                    */
/* ===================================================================== */

/* Ustawienia fakturowania - jeden wiersz */
CREATE TABLE FAKTURY_USTAWIENIA (
    ZATWIERDZANIE_CZYNNOSCI     INTEGER DEFAULT 0 NOT NULL,
    CZYNNOSCI_ILOSC_DNI         INTEGER,
    CZYNNOSCI_BLOKUJ_PRZED_DATA DATE,
    EDYC_OS_WPR_SPR             INTEGER DEFAULT 0,
    EDYT_CZAS_TWORCA            INTEGER DEFAULT 0 NOT NULL   /* 1 = twórca czynności edytuje jej czas */
);

/* Słownik grup użytkowników */
CREATE TABLE GRUPA (
    NAZWA VARCHAR(50) NOT NULL,
    CONSTRAINT PK_GRUPA PRIMARY KEY (NAZWA)
);

/* Przynależność użytkowników (SYMBOL = login) do grup */
CREATE TABLE GRUPY_OSOBY (
    GRUPA  VARCHAR(50) NOT NULL,
    SYMBOL VARCHAR(31) NOT NULL,
    CONSTRAINT PK_GRUPY_OSOBY PRIMARY KEY (GRUPA, SYMBOL)
);

/* Instytucje (baza sądów): sądy (SAD = 1), prokuratury, urzędy; ID_REGIONU - region
   najniższego poziomu, do którego należy instytucja */
CREATE TABLE INSTYTUCJA (
    ID         INTEGER NOT NULL,
    ID_REGIONU INTEGER NOT NULL,
    NAZWA      VARCHAR(250) NOT NULL,
    SAD        INTEGER DEFAULT 0 NOT NULL,
    ULICA      VARCHAR(100),
    KOD        VARCHAR(10),
    MIASTO     VARCHAR(50),
    CONSTRAINT PK_INSTYTUCJA PRIMARY KEY (ID)
);

/* Kancelarie (firma obsługująca klienta, sprzedawca na fakturach) */
CREATE TABLE KANCELARIE (
    ID    INTEGER NOT NULL,
    NAZWA VARCHAR(255) NOT NULL,
    CONSTRAINT PK_KANCELARIE PRIMARY KEY (ID)
);

/* Użytkownicy programu: SYMBOL = login = użytkownik Firebirda (wielkie litery).
   PR_* - prawa z BOUser (0 brak, 1 odczyt, 2 edycja, ...), SZ_* - domyślne filtry. */
CREATE TABLE PRACOWNICY (
    SYMBOL                  VARCHAR(31) NOT NULL,
    IMIE                    VARCHAR(50),
    NAZWISKO                VARCHAR(50),
    EMAIL                   VARCHAR(100),
    AKTYWNY                 INTEGER DEFAULT 1 NOT NULL,
    ZABLOKOWANY             INTEGER DEFAULT 0 NOT NULL,
    ZMIEN_HASLO             INTEGER DEFAULT 0 NOT NULL,
    FILTRY                  INTEGER DEFAULT 0 NOT NULL,  /* 0 bez zapisu, 1 puste, 2 zapis w SZUKAJ */
    PR_ADMIN                INTEGER DEFAULT 0 NOT NULL,
    PR_FIRMY_ADMIN          INTEGER DEFAULT 0 NOT NULL,
    PR_SPRAWY_ADMIN         INTEGER DEFAULT 0 NOT NULL,
    PR_CZYNNOSCI_ADMIN      INTEGER DEFAULT 0 NOT NULL,
    PR_KALENDARZ_ADMIN      INTEGER DEFAULT 0 NOT NULL,
    PR_ZADANIA_ADMIN        INTEGER DEFAULT 0 NOT NULL,
    PR_KOSZTY_ADMIN         INTEGER DEFAULT 0 NOT NULL,
    PR_DOKUMENTY_ADMIN      INTEGER DEFAULT 0 NOT NULL,
    PR_FIRMY                INTEGER DEFAULT 0 NOT NULL,
    PR_SPRAWY               INTEGER DEFAULT 0 NOT NULL,
    PR_CZYNNOSCI            INTEGER DEFAULT 0 NOT NULL,
    PR_DOKUMENTY            INTEGER DEFAULT 0 NOT NULL,
    PR_KALENDARZ            INTEGER DEFAULT 0 NOT NULL,
    PR_ZADANIA              INTEGER DEFAULT 0 NOT NULL,
    PR_KOSZTY               INTEGER DEFAULT 0 NOT NULL,
    PR_FAKTUROWANIE         INTEGER DEFAULT 0 NOT NULL,
    PR_ANALITYKA            INTEGER DEFAULT 0 NOT NULL,
    PR_BIBLIOTEKA           INTEGER DEFAULT 0 NOT NULL,
    PR_PRACOWNICY           INTEGER DEFAULT 0 NOT NULL,
    PR_SLOWNIKI             INTEGER DEFAULT 0 NOT NULL,
    PR_PARAMETRY            INTEGER DEFAULT 0 NOT NULL,
    PR_CZYN_GRUPY           INTEGER DEFAULT 0 NOT NULL,
    PR_DOK_GRUPY            INTEGER DEFAULT 0 NOT NULL,
    PR_TER_GRUPY            INTEGER DEFAULT 0 NOT NULL,
    PR_ZAD_GRUPY            INTEGER DEFAULT 0 NOT NULL,
    PR_KOS_GRUPY            INTEGER DEFAULT 0 NOT NULL,
    PR_DOKUMENTY_POBIERZ    INTEGER DEFAULT 0 NOT NULL,
    UDOSTEPNIJ_SZCZEGOLY_FIRMOM       INTEGER DEFAULT 0 NOT NULL,
    UWAGI_NA_GRIDACH                  INTEGER DEFAULT 0 NOT NULL,
    SYGNATURA_SAD_NA_GRIDACH          INTEGER DEFAULT 0 NOT NULL,
    SPR_INNI_PROWADZACY_NA_GRIDZIE    INTEGER DEFAULT 0 NOT NULL,
    OKNO_POCZATKOWE                   INTEGER DEFAULT 0 NOT NULL,  /* moduł otwierany po zalogowaniu */
    SZ_DOK_SPR_ZAKONCZONA   INTEGER,
    SZ_DOK_WPROWADZAJACY    VARCHAR(31),
    SZ_DOK_DMS_STATUS       INTEGER,
    SZ_SPR_ZAKONCZONA       INTEGER,
    SZ_SPR_PROWADZACY       VARCHAR(31),
    SZ_TERMINY_WYKONAWCA    VARCHAR(31),
    SZ_TERMINY_WYK          INTEGER,
    SZ_ZADANIA_WYKONAWCA    VARCHAR(31),
    SZ_ZADANIA_WYKONANE     INTEGER,
    SZ_KOSZTY_OD            INTEGER,     /* kod okresu 1..6 */
    SZ_KOSZTY_DO            INTEGER,
    SZ_KOSZTY_WPROWADZAJACY VARCHAR(31),
    SZ_KOSZTY_ZAFAKT        INTEGER,
    SZ_CZYNNOSCI_WYKONAWCA  VARCHAR(31),
    SZ_CZYNNOSCI_FAKT       INTEGER,     /* -1 wszystkie, 0 niezafakturowane, 1 zafakturowane */
    CONSTRAINT PK_PRACOWNICY PRIMARY KEY (SYMBOL)
);

/* Firmy klienta, którymi posługuje się login klienta (BOUser.FirmyKlienta);
   login z wierszami tutaj jest klientem (JestKlientem). */
CREATE TABLE PRACOWNICY_FIRMY (
    SYMBOL   VARCHAR(31) NOT NULL,
    ID_FIRMY INTEGER NOT NULL,
    CONSTRAINT PK_PRACOWNICY_FIRMY PRIMARY KEY (SYMBOL, ID_FIRMY)
);

/* Regiony instytucji (drzewko baza sądów): POZIOM 1 apelacja, 2 okręg, 3 rejon;
   ID_NADRZEDNY - region poziomu wyżej (NULL na poziomie 1) */
CREATE TABLE REGIONY (
    ID           INTEGER NOT NULL,
    ID_NADRZEDNY INTEGER,
    POZIOM       INTEGER NOT NULL,
    NAZWA        VARCHAR(100) NOT NULL,
    CONSTRAINT PK_REGIONY PRIMARY KEY (ID)
);

/* Zalogowani użytkownicy WWW (logowanie, odświeżanie i wylogowanie sesji) */
CREATE TABLE SESJE_WWW (
    SYMBOL            VARCHAR(31) NOT NULL,
    ID_SESJI          VARCHAR(100),
    DATA_ZALOGOWANIA  TIMESTAMP DEFAULT CURRENT_TIMESTAMP NOT NULL,
    DATA_ODSWIEZENIA  TIMESTAMP DEFAULT CURRENT_TIMESTAMP NOT NULL,
    CONSTRAINT PK_SESJE_WWW PRIMARY KEY (SYMBOL)
);

/* Zapisane filtry list (XML) - kolumna na moduł, wiersz na użytkownika */
CREATE TABLE SZUKAJ (
    SYMBOL VARCHAR(31) NOT NULL,
    CZY    BLOB SUB_TYPE TEXT,
    DOK    BLOB SUB_TYPE TEXT,
    FIN    BLOB SUB_TYPE TEXT,
    KAL    BLOB SUB_TYPE TEXT,
    KON    BLOB SUB_TYPE TEXT,
    KOS    BLOB SUB_TYPE TEXT,
    SPR    BLOB SUB_TYPE TEXT,
    ZAD    BLOB SUB_TYPE TEXT,
    CONSTRAINT PK_SZUKAJ PRIMARY KEY (SYMBOL)
);

/* Ustawienia ogólne - jeden wiersz */
CREATE TABLE USTAWIENIA (
    UKRYJ_NIEAKTYWNYCH_W_SZUKAJU INTEGER DEFAULT 0 NOT NULL,
    SPR_OPIS_NA_FAKTURE          VARCHAR(250),
    SPR_PKWIU                    VARCHAR(20),
    KON_OPIS_NA_FAKTURE          VARCHAR(250),
    KON_PKWIU                    VARCHAR(20),
    WERSJA                       VARCHAR(20),                 /* wersja programu (Common_GetWersja) */
    NR_KP_WEB                    INTEGER DEFAULT 1 NOT NULL,  /* numer KP-web, który musi podać klient przy logowaniu */
    ALERTY                       INTEGER DEFAULT 0 NOT NULL   /* 1 = alerty DMS o zmianach włączone */
);

/* Słownik walut */
CREATE TABLE WALUTY (
    SYMBOL   VARCHAR(10) NOT NULL,
    NAZWA    VARCHAR(50),
    DOMYSLNA INTEGER DEFAULT 0 NOT NULL,
    CONSTRAINT PK_WALUTY PRIMARY KEY (SYMBOL)
);

/* Wydziały instytucji */
CREATE TABLE WYDZIALY (
    ID            INTEGER NOT NULL,
    ID_INSTYTUCJI INTEGER NOT NULL,
    NAZWA         VARCHAR(250) NOT NULL,
    CONSTRAINT PK_WYDZIALY PRIMARY KEY (ID)
);

/* ===================================================================== */
/* Moduł Kontakty (id tabeli 0): klienci/firmy (WSKontakty)              */
/* ===================================================================== */

CREATE TABLE FIRMY (
    ID                          INTEGER NOT NULL,
    NAZWA                       VARCHAR(255) NOT NULL,
    NAZWA_PELNA                 VARCHAR(255),
    KATEGORIA                   VARCHAR(50),
    FIRMA_OBS                   INTEGER NOT NULL,       /* -> KANCELARIE.ID */
    OS_WPISUJACA                VARCHAR(31),
    OS_WPROWADZAJACA            VARCHAR(31),
    DATA_WPROWADZENIA           DATE,
    ZRODLO_DANYCH               VARCHAR(50),
    NIP                         VARCHAR(20),
    REGON                       VARCHAR(20),
    PESEL                       VARCHAR(11),
    DOWOD                       VARCHAR(20),
    DATA_URODZENIA              DATE,
    KOD                         VARCHAR(10),
    ULICA                       VARCHAR(100),
    MIASTO                      VARCHAR(50),
    KRAJ                        VARCHAR(50),
    ADRES_KOR                   INTEGER DEFAULT 0 NOT NULL,
    ULICA_KOR                   VARCHAR(100),
    KOD_KOR                     VARCHAR(10),
    MIASTO_KOR                  VARCHAR(50),
    RODZAJ_DZIALALNOSCI         VARCHAR(100),
    SP_MATKA                    INTEGER,                /* id spółki matki */
    AKTYWNY                     INTEGER DEFAULT 1,
    EMAIL                       VARCHAR(100),
    WWW                         VARCHAR(100),
    WARTOSC_UNIWERSALNA         VARCHAR(250),
    COMPANYMAINTELEPHONENUMBER  VARCHAR(50),
    BUSINESSFAXNUMBER           VARCHAR(50),
    MOBILETELEPHONENUMBER       VARCHAR(50),
    BUSINESSTELEPHONENUMBER     VARCHAR(50),
    BUSINESS2TELEPHONENUMBER    VARCHAR(50),
    ASSISTANTTELEPHONENUMBER    VARCHAR(50),
    PRIMARYTELEPHONENUMBER      VARCHAR(50),
    HOMETELEPHONENUMBER         VARCHAR(50),
    HOME2TELEPHONENUMBER        VARCHAR(50),
    OTHERTELEPHONENUMBER        VARCHAR(50),
    HOMEFAXNUMBER               VARCHAR(50),
    OTHERFAXNUMBER              VARCHAR(50),
    CARTELEPHONENUMBER          VARCHAR(50),
    PAGERNUMBER                 VARCHAR(50),
    ISDNNUMBER                  VARCHAR(50),
    RADIOTELEPHONENUMBER        VARCHAR(50),
    TELEXNUMBER                 VARCHAR(50),
    TTYTDDTELEPHONENUMBER       VARCHAR(50),
    CALLBACKTELEPHONENUMBER     VARCHAR(50),
    LIMIT_GODZ                  DOUBLE PRECISION,       /* dla ALARM_FIRMY */
    LIMIT_BUDZET                DOUBLE PRECISION,       /* dla ALARM_BUDZET_FIRMY */
    FORMA_ROZLICZENIA           INTEGER DEFAULT 0,      /* 5 = ryczałt */
    ID_POLA                     INTEGER,
    POLA_DANE                   BLOB SUB_TYPE TEXT,
    OPIS                        VARCHAR(250),
    SWW                         VARCHAR(50),
    OSWIADCZENIE                INTEGER DEFAULT 0,
    ZESTAWIENIE_GODZINOWE       INTEGER DEFAULT 0,
    FORMA_PLATNOSCI             VARCHAR(30),
    STAWKA_RYCZALTU             DOUBLE PRECISION,
    LIMIT_RYCZALTU              DOUBLE PRECISION,
    LIMIT_GODZ_W_RYCZALCIE      DOUBLE PRECISION,
    KWOTA_DO_GODZ               DOUBLE PRECISION,
    JEZYK_FAKTURY_POLSKI        INTEGER DEFAULT 1,
    DATA_ROZLICZ_NADG           TIMESTAMP,
    OKRES_ROZLICZ_NADG          VARCHAR(14),
    RYCZALT_ADMIN               INTEGER DEFAULT 0,
    STAWKI_Z_FIRM               INTEGER DEFAULT 0,
    KWOTA                       DOUBLE PRECISION,
    KURS                        DOUBLE PRECISION,
    VAT                         INTEGER,
    VAT_POZYCJI                 INTEGER,
    WALUTA_FAKTURY              VARCHAR(10),
    WALUTA_RYCZALTU             VARCHAR(10),
    WALUTA_STAWEK               VARCHAR(10),
    SZABLON_FAK                 VARCHAR(100),
    CONSTRAINT PK_FIRMY PRIMARY KEY (ID)
);

/* Odbiorcy danych osobowych klienta (RODO/GIODO); reszta kolumn przyjdzie z WSKontakty */
CREATE TABLE FIRMY_ODBIORCY_GIODO (
    ID       INTEGER NOT NULL,
    ID_FIRMY INTEGER NOT NULL,
    NAZWA    VARCHAR(255),
    CONSTRAINT PK_FIRMY_ODBIORCY_GIODO PRIMARY KEY (ID)
);

CREATE TABLE KATEGORIE_KLIENTOW (
    NAZWA   VARCHAR(50) NOT NULL,
    KOLOR   INTEGER DEFAULT 0 NOT NULL,
    SAD     INTEGER DEFAULT 0 NOT NULL,     /* 1 = sąd */
    ID_POLA INTEGER,
    CONSTRAINT PK_KATEGORIE_KLIENTOW PRIMARY KEY (NAZWA)
);

/* Konto bankowe klienta - najwyżej jedno na klienta (podzapytanie w WSSprawy bez FIRST 1) */
CREATE TABLE KONTA_FIRMY (
    ID_FIRMY INTEGER NOT NULL,
    KONTO    VARCHAR(60),
    SWIFT    VARCHAR(20),
    DOMYSLNE INTEGER DEFAULT 1,
    CONSTRAINT PK_KONTA_FIRMY PRIMARY KEY (ID_FIRMY)
);

/* Osoby kontaktowe klienta */
CREATE TABLE KONTAKTY_FIRMY (
    ID       INTEGER NOT NULL,
    ID_FIRMY INTEGER NOT NULL,
    IMIE     VARCHAR(50),
    NAZWISKO VARCHAR(50),
    TELEFON  VARCHAR(50),
    EMAIL    VARCHAR(100),
    CONSTRAINT PK_KONTAKTY_FIRMY PRIMARY KEY (ID)
);

/* ===================================================================== */
/* Moduł Sprawy (id tabeli 1) (WSSprawy)                                 */
/* ===================================================================== */

CREATE TABLE ETAPY_SPRAW (
    KATEGORIA VARCHAR(50) NOT NULL,
    NAZWA     VARCHAR(50) NOT NULL,
    CONSTRAINT PK_ETAPY_SPRAW PRIMARY KEY (KATEGORIA, NAZWA)
);

/* Kategorie rozliczeniowe ze stawkami (kopiowane do STAWKI_SPRAW przy nowej sprawie) */
CREATE TABLE KATEGORIE (
    NAZWA  VARCHAR(50) NOT NULL,
    STAWKA DOUBLE PRECISION,
    CONSTRAINT PK_KATEGORIE PRIMARY KEY (NAZWA)
);

CREATE TABLE KATEGORIE_SPRAW (
    NAZWA    VARCHAR(50) NOT NULL,
    TYP      INTEGER DEFAULT 0 NOT NULL,   /* 1 = sądowa; GetKategorie czyta go do kolumny int */
    ID_POLA  INTEGER,
    KOLOR    INTEGER DEFAULT 0 NOT NULL,
    DOMYSLNA INTEGER DEFAULT 0 NOT NULL,
    AKTYWNY  INTEGER DEFAULT 1 NOT NULL,
    CONSTRAINT PK_KATEGORIE_SPRAW PRIMARY KEY (NAZWA)
);

/* Kategorie uczestników sprawy (repertorium) */
CREATE TABLE KATEGORIE_SPRAW_FIRMY (
    NAZWA VARCHAR(50) NOT NULL,
    CONSTRAINT PK_KATEGORIE_SPRAW_FIRMY PRIMARY KEY (NAZWA)
);

/* Szablony pól dodatkowych (XML) */
CREATE TABLE KATEGORIE_SPRAW_POLA (
    ID      INTEGER NOT NULL,
    SZABLON BLOB SUB_TYPE TEXT NOT NULL,
    CONSTRAINT PK_KATEGORIE_SPRAW_POLA PRIMARY KEY (ID)
);

/* Repertorium sprawy: strony (ZNACZNIK 0), sądy/przeciwnicy (1), partnerzy (2) */
CREATE TABLE REP_FIRMY (
    ID             INTEGER NOT NULL,
    ID_REPERTORIUM INTEGER NOT NULL,        /* -> SPRAWY.ID */
    ID_FIRMY       INTEGER,
    ID_SAD         INTEGER,
    ID_SAD_WYDZIAL INTEGER,
    NAZWA_FIRMY    VARCHAR(250),
    ADRES_FIRMY    VARCHAR(500),
    DANE_FIRMY     VARCHAR(1000),
    SEDZIA         VARCHAR(250),
    PRZEDMIOT      VARCHAR(1000),
    SYGNATURA      VARCHAR(50),
    AKTUALNY       INTEGER DEFAULT 0,
    DOWOD          VARCHAR(20),
    PESEL          VARCHAR(11),
    KONTO          VARCHAR(60),
    KATEGORIA      VARCHAR(50),
    ZNACZNIK       INTEGER DEFAULT 0 NOT NULL,
    CONSTRAINT PK_REP_FIRMY PRIMARY KEY (ID)
);

CREATE TABLE SPRAWY (
    ID                          INTEGER NOT NULL,
    ID_FIRMY                    INTEGER NOT NULL,
    NAZWA                       VARCHAR(255) NOT NULL,
    KATEGORIA                   VARCHAR(50),
    ETAP                        VARCHAR(50),
    TYP                         INTEGER,
    OS_PROWADZACA               VARCHAR(31),
    OSOBA_ZLECAJACA             VARCHAR(31),
    OS_WPISUJACA                VARCHAR(31),
    NUMER_PORZADKOWY            VARCHAR(20),            /* nadawany przez wyzwalacz: nr/MM/rrrr */
    SORT_ROK                    INTEGER,
    SORT_MIESIAC                INTEGER,
    SORT_NR                     INTEGER,
    NUMER_WEWNETRZNY            VARCHAR(50),
    DATA_PRZYJECIA              DATE,
    DATA_WPROWADZENIA           DATE,
    DATA_ZAKONCZENIA            DATE,
    ZAKONCZONA                  INTEGER DEFAULT 0 NOT NULL,
    ROZLICZ_OSTAT               INTEGER DEFAULT 0 NOT NULL,
    ROZLICZAC                   INTEGER DEFAULT 1,
    FORMA_ROZLICZENIA           INTEGER DEFAULT 6,      /* 6 = jak klient, 5 = ryczałt */
    UWAGI                       VARCHAR(700),
    NOTATKI                     VARCHAR(700),
    OPIS                        VARCHAR(250),
    SWW                         VARCHAR(20),
    KWOTA                       DOUBLE PRECISION,
    WALUTA                      VARCHAR(10),
    KURS                        DOUBLE PRECISION,
    WARTOSC                     DOUBLE PRECISION,
    VAT                         INTEGER,
    ID_FIRMY2                   INTEGER,
    SEDZIA                      VARCHAR(250),
    PRZEDMIOT                   VARCHAR(1000),
    WARTOSC_UNIWERSALNA         VARCHAR(250),
    WARTOSC_SPORU               DOUBLE PRECISION,
    DOKUMENETY                  INTEGER,                /* sic */
    EWIDENCJA                   INTEGER,
    UMOWA_ZASTEP                INTEGER,
    ROZPRAWY                    INTEGER,
    ZALICZKA_KOMOR              INTEGER,
    ZAKONCZENIE                 INTEGER,
    WSTRZYMANA                  INTEGER,
    WEZWANIE_DATA               DATE,
    POZEW_DATA                  DATE,
    WPIS_DATA                   DATE,
    WPIS_KWOTA                  DOUBLE PRECISION,
    NAKAZ_DATA                  DATE,
    ZARZUTY_DATA                DATE,
    WYROK_DATA                  DATE,
    WNIOSEK_UZASADNIENIE        DATE,
    UZASADNIENIE                DATE,
    WNIESIENIE_APELACJI         DATE,
    WYROK_APELACYJNY            DATE,
    WNIESIENIE_KASACJI          DATE,
    WYROK_KASACYJNY             DATE,
    WNIOSEK_KLAUZULA_DATA       DATE,
    KLAUZULA_DATA               DATE,
    WNIOSEK_EGZEK_DATA          DATE,
    KOMORNIK_DATA               DATE,
    WYSOKOSC_ZASTEPSTWA_WN      DOUBLE PRECISION,
    WYSOKOSC_ZASTEPSTWA_ZASADZ  DOUBLE PRECISION,
    FAKTURA_SAD                 DOUBLE PRECISION,
    WPLATY                      DOUBLE PRECISION,
    WPE                         DOUBLE PRECISION,
    KOSZTY_ZAST_WN              DOUBLE PRECISION,
    KOSZTY_ZAST_PRZYZ           DOUBLE PRECISION,
    FAKTURA_EGZ                 DOUBLE PRECISION,
    NALEZNOSC                   DOUBLE PRECISION,
    INSTACJA1                   VARCHAR(2000),
    INSTACJA2                   VARCHAR(2000),
    INSTACJA3                   VARCHAR(2000),
    EGZEKUCJA                   VARCHAR(2000),
    LIMIT_GODZ                  DOUBLE PRECISION,       /* dla ALARM_SPRAWY */
    LIMIT_BUDZET                DOUBLE PRECISION,       /* dla ALARM_BUDZET_SPRAWY */
    IL_GODZIN_NIEZAFAKT         DOUBLE PRECISION,
    LIMIT_GODZ_W_RYCZALCIE      DOUBLE PRECISION,
    WALUTA_STAWEK               VARCHAR(10),
    WALUTA_RYCZALTU             VARCHAR(10),
    KWOTA_DO_GODZ               DOUBLE PRECISION,
    DATA_ROZLICZ_NADG           DATE,
    OKRES_ROZLICZ_NADG          VARCHAR(14),
    STAWKA_RYCZALTU             DOUBLE PRECISION,
    LIMIT_RYCZALTU              DOUBLE PRECISION,
    PREMIA_ZA_SUKCES            DOUBLE PRECISION,
    PROCENT_PREMIA_ZA_SUKCES    DOUBLE PRECISION,
    NAZWA_DMS                   VARCHAR(100),
    PRAWO                       INTEGER,
    ID_POLA                     INTEGER,
    POLA_DANE                   BLOB SUB_TYPE TEXT,
    WWW_UDOST                   INTEGER DEFAULT 0,
    CONSTRAINT PK_SPRAWY PRIMARY KEY (ID)
);

/* Dodatkowe osoby prowadzące sprawę - dokładnie te 3 kolumny w tej kolejności (INSERT bez listy kolumn) */
CREATE TABLE SPRAWY_INNI_PROWADZACY (
    ID        INTEGER NOT NULL,
    ID_SPRAWY INTEGER NOT NULL,
    SYMBOL    VARCHAR(31) NOT NULL,
    CONSTRAINT PK_SPRAWY_INNI_PROWADZACY PRIMARY KEY (ID)
);

/* Stawki sprawy (kopiowane z KATEGORIE przy zakładaniu sprawy) */
CREATE TABLE STAWKI_SPRAW (
    SPRAWA    INTEGER NOT NULL,
    KATEGORIA VARCHAR(50) NOT NULL,
    STAWKA    DOUBLE PRECISION,
    DATA      DATE DEFAULT CURRENT_DATE NOT NULL,
    CONSTRAINT PK_STAWKI_SPRAW PRIMARY KEY (SPRAWA, KATEGORIA, DATA)
);

/* ===================================================================== */
/* Moduł Czynności (id tabeli 2) (WSCzynnosci)                           */
/* ===================================================================== */

CREATE TABLE CZYNNOSCI (
    ID                  INTEGER NOT NULL,
    ID_SPRAWY           INTEGER NOT NULL,
    NUMER_PORZADKOWY    VARCHAR(20),                           /* nadawany przez wyzwalacz: nr/MM/rrrr */
    SORT_ROK            INTEGER,
    SORT_MIESIAC        INTEGER,
    SORT_NR             INTEGER,
    NUMER_WEWNETRZNY    VARCHAR(50),
    NUMER_POLECONEGO    VARCHAR(50),
    DATA_WYKONANIA      TIMESTAMP NOT NULL,
    DATA_WYKONANIA_CZAS TIME DEFAULT '00:00:00',
    DATA_WPROWADZENIA   DATE,
    KATEGORIA           VARCHAR(50) NOT NULL,
    OS_WYKONUJACA       VARCHAR(31) NOT NULL,
    OS_WPISUJACA        VARCHAR(31),
    OSOBA_FAK           VARCHAR(31),
    CZAS                DOUBLE PRECISION DEFAULT 0 NOT NULL,   /* godziny */
    CZAS_FAK            DOUBLE PRECISION DEFAULT 0 NOT NULL,
    OPIS_WYKONANIA      VARCHAR(2000),
    UWAGI               VARCHAR(700),
    ID_KPIR             INTEGER,                               /* zafakturowana, gdy nie NULL */
    ZATWIERDZONA        INTEGER DEFAULT 0 NOT NULL,
    POCZTOWA            INTEGER DEFAULT 0 NOT NULL,
    OBCIAZYC            INTEGER DEFAULT 1 NOT NULL,
    WWW_UDOST           INTEGER DEFAULT 0,
    NAZWA_OBIORCY       VARCHAR(250),                          /* sic, tak w kodzie */
    WYSYLKA             VARCHAR(50),
    ID_SAD              INTEGER,
    ID_ODBIORCY         INTEGER,
    DANE_ODBIORCY       VARCHAR(1000),
    ID_POLA             INTEGER,
    POLA_DANE           BLOB SUB_TYPE TEXT,
    ID_TERMINU          INTEGER,                               /* termin / zadanie, z którego powstała */
    ID_ZADANIA          INTEGER,
    CONSTRAINT PK_CZYNNOSCI PRIMARY KEY (ID)
);

/* Kategorie czynności, terminów i zadań */
CREATE TABLE KATEGORIE_CZYNNOSCI (
    NAZWA    VARCHAR(50) NOT NULL,
    KOLOR    INTEGER DEFAULT 0 NOT NULL,
    POCZTA   INTEGER DEFAULT 0 NOT NULL,   /* 1 = korespondencja */
    DOMYSLNA INTEGER DEFAULT 0 NOT NULL,
    ID_POLA  INTEGER,
    CONSTRAINT PK_KATEGORIE_CZYNNOSCI PRIMARY KEY (NAZWA)
);

/* Wzorce opisów czynności (MODUL 2) oraz terminów i zadań (MODUL 4) kategorii - WSModule.Enums.IdTabel */
CREATE TABLE OPISY_CZYNNOSCI (
    ID        INTEGER NOT NULL,
    KATEGORIA VARCHAR(50) NOT NULL,   /* -> KATEGORIE_CZYNNOSCI.NAZWA */
    MODUL     INTEGER DEFAULT 2 NOT NULL,
    OPIS      VARCHAR(2000) NOT NULL,
    CONSTRAINT PK_OPISY_CZYNNOSCI PRIMARY KEY (ID)
);

/* ===================================================================== */
/* Moduł Kalendarz - terminy (id tabeli 4) (WSKalendarz)                 */
/* ===================================================================== */

CREATE TABLE TERMINY (
    ID                         INTEGER NOT NULL,
    ID_SPRAWY                  INTEGER NOT NULL,
    OPIS                       VARCHAR(1000),
    UWAGI                      VARCHAR(700),
    OPIS_WYKONANIA             VARCHAR(2000),
    KATEGORIA                  VARCHAR(50),      /* -> KATEGORIE_CZYNNOSCI.NAZWA */
    OS_WYKONUJACA              VARCHAR(31) NOT NULL,
    OS_WPROWADZAJACA           VARCHAR(31) NOT NULL,
    DATA_WPROWADZENIA          TIMESTAMP NOT NULL,
    DATA_OD                    TIMESTAMP NOT NULL,
    DATA_DO                    TIMESTAMP NOT NULL,
    DATA_WYKONANIA             TIMESTAMP,
    DATA_PRZYPOMNIENIA         TIMESTAMP,
    ZAKRES_PRZYPOMNIENIA       INTEGER,          /* minuty */
    PRYWATNY                   INTEGER DEFAULT 0 NOT NULL,
    CYKL_ID                    INTEGER,          /* z CYKLE_AN; NULL = termin niecykliczny */
    CYKL_OKRES                 INTEGER,          /* 1 dzień, 2 tydzień, 3 miesiąc, 4 rok */
    CYKL_DZIEN                 INTEGER,
    CYKL_DZIEN_TYGODNIA        INTEGER,
    CYKL_MIESIAC               INTEGER,
    DATA_CYKL_OD               TIMESTAMP,
    DATA_CYKL_DO               TIMESTAMP,
    OPCJE                      INTEGER,
    TYP_ZDARZENIA              INTEGER,
    OUTLOOK_ENTRY_ID           VARCHAR(200),
    LAST_MODIFICATION_TIME     TIMESTAMP,
    LAST_SYNCHRONIZATION_TIME  TIMESTAMP,
    NIEPRZYPISANY              INTEGER,
    ID_TERMINU_WIELOOSOBOWEGO  INTEGER,
    PRAWO                      INTEGER,
    CONSTRAINT PK_TERMINY PRIMARY KEY (ID)
);

/* Osoby przypominane o terminie - dokładnie te 3 kolumny w tej kolejności (INSERT bez listy kolumn) */
CREATE TABLE TERMINY_PRZYPOMINACZ_OSOBY (
    ID         INTEGER NOT NULL,
    ID_TERMINY INTEGER NOT NULL,
    SYMBOL     VARCHAR(31) NOT NULL,
    CONSTRAINT PK_TERMINY_PRZYPOMINACZ_OSOBY PRIMARY KEY (ID)
);

/* ===================================================================== */
/* Moduł Zadania (id tabeli 14) (WSZadania)                              */
/* ===================================================================== */

CREATE TABLE ZADANIA (
    ID                         INTEGER NOT NULL,
    ID_SPRAWY                  INTEGER NOT NULL,
    OPIS                       VARCHAR(1000) NOT NULL,
    UWAGI                      VARCHAR(700),
    OPIS_WYKONANIA             VARCHAR(2000),
    KATEGORIA                  VARCHAR(50) NOT NULL,
    OS_WYKONUJACA              VARCHAR(31) NOT NULL,
    OS_ZLECAJACA               VARCHAR(31) NOT NULL,
    OS_WPROWADZAJACA           VARCHAR(31) NOT NULL,
    DATA_WPROWADZENIA          TIMESTAMP NOT NULL,
    DATA_OD                    TIMESTAMP,
    DATA_DO                    TIMESTAMP NOT NULL,
    DATA_WYKONANIA             TIMESTAMP,
    DATA_PRZYPOMNIENIA         TIMESTAMP,
    STATUS                     INTEGER DEFAULT 0 NOT NULL,   /* 2 = wykonane */
    PRIORYTET                  INTEGER DEFAULT 1 NOT NULL,
    CZAS                       DOUBLE PRECISION,
    PRYWATNY                   INTEGER DEFAULT 0 NOT NULL,
    NIEPRZYPISANY              INTEGER,
    LAST_MODIFICATION_TIME     TIMESTAMP,
    LAST_SYNCHRONIZATION_TIME  TIMESTAMP,
    PRAWO                      INTEGER,
    CONSTRAINT PK_ZADANIA PRIMARY KEY (ID)
);

/* ===================================================================== */
/* Moduł Dokumenty (id tabeli 5) i biblioteka (WSDokumenty, DMS)         */
/* ===================================================================== */

CREATE TABLE BIBLIO (
    ID    INTEGER NOT NULL,
    TYTUL VARCHAR(255),
    CONSTRAINT PK_BIBLIO PRIMARY KEY (ID)
);

/* Zdarzenia zgłoszone serwerowi DMS (dmsServerNotificationsSend): TYP jak DmsAlertType */
CREATE TABLE DMS_POWIADOMIENIA (
    ID         INTEGER NOT NULL,
    TYP        VARCHAR(50) NOT NULL,
    ID_OBIEKTU INTEGER NOT NULL,
    SYMBOL     VARCHAR(31) NOT NULL,
    DATA       TIMESTAMP NOT NULL,
    CONSTRAINT PK_DMS_POWIADOMIENIA PRIMARY KEY (ID)
);

/* Trafienia wyszukiwania pełnotekstowego DMS (dmsServerSearch) - wiersze użytkownika SYMBOL */
CREATE TABLE DMS_WYSZUKIWANIE (
    SYMBOL       VARCHAR(31) NOT NULL,
    ID_DOKUMENTU INTEGER NOT NULL,
    CONSTRAINT PK_DMS_WYSZUKIWANIE PRIMARY KEY (SYMBOL, ID_DOKUMENTU)
);

/* Dokumenty. Puste teksty czytane bez sprawdzania NULL uzupełnia wyzwalacz DOKUMENTY_BIU. */
CREATE TABLE DOKUMENTY (
    ID                 INTEGER NOT NULL,
    ID_SPRAWY          INTEGER NOT NULL,
    NAZWA              VARCHAR(255) NOT NULL,     /* nazwa pliku */
    LOKALIZACJA        VARCHAR(1000) NOT NULL,    /* katalog */
    RODZAJ             VARCHAR(50),               /* -> RODZAJE_DOKUMENTOW.NAZWA */
    TYP                INTEGER DEFAULT 0 NOT NULL,/* 0/4 plik, 1 dowiązanie, 2 link */
    NUMER_PORZADKOWY   VARCHAR(30) NOT NULL,      /* nr/MM/rrrr, nadaje wyzwalacz */
    SORT_ROK           INTEGER,
    SORT_MIESIAC       INTEGER,
    SORT_NR            INTEGER,
    NUMER_WEWNETRZNY   VARCHAR(50),
    OS_WPROWADZAJACA   VARCHAR(31) NOT NULL,
    DATA_WPROWADZENIA  TIMESTAMP NOT NULL,
    DATA_WPLYWU        DATE,
    UWAGI              VARCHAR(2000) NOT NULL,
    NR_DOKUMENTU       VARCHAR(50) NOT NULL,
    UWAGI_WIND         VARCHAR(2000) NOT NULL,
    DATA_WIND          DATE,
    DATA_PLAT_WIND     DATE,
    KWOTA_WIND         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    ID_BIBLIOTEKA      INTEGER,
    ID_CZYNNOSCI       INTEGER,
    ID_TERMINU         INTEGER,
    PRZENIESIONY       INTEGER DEFAULT 0,
    WWW_UDOST          INTEGER DEFAULT 0,
    USUNIETY           INTEGER DEFAULT 0 NOT NULL,
    OS_USUWAJACA       VARCHAR(31),
    CONSTRAINT PK_DOKUMENTY PRIMARY KEY (ID)
);

/* Kto i kiedy pobrał (CZY_ZAPIS 0) lub zapisał (1) plik dokumentu */
CREATE TABLE DOKUMENTY_MODYFIKACJE (
    ID               INTEGER NOT NULL,
    ID_DOKUMENTU     INTEGER NOT NULL,
    CZY_ZAPIS        INTEGER DEFAULT 0 NOT NULL,
    OSOBA            VARCHAR(31) NOT NULL,
    CZAS_MODYFIKACJI TIMESTAMP NOT NULL,
    CONSTRAINT PK_DOKUMENTY_MODYFIKACJE PRIMARY KEY (ID)
);

/* Wersje dokumentów DMS (wiersze tworzy usługa synchronizatora DMS) */
CREATE TABLE DOKUMENTY_WERSJE (
    ID            INTEGER NOT NULL,
    ID_DOKUMENTU  INTEGER NOT NULL,
    HEAD          INTEGER DEFAULT 0 NOT NULL,   /* 1 = wersja bieżąca */
    WERSJA        INTEGER,
    STAN          INTEGER DEFAULT 0 NOT NULL,   /* DmsDocumentStatus: 0,1,2,4,8,16 */
    NAZWA         VARCHAR(255) NOT NULL,
    OPIS          VARCHAR(1000),
    LINK          VARCHAR(1000),
    OS_TWORZACA   VARCHAR(31),
    LICZNIK_ZMIAN INTEGER DEFAULT 0 NOT NULL,
    DATA_MODYFIKACJI TIMESTAMP,                 /* utworzenie, zmiana stanu lub treści */
    CONSTRAINT PK_DOKUMENTY_WERSJE PRIMARY KEY (ID)
);

CREATE TABLE RODZAJE_DOKUMENTOW (
    NAZWA      VARCHAR(50) NOT NULL,
    KOLOR      INTEGER DEFAULT 0 NOT NULL,
    DOMYSLNY   INTEGER DEFAULT 0 NOT NULL,
    WINDYKACJA INTEGER DEFAULT 0 NOT NULL,
    AKTYWNY    INTEGER DEFAULT 1 NOT NULL,
    CONSTRAINT PK_RODZAJE_DOKUMENTOW PRIMARY KEY (NAZWA)
);

CREATE TABLE SZABLONY_DOK (
    NAZWA       VARCHAR(255) NOT NULL,
    OPIS        VARCHAR(1000),
    LOKALIZACJA VARCHAR(1000),
    CONSTRAINT PK_SZABLONY_DOK PRIMARY KEY (NAZWA)
);

/* ===================================================================== */
/* Moduł Koszty (id tabeli 6) (WSKoszty)                                 */
/* ===================================================================== */

/* WARTOSC, KWOTA_PODATEK i WARTOSC_BR liczy baza (kod ich nie zapisuje) */
CREATE TABLE KOSZTY (
    ID            INTEGER NOT NULL,
    ID_SPRAWY     INTEGER NOT NULL,
    ID_KPIR       INTEGER,                      /* zafakturowany, gdy nie NULL */
    ID_KOREKTY    INTEGER,
    OPIS          VARCHAR(1000) NOT NULL,
    RODZAJ        VARCHAR(50) NOT NULL,         /* -> RODZAJE_KOSZTOW.NAZWA */
    DATA          DATE NOT NULL,
    OSOBA_WPR     VARCHAR(31) NOT NULL,
    KWOTA         DOUBLE PRECISION DEFAULT 0 NOT NULL,
    WALUTA        VARCHAR(10) DEFAULT 'PLN' NOT NULL,
    KURS          DOUBLE PRECISION DEFAULT 1,
    VAT           INTEGER DEFAULT 23 NOT NULL,  /* -> VAT.WARTOSC */
    FAKTUROWAC    INTEGER DEFAULT 1 NOT NULL,
    SWW           VARCHAR(50),
    UWAGI         VARCHAR(1000),
    WWW_UDOST     INTEGER DEFAULT 0,
    WARTOSC       DOUBLE PRECISION COMPUTED BY (coalesce(KWOTA, 0) * coalesce(KURS, 1)),
    KWOTA_PODATEK DOUBLE PRECISION COMPUTED BY (round(coalesce(KWOTA, 0) * coalesce(KURS, 1) * maxvalue(coalesce(VAT, 0), 0) / 100, 2)),
    WARTOSC_BR    DOUBLE PRECISION COMPUTED BY (coalesce(KWOTA, 0) * coalesce(KURS, 1)
                      + round(coalesce(KWOTA, 0) * coalesce(KURS, 1) * maxvalue(coalesce(VAT, 0), 0) / 100, 2)),
    CONSTRAINT PK_KOSZTY PRIMARY KEY (ID)
);

/* Wzorce opisów kosztów */
CREATE TABLE OPISY_KOSZTOW (
    ID     INTEGER NOT NULL,
    OPIS   VARCHAR(1000),
    KWOTA  DOUBLE PRECISION,
    WALUTA VARCHAR(10),
    VAT    INTEGER,
    SWW    VARCHAR(50),
    CTRL   INTEGER,
    CONSTRAINT PK_OPISY_KOSZTOW PRIMARY KEY (ID)
);

/* Rodzaje kosztów - bez kolumn o nazwach z KOSZTY (niekwalifikowany SELECT w WSKoszty) */
CREATE TABLE RODZAJE_KOSZTOW (
    NAZWA    VARCHAR(50) NOT NULL,
    KOLOR    INTEGER DEFAULT 0 NOT NULL,
    DOMYSLNY INTEGER DEFAULT 0 NOT NULL,
    AKTYWNY  INTEGER DEFAULT 1 NOT NULL,
    CONSTRAINT PK_RODZAJE_KOSZTOW PRIMARY KEY (NAZWA)
);

/* Stawki VAT: WARTOSC w procentach, VAT - nazwa wyświetlana */
CREATE TABLE VAT (
    WARTOSC INTEGER NOT NULL,
    VAT     VARCHAR(10) NOT NULL,
    CONSTRAINT PK_VAT PRIMARY KEY (WARTOSC)
);

/* ===================================================================== */
/* Moduł Finanse (id tabeli 7): faktury i płatności (WSFinanse)          */
/* ===================================================================== */

CREATE TABLE FAKTURY_POZYCJE (
    ID        INTEGER NOT NULL,
    ID_KPIR   INTEGER NOT NULL,
    ID_SPRAWY INTEGER,
    OPIS      VARCHAR(1000),
    KWOTA     DOUBLE PRECISION,
    CONSTRAINT PK_FAKTURY_POZYCJE PRIMARY KEY (ID)
);

/* Księga przychodów: faktury, korekty, noty, wezwania, paragony */
CREATE TABLE KPIR (
    ID                     INTEGER NOT NULL,
    ID_KLIENTA             INTEGER NOT NULL,     /* -> FIRMY.ID */
    SPRZEDAWCA             INTEGER,              /* -> KANCELARIE.ID */
    NR_DOKUMENTU           VARCHAR(30),
    NR_DOKSUFFIX           VARCHAR(30) NOT NULL,
    NR_PARAGONU            VARCHAR(30),
    WYZNACZNIK             VARCHAR(10) NOT NULL, /* faktura, korekta, nota, nota ksi, wezwanie, paragon */
    DATA                   DATE NOT NULL,
    DATA_PLATNOSCI         DATE NOT NULL,
    DATA_PROGOWA           DATE,
    DATA_SPRZEDAZY         DATE NOT NULL,
    KWOTA_NETTO            DOUBLE PRECISION DEFAULT 0 NOT NULL,
    KWOTA_PODATEK          DOUBLE PRECISION DEFAULT 0 NOT NULL,
    KWOTA                  DOUBLE PRECISION DEFAULT 0 NOT NULL,
    KWOTA_UREGULOWANA      DOUBLE PRECISION,
    KWOTA_DO_UREGULOWANIA  DOUBLE PRECISION,
    FORMA                  VARCHAR(30),
    KONTO                  VARCHAR(60),
    OSTATECZNE             INTEGER DEFAULT 0 NOT NULL,
    WYSTAWIONO             INTEGER DEFAULT 0 NOT NULL,
    ZALICZKOWA             INTEGER DEFAULT 0 NOT NULL,
    ZATWIERDZONO           INTEGER DEFAULT 0 NOT NULL,
    UWAGI                  VARCHAR(700),
    WWW_UDOST              INTEGER DEFAULT 0,
    CONSTRAINT PK_KPIR PRIMARY KEY (ID)
);

CREATE TABLE SZABLONY_FAK (
    NAZWA    VARCHAR(100) NOT NULL,
    DOMYSLNY INTEGER DEFAULT 0 NOT NULL,
    CONSTRAINT PK_SZABLONY_FAK PRIMARY KEY (NAZWA)
);

CREATE TABLE WPLATY (
    ID       INTEGER NOT NULL,
    ID_FIRMY INTEGER NOT NULL,
    ID_KPIR  INTEGER,
    DATA     DATE,
    KWOTA    DOUBLE PRECISION,
    CONSTRAINT PK_WPLATY PRIMARY KEY (ID)
);

/* ===================================================================== */
/* Tabele łączące moduły - tylko ID i dwa klucze (kod czyta kolumny      */
/* niekwalifikowane, więc inne nazwy byłyby niejednoznaczne)             */
/* ===================================================================== */

CREATE TABLE CZYNNOSCI_KOSZTY (
    ID           INTEGER NOT NULL,
    ID_KOSZTY    INTEGER NOT NULL,
    ID_CZYNNOSCI INTEGER NOT NULL,
    CONSTRAINT PK_CZYNNOSCI_KOSZTY PRIMARY KEY (ID)
);

CREATE TABLE CZYNNOSCI_TERMINY (
    ID           INTEGER NOT NULL,
    ID_CZYNNOSCI INTEGER NOT NULL,
    ID_TERMINY   INTEGER NOT NULL,
    CONSTRAINT PK_CZYNNOSCI_TERMINY PRIMARY KEY (ID)
);

CREATE TABLE CZYNNOSCI_ZADANIA (
    ID           INTEGER NOT NULL,
    ID_ZADANIA   INTEGER NOT NULL,
    ID_CZYNNOSCI INTEGER NOT NULL,
    CONSTRAINT PK_CZYNNOSCI_ZADANIA PRIMARY KEY (ID)
);

CREATE TABLE DOKUMENTY_KOSZTY (
    ID           INTEGER NOT NULL,
    ID_KOSZTY    INTEGER NOT NULL,
    ID_DOKUMENTY INTEGER NOT NULL,
    CONSTRAINT PK_DOKUMENTY_KOSZTY PRIMARY KEY (ID)
);

/* Wiersz ma CZYNNOSC_ID albo TERMIN_ID */
CREATE TABLE DOKUMENTY_TERMINY_CZYNNOSCI (
    ID          INTEGER NOT NULL,
    DOKUMENT_ID INTEGER NOT NULL,
    CZYNNOSC_ID INTEGER,
    TERMIN_ID   INTEGER,
    CONSTRAINT PK_DOKUMENTY_TERMINY_CZYNNOSCI PRIMARY KEY (ID)
);

CREATE TABLE DOKUMENTY_ZADANIA (
    ID           INTEGER NOT NULL,
    ID_ZADANIA   INTEGER NOT NULL,
    ID_DOKUMENTY INTEGER NOT NULL,
    CONSTRAINT PK_DOKUMENTY_ZADANIA PRIMARY KEY (ID)
);

CREATE TABLE TERMINY_KOSZTY (
    ID         INTEGER NOT NULL,
    ID_KOSZTY  INTEGER NOT NULL,
    ID_TERMINY INTEGER NOT NULL,
    CONSTRAINT PK_TERMINY_KOSZTY PRIMARY KEY (ID)
);

CREATE TABLE TERMINY_ZADANIA (
    ID         INTEGER NOT NULL,
    ID_ZADANIA INTEGER NOT NULL,
    ID_TERMINY INTEGER NOT NULL,
    CONSTRAINT PK_TERMINY_ZADANIA PRIMARY KEY (ID)
);

CREATE TABLE ZADANIA_KOSZTY (
    ID         INTEGER NOT NULL,
    ID_ZADANIA INTEGER NOT NULL,
    ID_KOSZTY  INTEGER NOT NULL,
    CONSTRAINT PK_ZADANIA_KOSZTY PRIMARY KEY (ID)
);

/* ===================================================================== */
/* Prawa do rekordów: _OS dla osoby (OSOBA = login), _GR dla grupy.      */
/* PRAWO: 1 odczyt, 2 edycja. Czytane przez procedury PRAWA_*.           */
/* ===================================================================== */

CREATE TABLE PRAWA_BIBLIO_GR (
    ID_BIBLIO INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_BIBLIO_GR PRIMARY KEY (ID_BIBLIO, GRUPA));
CREATE TABLE PRAWA_BIBLIO_OS (
    ID_BIBLIO INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_BIBLIO_OS PRIMARY KEY (ID_BIBLIO, OSOBA));

CREATE TABLE PRAWA_CZYNNOSCI_GR (
    ID_CZYNNOSCI INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_CZYNNOSCI_GR PRIMARY KEY (ID_CZYNNOSCI, GRUPA));
CREATE TABLE PRAWA_CZYNNOSCI_OS (
    ID_CZYNNOSCI INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_CZYNNOSCI_OS PRIMARY KEY (ID_CZYNNOSCI, OSOBA));

CREATE TABLE PRAWA_DOKUMENTY_GR (
    ID_DOKUMENTU INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_DOKUMENTY_GR PRIMARY KEY (ID_DOKUMENTU, GRUPA));
CREATE TABLE PRAWA_DOKUMENTY_OS (
    ID_DOKUMENTU INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_DOKUMENTY_OS PRIMARY KEY (ID_DOKUMENTU, OSOBA));

CREATE TABLE PRAWA_FINANSE_GR (
    ID_KPIR INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_FINANSE_GR PRIMARY KEY (ID_KPIR, GRUPA));
CREATE TABLE PRAWA_FINANSE_OS (
    ID_KPIR INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_FINANSE_OS PRIMARY KEY (ID_KPIR, OSOBA));

CREATE TABLE PRAWA_FIRMY_GR (
    ID_FIRMY INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_FIRMY_GR PRIMARY KEY (ID_FIRMY, GRUPA));
CREATE TABLE PRAWA_FIRMY_OS (
    ID_FIRMY INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_FIRMY_OS PRIMARY KEY (ID_FIRMY, OSOBA));

CREATE TABLE PRAWA_KOSZTY_GR (
    ID_KOSZTU INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_KOSZTY_GR PRIMARY KEY (ID_KOSZTU, GRUPA));
CREATE TABLE PRAWA_KOSZTY_OS (
    ID_KOSZTU INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_KOSZTY_OS PRIMARY KEY (ID_KOSZTU, OSOBA));

CREATE TABLE PRAWA_SPRAWY_GR (
    ID_SPRAWY INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_SPRAWY_GR PRIMARY KEY (ID_SPRAWY, GRUPA));
CREATE TABLE PRAWA_SPRAWY_OS (
    ID_SPRAWY INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_SPRAWY_OS PRIMARY KEY (ID_SPRAWY, OSOBA));

CREATE TABLE PRAWA_TERMINY_GR (
    ID_TERMINU INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_TERMINY_GR PRIMARY KEY (ID_TERMINU, GRUPA));
CREATE TABLE PRAWA_TERMINY_OS (
    ID_TERMINU INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_TERMINY_OS PRIMARY KEY (ID_TERMINU, OSOBA));

CREATE TABLE PRAWA_ZADANIA_GR (
    ID_ZADANIA INTEGER NOT NULL, GRUPA VARCHAR(50) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_ZADANIA_GR PRIMARY KEY (ID_ZADANIA, GRUPA));
CREATE TABLE PRAWA_ZADANIA_OS (
    ID_ZADANIA INTEGER NOT NULL, OSOBA VARCHAR(31) NOT NULL, PRAWO INTEGER NOT NULL,
    CONSTRAINT PK_PRAWA_ZADANIA_OS PRIMARY KEY (ID_ZADANIA, OSOBA));

/* ===================================================================== */
/* Rejestr zmian: ostatnia zmiana rekordu modułu na użytkownika i typ.   */
/* Zapisują go wyzwalacze *_ZMIANY. ID_TABELI = WSModule.Enums.IdTabel:  */
/* 0 FIRMY, 1 SPRAWY, 2 CZYNNOSCI, 4 TERMINY, 5 DOKUMENTY, 6 KOSZTY,     */
/* 7 KPIR, 14 ZADANIA. TYP: 0 insert, 1 update, 2 delete.                */
/* Czas ostatniej zmiany modułu (DataOstatniejModyfikacji, NULL = brak): */
/*   select max(DATA_MODYFIKACJI) from ZMIANY where ID_TABELI = @idTabeli */
/* ===================================================================== */

CREATE TABLE ZMIANY (
    ID_TABELI        INTEGER NOT NULL,
    ID_REKORDU       INTEGER NOT NULL,
    KTO_MODYFIKOWAL  VARCHAR(31) NOT NULL,
    TYP              INTEGER NOT NULL,
    DATA_MODYFIKACJI TIMESTAMP NOT NULL,
    CONSTRAINT PK_ZMIANY PRIMARY KEY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP)
);

/* ===================================================================== */
/* Klucze obce. Nazwy INTEG_*, FK_* są rozpoznawane w WSBase.Delete -    */
/* nie zmieniać. Tabele łączące i prawa kasują się razem z rekordem.     */
/* ===================================================================== */

DROP TABLE REZERWACJA_NAZW_INTEG;

ALTER TABLE CZYNNOSCI   ADD CONSTRAINT INTEG_236 FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID);
ALTER TABLE DOKUMENTY   ADD CONSTRAINT INTEG_243 FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID);
ALTER TABLE FAKTURY_POZYCJE ADD CONSTRAINT INTEG_247 FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID);
ALTER TABLE KOSZTY      ADD CONSTRAINT INTEG_262 FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID);
ALTER TABLE SPRAWY      ADD CONSTRAINT INTEG_279 FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID);
ALTER TABLE REP_FIRMY   ADD CONSTRAINT INTEG_340 FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID);
ALTER TABLE TERMINY     ADD CONSTRAINT FK_TERMINY_1 FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID);
ALTER TABLE KPIR        ADD CONSTRAINT FK_KPIR FOREIGN KEY (ID_KLIENTA) REFERENCES FIRMY (ID);
ALTER TABLE WPLATY      ADD CONSTRAINT FK_WPLATY_1 FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID);
ALTER TABLE ZADANIA     ADD CONSTRAINT FK_ZADANIA_SPRAWY FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID);
ALTER TABLE FIRMY       ADD CONSTRAINT FK_FIRMY_KANCELARIE FOREIGN KEY (FIRMA_OBS) REFERENCES KANCELARIE (ID);
ALTER TABLE FAKTURY_POZYCJE ADD CONSTRAINT FK_FAKTURY_POZYCJE_KPIR FOREIGN KEY (ID_KPIR) REFERENCES KPIR (ID) ON DELETE CASCADE;

ALTER TABLE REP_FIRMY   ADD CONSTRAINT FK_REP_FIRMY_SPRAWY FOREIGN KEY (ID_REPERTORIUM) REFERENCES SPRAWY (ID) ON DELETE CASCADE;
ALTER TABLE SPRAWY_INNI_PROWADZACY ADD CONSTRAINT FK_SPRAWY_INNI_PROW_SPRAWY FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID) ON DELETE CASCADE;
ALTER TABLE STAWKI_SPRAW ADD CONSTRAINT FK_STAWKI_SPRAW_SPRAWY FOREIGN KEY (SPRAWA) REFERENCES SPRAWY (ID) ON DELETE CASCADE;
ALTER TABLE KONTA_FIRMY ADD CONSTRAINT FK_KONTA_FIRMY_FIRMY FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID) ON DELETE CASCADE;
ALTER TABLE KONTAKTY_FIRMY ADD CONSTRAINT FK_KONTAKTY_FIRMY_FIRMY FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID) ON DELETE CASCADE;
ALTER TABLE FIRMY_ODBIORCY_GIODO ADD CONSTRAINT FK_FIRMY_ODB_GIODO_FIRMY FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID) ON DELETE CASCADE;
ALTER TABLE REGIONY ADD CONSTRAINT FK_REGIONY_REGIONY FOREIGN KEY (ID_NADRZEDNY) REFERENCES REGIONY (ID);
ALTER TABLE INSTYTUCJA ADD CONSTRAINT FK_INSTYTUCJA_REGIONY FOREIGN KEY (ID_REGIONU) REFERENCES REGIONY (ID);
ALTER TABLE WYDZIALY ADD CONSTRAINT FK_WYDZIALY_INSTYTUCJA FOREIGN KEY (ID_INSTYTUCJI) REFERENCES INSTYTUCJA (ID) ON DELETE CASCADE;
ALTER TABLE PRACOWNICY_FIRMY ADD CONSTRAINT FK_PRACOWNICY_FIRMY_FIRMY FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID) ON DELETE CASCADE;
ALTER TABLE TERMINY_PRZYPOMINACZ_OSOBY ADD CONSTRAINT FK_TERMINY_PRZYP_TERMINY FOREIGN KEY (ID_TERMINY) REFERENCES TERMINY (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_MODYFIKACJE ADD CONSTRAINT FK_DOK_MODYFIKACJE_DOK FOREIGN KEY (ID_DOKUMENTU) REFERENCES DOKUMENTY (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_WERSJE ADD CONSTRAINT FK_DOK_WERSJE_DOK FOREIGN KEY (ID_DOKUMENTU) REFERENCES DOKUMENTY (ID) ON DELETE CASCADE;
ALTER TABLE DMS_WYSZUKIWANIE ADD CONSTRAINT FK_DMS_WYSZUKIWANIE_DOK FOREIGN KEY (ID_DOKUMENTU) REFERENCES DOKUMENTY (ID) ON DELETE CASCADE;

ALTER TABLE CZYNNOSCI_KOSZTY ADD CONSTRAINT FK_CZY_KOS_CZY FOREIGN KEY (ID_CZYNNOSCI) REFERENCES CZYNNOSCI (ID) ON DELETE CASCADE;
ALTER TABLE CZYNNOSCI_KOSZTY ADD CONSTRAINT FK_CZY_KOS_KOS FOREIGN KEY (ID_KOSZTY) REFERENCES KOSZTY (ID) ON DELETE CASCADE;
ALTER TABLE CZYNNOSCI_TERMINY ADD CONSTRAINT FK_CZY_TER_CZY FOREIGN KEY (ID_CZYNNOSCI) REFERENCES CZYNNOSCI (ID) ON DELETE CASCADE;
ALTER TABLE CZYNNOSCI_TERMINY ADD CONSTRAINT FK_CZY_TER_TER FOREIGN KEY (ID_TERMINY) REFERENCES TERMINY (ID) ON DELETE CASCADE;
ALTER TABLE CZYNNOSCI_ZADANIA ADD CONSTRAINT FK_CZY_ZAD_CZY FOREIGN KEY (ID_CZYNNOSCI) REFERENCES CZYNNOSCI (ID) ON DELETE CASCADE;
ALTER TABLE CZYNNOSCI_ZADANIA ADD CONSTRAINT FK_CZY_ZAD_ZAD FOREIGN KEY (ID_ZADANIA) REFERENCES ZADANIA (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_KOSZTY ADD CONSTRAINT FK_DOK_KOS_DOK FOREIGN KEY (ID_DOKUMENTY) REFERENCES DOKUMENTY (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_KOSZTY ADD CONSTRAINT FK_DOK_KOS_KOS FOREIGN KEY (ID_KOSZTY) REFERENCES KOSZTY (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_TERMINY_CZYNNOSCI ADD CONSTRAINT FK_DOK_TER_CZY_DOK FOREIGN KEY (DOKUMENT_ID) REFERENCES DOKUMENTY (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_TERMINY_CZYNNOSCI ADD CONSTRAINT FK_DOK_TER_CZY_CZY FOREIGN KEY (CZYNNOSC_ID) REFERENCES CZYNNOSCI (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_TERMINY_CZYNNOSCI ADD CONSTRAINT FK_DOK_TER_CZY_TER FOREIGN KEY (TERMIN_ID) REFERENCES TERMINY (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_ZADANIA ADD CONSTRAINT FK_DOK_ZAD_DOK FOREIGN KEY (ID_DOKUMENTY) REFERENCES DOKUMENTY (ID) ON DELETE CASCADE;
ALTER TABLE DOKUMENTY_ZADANIA ADD CONSTRAINT FK_DOK_ZAD_ZAD FOREIGN KEY (ID_ZADANIA) REFERENCES ZADANIA (ID) ON DELETE CASCADE;
ALTER TABLE TERMINY_KOSZTY ADD CONSTRAINT FK_TER_KOS_TER FOREIGN KEY (ID_TERMINY) REFERENCES TERMINY (ID) ON DELETE CASCADE;
ALTER TABLE TERMINY_KOSZTY ADD CONSTRAINT FK_TER_KOS_KOS FOREIGN KEY (ID_KOSZTY) REFERENCES KOSZTY (ID) ON DELETE CASCADE;
ALTER TABLE TERMINY_ZADANIA ADD CONSTRAINT FK_TER_ZAD_TER FOREIGN KEY (ID_TERMINY) REFERENCES TERMINY (ID) ON DELETE CASCADE;
ALTER TABLE TERMINY_ZADANIA ADD CONSTRAINT FK_TER_ZAD_ZAD FOREIGN KEY (ID_ZADANIA) REFERENCES ZADANIA (ID) ON DELETE CASCADE;
ALTER TABLE ZADANIA_KOSZTY ADD CONSTRAINT FK_ZAD_KOS_ZAD FOREIGN KEY (ID_ZADANIA) REFERENCES ZADANIA (ID) ON DELETE CASCADE;
ALTER TABLE ZADANIA_KOSZTY ADD CONSTRAINT FK_ZAD_KOS_KOS FOREIGN KEY (ID_KOSZTY) REFERENCES KOSZTY (ID) ON DELETE CASCADE;

ALTER TABLE PRAWA_BIBLIO_GR ADD CONSTRAINT FK_PRAWA_BIBLIO_GR FOREIGN KEY (ID_BIBLIO) REFERENCES BIBLIO (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_BIBLIO_OS ADD CONSTRAINT FK_PRAWA_BIBLIO_OS FOREIGN KEY (ID_BIBLIO) REFERENCES BIBLIO (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_CZYNNOSCI_GR ADD CONSTRAINT FK_PRAWA_CZYNNOSCI_GR FOREIGN KEY (ID_CZYNNOSCI) REFERENCES CZYNNOSCI (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_CZYNNOSCI_OS ADD CONSTRAINT FK_PRAWA_CZYNNOSCI_OS FOREIGN KEY (ID_CZYNNOSCI) REFERENCES CZYNNOSCI (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_DOKUMENTY_GR ADD CONSTRAINT FK_PRAWA_DOKUMENTY_GR FOREIGN KEY (ID_DOKUMENTU) REFERENCES DOKUMENTY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_DOKUMENTY_OS ADD CONSTRAINT FK_PRAWA_DOKUMENTY_OS FOREIGN KEY (ID_DOKUMENTU) REFERENCES DOKUMENTY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_FINANSE_GR ADD CONSTRAINT FK_PRAWA_FINANSE_GR FOREIGN KEY (ID_KPIR) REFERENCES KPIR (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_FINANSE_OS ADD CONSTRAINT FK_PRAWA_FINANSE_OS FOREIGN KEY (ID_KPIR) REFERENCES KPIR (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_FIRMY_GR ADD CONSTRAINT FK_PRAWA_FIRMY_GR FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_FIRMY_OS ADD CONSTRAINT FK_PRAWA_FIRMY_OS FOREIGN KEY (ID_FIRMY) REFERENCES FIRMY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_KOSZTY_GR ADD CONSTRAINT FK_PRAWA_KOSZTY_GR FOREIGN KEY (ID_KOSZTU) REFERENCES KOSZTY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_KOSZTY_OS ADD CONSTRAINT FK_PRAWA_KOSZTY_OS FOREIGN KEY (ID_KOSZTU) REFERENCES KOSZTY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_SPRAWY_GR ADD CONSTRAINT FK_PRAWA_SPRAWY_GR FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_SPRAWY_OS ADD CONSTRAINT FK_PRAWA_SPRAWY_OS FOREIGN KEY (ID_SPRAWY) REFERENCES SPRAWY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_TERMINY_GR ADD CONSTRAINT FK_PRAWA_TERMINY_GR FOREIGN KEY (ID_TERMINU) REFERENCES TERMINY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_TERMINY_OS ADD CONSTRAINT FK_PRAWA_TERMINY_OS FOREIGN KEY (ID_TERMINU) REFERENCES TERMINY (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_ZADANIA_GR ADD CONSTRAINT FK_PRAWA_ZADANIA_GR FOREIGN KEY (ID_ZADANIA) REFERENCES ZADANIA (ID) ON DELETE CASCADE;
ALTER TABLE PRAWA_ZADANIA_OS ADD CONSTRAINT FK_PRAWA_ZADANIA_OS FOREIGN KEY (ID_ZADANIA) REFERENCES ZADANIA (ID) ON DELETE CASCADE;

/* ===================================================================== */
/* Indeksy                                                               */
/* ===================================================================== */

/* Unikalne indeksy rozpoznawane po nazwie w WSBase.insert (komunikaty 00015, 10015) */
CREATE UNIQUE INDEX FIRMY_IDX ON FIRMY (NAZWA);
CREATE UNIQUE INDEX SPRAWY_IDX ON SPRAWY (ID_FIRMY, NAZWA);

/* Wyszukiwanie praw po loginie (porównanie bez względu na wielkość liter) */
CREATE INDEX GRUPY_OSOBY_SYMBOL ON GRUPY_OSOBY COMPUTED BY (upper(SYMBOL));
CREATE INDEX PRAWA_BIBLIO_OS_OSOBA ON PRAWA_BIBLIO_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_CZYNNOSCI_OS_OSOBA ON PRAWA_CZYNNOSCI_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_DOKUMENTY_OS_OSOBA ON PRAWA_DOKUMENTY_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_FINANSE_OS_OSOBA ON PRAWA_FINANSE_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_FIRMY_OS_OSOBA ON PRAWA_FIRMY_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_KOSZTY_OS_OSOBA ON PRAWA_KOSZTY_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_SPRAWY_OS_OSOBA ON PRAWA_SPRAWY_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_TERMINY_OS_OSOBA ON PRAWA_TERMINY_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_ZADANIA_OS_OSOBA ON PRAWA_ZADANIA_OS COMPUTED BY (upper(OSOBA));
CREATE INDEX PRAWA_BIBLIO_GR_GRUPA ON PRAWA_BIBLIO_GR (GRUPA);
CREATE INDEX PRAWA_CZYNNOSCI_GR_GRUPA ON PRAWA_CZYNNOSCI_GR (GRUPA);
CREATE INDEX PRAWA_DOKUMENTY_GR_GRUPA ON PRAWA_DOKUMENTY_GR (GRUPA);
CREATE INDEX PRAWA_FINANSE_GR_GRUPA ON PRAWA_FINANSE_GR (GRUPA);
CREATE INDEX PRAWA_FIRMY_GR_GRUPA ON PRAWA_FIRMY_GR (GRUPA);
CREATE INDEX PRAWA_KOSZTY_GR_GRUPA ON PRAWA_KOSZTY_GR (GRUPA);
CREATE INDEX PRAWA_SPRAWY_GR_GRUPA ON PRAWA_SPRAWY_GR (GRUPA);
CREATE INDEX PRAWA_TERMINY_GR_GRUPA ON PRAWA_TERMINY_GR (GRUPA);
CREATE INDEX PRAWA_ZADANIA_GR_GRUPA ON PRAWA_ZADANIA_GR (GRUPA);

CREATE INDEX CZYNNOSCI_SORT ON CZYNNOSCI (SORT_ROK, SORT_MIESIAC);
CREATE INDEX DOKUMENTY_SORT ON DOKUMENTY (SORT_ROK, SORT_MIESIAC);
CREATE INDEX SPRAWY_SORT ON SPRAWY (SORT_ROK, SORT_MIESIAC);
CREATE INDEX TERMINY_CYKL_ID ON TERMINY (CYKL_ID);
CREATE DESCENDING INDEX ZMIANY_TABELA_DATA ON ZMIANY (ID_TABELI, DATA_MODYFIKACJI);

/* ===================================================================== */
/* Wyzwalacze                                                            */
/* ===================================================================== */

SET TERM ^ ;

/* CZYNNOSCI: numer porządkowy nr/MM/rrrr w obrębie miesiąca wprowadzenia */
CREATE TRIGGER CZYNNOSCI_BI FOR CZYNNOSCI
ACTIVE BEFORE INSERT POSITION 0
AS
DECLARE VARIABLE DATA_NR DATE;
BEGIN
    IF (NEW.NUMER_PORZADKOWY IS NULL) THEN
    BEGIN
        DATA_NR = coalesce(NEW.DATA_WPROWADZENIA, CURRENT_DATE);
        NEW.SORT_ROK = extract(year FROM DATA_NR);
        NEW.SORT_MIESIAC = extract(month FROM DATA_NR);
        NEW.SORT_NR = (SELECT coalesce(max(SORT_NR), 0) + 1 FROM CZYNNOSCI
                       WHERE SORT_ROK = NEW.SORT_ROK AND SORT_MIESIAC = NEW.SORT_MIESIAC);
        NEW.NUMER_PORZADKOWY = NEW.SORT_NR || '/' || lpad(NEW.SORT_MIESIAC, 2, '0') || '/' || NEW.SORT_ROK;
    END
END^

/* CZYNNOSCI: nowa czynność dostaje prawa swojej sprawy, a wpisujący prawo edycji
   (jak termin niebędący prywatnym w WSKalendarz.UpdatePrivate) */
CREATE TRIGGER CZYNNOSCI_PRAWA FOR CZYNNOSCI
ACTIVE AFTER INSERT POSITION 0
AS
BEGIN
    INSERT INTO PRAWA_CZYNNOSCI_GR (ID_CZYNNOSCI, GRUPA, PRAWO)
        SELECT NEW.ID, x.GRUPA, x.PRAWO FROM PRAWA_SPRAWY_GR x WHERE x.ID_SPRAWY = NEW.ID_SPRAWY;
    INSERT INTO PRAWA_CZYNNOSCI_OS (ID_CZYNNOSCI, OSOBA, PRAWO)
        SELECT NEW.ID, x.OSOBA, x.PRAWO FROM PRAWA_SPRAWY_OS x WHERE x.OSOBA <> CURRENT_USER AND x.ID_SPRAWY = NEW.ID_SPRAWY;
    INSERT INTO PRAWA_CZYNNOSCI_OS (ID_CZYNNOSCI, OSOBA, PRAWO) VALUES (NEW.ID, CURRENT_USER, 2);
END^

/* DOKUMENTY, KOSZTY: jak CZYNNOSCI_PRAWA - prawa sprawy i prawo edycji wpisującego */
CREATE TRIGGER DOKUMENTY_PRAWA FOR DOKUMENTY
ACTIVE AFTER INSERT POSITION 0
AS
BEGIN
    INSERT INTO PRAWA_DOKUMENTY_GR (ID_DOKUMENTU, GRUPA, PRAWO)
        SELECT NEW.ID, x.GRUPA, x.PRAWO FROM PRAWA_SPRAWY_GR x WHERE x.ID_SPRAWY = NEW.ID_SPRAWY;
    INSERT INTO PRAWA_DOKUMENTY_OS (ID_DOKUMENTU, OSOBA, PRAWO)
        SELECT NEW.ID, x.OSOBA, x.PRAWO FROM PRAWA_SPRAWY_OS x WHERE x.OSOBA <> CURRENT_USER AND x.ID_SPRAWY = NEW.ID_SPRAWY;
    INSERT INTO PRAWA_DOKUMENTY_OS (ID_DOKUMENTU, OSOBA, PRAWO) VALUES (NEW.ID, CURRENT_USER, 2);
END^

CREATE TRIGGER KOSZTY_PRAWA FOR KOSZTY
ACTIVE AFTER INSERT POSITION 0
AS
BEGIN
    INSERT INTO PRAWA_KOSZTY_GR (ID_KOSZTU, GRUPA, PRAWO)
        SELECT NEW.ID, x.GRUPA, x.PRAWO FROM PRAWA_SPRAWY_GR x WHERE x.ID_SPRAWY = NEW.ID_SPRAWY;
    INSERT INTO PRAWA_KOSZTY_OS (ID_KOSZTU, OSOBA, PRAWO)
        SELECT NEW.ID, x.OSOBA, x.PRAWO FROM PRAWA_SPRAWY_OS x WHERE x.OSOBA <> CURRENT_USER AND x.ID_SPRAWY = NEW.ID_SPRAWY;
    INSERT INTO PRAWA_KOSZTY_OS (ID_KOSZTU, OSOBA, PRAWO) VALUES (NEW.ID, CURRENT_USER, 2);
END^

/* FIRMY, SPRAWY: wpisujący dostaje prawo edycji nowego rekordu */
CREATE TRIGGER FIRMY_PRAWA FOR FIRMY
ACTIVE AFTER INSERT POSITION 0
AS
BEGIN
    INSERT INTO PRAWA_FIRMY_OS (ID_FIRMY, OSOBA, PRAWO) VALUES (NEW.ID, CURRENT_USER, 2);
END^

CREATE TRIGGER SPRAWY_PRAWA FOR SPRAWY
ACTIVE AFTER INSERT POSITION 0
AS
BEGIN
    INSERT INTO PRAWA_SPRAWY_OS (ID_SPRAWY, OSOBA, PRAWO) VALUES (NEW.ID, CURRENT_USER, 2);
END^

/* DOKUMENTY: teksty czytane bez sprawdzania NULL nie mogą być NULL (klient wysyła
   puste pola jako NULL); numer porządkowy nr/MM/rrrr w obrębie miesiąca. */
CREATE TRIGGER DOKUMENTY_BIU FOR DOKUMENTY
ACTIVE BEFORE INSERT OR UPDATE POSITION 0
AS
BEGIN
    NEW.UWAGI = coalesce(NEW.UWAGI, '');
    NEW.NR_DOKUMENTU = coalesce(NEW.NR_DOKUMENTU, '');
    NEW.UWAGI_WIND = coalesce(NEW.UWAGI_WIND, '');
    NEW.LOKALIZACJA = coalesce(NEW.LOKALIZACJA, '');
    NEW.KWOTA_WIND = coalesce(NEW.KWOTA_WIND, 0);
    NEW.USUNIETY = coalesce(NEW.USUNIETY, 0);
    NEW.TYP = coalesce(NEW.TYP, 0);
    NEW.OS_WPROWADZAJACA = coalesce(NEW.OS_WPROWADZAJACA, CURRENT_USER);
    NEW.DATA_WPROWADZENIA = coalesce(NEW.DATA_WPROWADZENIA, CURRENT_TIMESTAMP);
    IF (NEW.NUMER_PORZADKOWY IS NULL) THEN
    BEGIN
        NEW.SORT_ROK = extract(year FROM NEW.DATA_WPROWADZENIA);
        NEW.SORT_MIESIAC = extract(month FROM NEW.DATA_WPROWADZENIA);
        NEW.SORT_NR = (SELECT coalesce(max(SORT_NR), 0) + 1 FROM DOKUMENTY
                       WHERE SORT_ROK = NEW.SORT_ROK AND SORT_MIESIAC = NEW.SORT_MIESIAC);
        NEW.NUMER_PORZADKOWY = NEW.SORT_NR || '/' || lpad(NEW.SORT_MIESIAC, 2, '0') || '/' || NEW.SORT_ROK;
    END
END^

/* FIRMY: NIP czytany na liście kontaktów bez sprawdzania NULL (klient wysyła puste pole jako NULL) */
CREATE TRIGGER FIRMY_BIU FOR FIRMY
ACTIVE BEFORE INSERT OR UPDATE POSITION 0
AS
BEGIN
    NEW.NIP = coalesce(NEW.NIP, '');
END^

/* ZADANIA: CZAS czytany w formularzach bez sprawdzania NULL (klient wysyła puste pole czasu jako NULL) */
CREATE TRIGGER ZADANIA_BIU FOR ZADANIA
ACTIVE BEFORE INSERT OR UPDATE POSITION 0
AS
BEGIN
    NEW.CZAS = coalesce(NEW.CZAS, 0);
END^

/* SPRAWY: numer porządkowy nr/MM/rrrr nadawany przez serwer */
CREATE TRIGGER SPRAWY_BI FOR SPRAWY
ACTIVE BEFORE INSERT POSITION 0
AS
DECLARE VARIABLE DATA_NR DATE;
BEGIN
    IF (NEW.NUMER_PORZADKOWY IS NULL) THEN
    BEGIN
        DATA_NR = coalesce(NEW.DATA_WPROWADZENIA, CURRENT_DATE);
        NEW.SORT_ROK = extract(year FROM DATA_NR);
        NEW.SORT_MIESIAC = extract(month FROM DATA_NR);
        NEW.SORT_NR = (SELECT coalesce(max(SORT_NR), 0) + 1 FROM SPRAWY
                       WHERE SORT_ROK = NEW.SORT_ROK AND SORT_MIESIAC = NEW.SORT_MIESIAC);
        NEW.NUMER_PORZADKOWY = NEW.SORT_NR || '/' || lpad(NEW.SORT_MIESIAC, 2, '0') || '/' || NEW.SORT_ROK;
    END
END^

/* Rejestr zmian modułów (tabela ZMIANY) */
CREATE TRIGGER FIRMY_ZMIANY FOR FIRMY ACTIVE AFTER INSERT OR UPDATE OR DELETE POSITION 10
AS
BEGIN
    UPDATE OR INSERT INTO ZMIANY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP, DATA_MODYFIKACJI)
    VALUES (0, coalesce(NEW.ID, OLD.ID), CURRENT_USER,
            CASE WHEN INSERTING THEN 0 WHEN UPDATING THEN 1 ELSE 2 END, CURRENT_TIMESTAMP);
END^

CREATE TRIGGER SPRAWY_ZMIANY FOR SPRAWY ACTIVE AFTER INSERT OR UPDATE OR DELETE POSITION 10
AS
BEGIN
    UPDATE OR INSERT INTO ZMIANY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP, DATA_MODYFIKACJI)
    VALUES (1, coalesce(NEW.ID, OLD.ID), CURRENT_USER,
            CASE WHEN INSERTING THEN 0 WHEN UPDATING THEN 1 ELSE 2 END, CURRENT_TIMESTAMP);
END^

CREATE TRIGGER CZYNNOSCI_ZMIANY FOR CZYNNOSCI ACTIVE AFTER INSERT OR UPDATE OR DELETE POSITION 10
AS
BEGIN
    UPDATE OR INSERT INTO ZMIANY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP, DATA_MODYFIKACJI)
    VALUES (2, coalesce(NEW.ID, OLD.ID), CURRENT_USER,
            CASE WHEN INSERTING THEN 0 WHEN UPDATING THEN 1 ELSE 2 END, CURRENT_TIMESTAMP);
END^

CREATE TRIGGER TERMINY_ZMIANY FOR TERMINY ACTIVE AFTER INSERT OR UPDATE OR DELETE POSITION 10
AS
BEGIN
    UPDATE OR INSERT INTO ZMIANY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP, DATA_MODYFIKACJI)
    VALUES (4, coalesce(NEW.ID, OLD.ID), CURRENT_USER,
            CASE WHEN INSERTING THEN 0 WHEN UPDATING THEN 1 ELSE 2 END, CURRENT_TIMESTAMP);
END^

CREATE TRIGGER DOKUMENTY_ZMIANY FOR DOKUMENTY ACTIVE AFTER INSERT OR UPDATE OR DELETE POSITION 10
AS
BEGIN
    UPDATE OR INSERT INTO ZMIANY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP, DATA_MODYFIKACJI)
    VALUES (5, coalesce(NEW.ID, OLD.ID), CURRENT_USER,
            CASE WHEN INSERTING THEN 0 WHEN UPDATING THEN 1 ELSE 2 END, CURRENT_TIMESTAMP);
END^

CREATE TRIGGER KOSZTY_ZMIANY FOR KOSZTY ACTIVE AFTER INSERT OR UPDATE OR DELETE POSITION 10
AS
BEGIN
    UPDATE OR INSERT INTO ZMIANY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP, DATA_MODYFIKACJI)
    VALUES (6, coalesce(NEW.ID, OLD.ID), CURRENT_USER,
            CASE WHEN INSERTING THEN 0 WHEN UPDATING THEN 1 ELSE 2 END, CURRENT_TIMESTAMP);
END^

CREATE TRIGGER KPIR_ZMIANY FOR KPIR ACTIVE AFTER INSERT OR UPDATE OR DELETE POSITION 10
AS
BEGIN
    UPDATE OR INSERT INTO ZMIANY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP, DATA_MODYFIKACJI)
    VALUES (7, coalesce(NEW.ID, OLD.ID), CURRENT_USER,
            CASE WHEN INSERTING THEN 0 WHEN UPDATING THEN 1 ELSE 2 END, CURRENT_TIMESTAMP);
END^

CREATE TRIGGER ZADANIA_ZMIANY FOR ZADANIA ACTIVE AFTER INSERT OR UPDATE OR DELETE POSITION 10
AS
BEGIN
    UPDATE OR INSERT INTO ZMIANY (ID_TABELI, ID_REKORDU, KTO_MODYFIKOWAL, TYP, DATA_MODYFIKACJI)
    VALUES (14, coalesce(NEW.ID, OLD.ID), CURRENT_USER,
            CASE WHEN INSERTING THEN 0 WHEN UPDATING THEN 1 ELSE 2 END, CURRENT_TIMESTAMP);
END^

/* ===================================================================== */
/* Procedury (wszystkie selekcyjne - SUSPEND)                            */
/* ===================================================================== */

/* ALARM_BUDZET_FIRMY: limit budżetu klienta minus suma niezafakturowanych kosztów
   (WARTOSC, ID_KPIR NULL, FAKTUROWAC = 1) ze wszystkich jego spraw.
   Zawsze jeden wiersz; 0 gdy klient nie ma limitu. Wartość < 0 = limit przekroczony. */
CREATE PROCEDURE ALARM_BUDZET_FIRMY (ID_FIRMY INTEGER, LIMIT_BUDZET DOUBLE PRECISION)
RETURNS (KWOTA_NIEZAFAKT DOUBLE PRECISION)
AS
BEGIN
    KWOTA_NIEZAFAKT = 0;
    IF (coalesce(LIMIT_BUDZET, 0) > 0) THEN
        KWOTA_NIEZAFAKT = LIMIT_BUDZET - (SELECT coalesce(sum(k.WARTOSC), 0)
                                          FROM KOSZTY k JOIN SPRAWY s ON s.ID = k.ID_SPRAWY
                                          WHERE s.ID_FIRMY = :ID_FIRMY AND k.ID_KPIR IS NULL AND k.FAKTUROWAC = 1);
    SUSPEND;
END^

/* ALARM_BUDZET_SPRAWY: to samo dla jednej sprawy */
CREATE PROCEDURE ALARM_BUDZET_SPRAWY (ID_SPRAWY INTEGER, LIMIT_BUDZET DOUBLE PRECISION)
RETURNS (KWOTA_NIEZAFAKT DOUBLE PRECISION)
AS
BEGIN
    KWOTA_NIEZAFAKT = 0;
    IF (coalesce(LIMIT_BUDZET, 0) > 0) THEN
        KWOTA_NIEZAFAKT = LIMIT_BUDZET - (SELECT coalesce(sum(k.WARTOSC), 0) FROM KOSZTY k
                                          WHERE k.ID_SPRAWY = :ID_SPRAWY AND k.ID_KPIR IS NULL AND k.FAKTUROWAC = 1);
    SUSPEND;
END^

/* ALARM_FIRMY: limit godzin klienta minus suma niezafakturowanych godzin czynności
   (CZAS_FAK, ID_KPIR NULL, OBCIAZYC = 1) z jego spraw. Jeden wiersz; 0 bez limitu. */
CREATE PROCEDURE ALARM_FIRMY (ID_FIRMY INTEGER, LIMIT_GODZ DOUBLE PRECISION)
RETURNS (IL_GODZIN_NIEZAFAKT DOUBLE PRECISION)
AS
BEGIN
    IL_GODZIN_NIEZAFAKT = 0;
    IF (coalesce(LIMIT_GODZ, 0) > 0) THEN
        IL_GODZIN_NIEZAFAKT = LIMIT_GODZ - (SELECT coalesce(sum(c.CZAS_FAK), 0)
                                            FROM CZYNNOSCI c JOIN SPRAWY s ON s.ID = c.ID_SPRAWY
                                            WHERE s.ID_FIRMY = :ID_FIRMY AND c.ID_KPIR IS NULL AND c.OBCIAZYC = 1);
    SUSPEND;
END^

/* ALARM_SPRAWY: to samo dla jednej sprawy (lista spraw) */
CREATE PROCEDURE ALARM_SPRAWY (ID_SPRAWY INTEGER, LIMIT_GODZ DOUBLE PRECISION)
RETURNS (IL_GODZIN_NIEZAFAKT DOUBLE PRECISION)
AS
BEGIN
    IL_GODZIN_NIEZAFAKT = 0;
    IF (coalesce(LIMIT_GODZ, 0) > 0) THEN
        IL_GODZIN_NIEZAFAKT = LIMIT_GODZ - (SELECT coalesce(sum(c.CZAS_FAK), 0) FROM CZYNNOSCI c
                                            WHERE c.ID_SPRAWY = :ID_SPRAWY AND c.ID_KPIR IS NULL AND c.OBCIAZYC = 1);
    SUSPEND;
END^

/* GET_CZAS_NAJNOWSZEJ_ZMIANY: ostatnie zmiany rekordu ID modułu ID_TABELI - po jednym
   wierszu na (kto, typ) z rejestru ZMIANY; TERAZ = bieżący czas serwera. */
CREATE PROCEDURE GET_CZAS_NAJNOWSZEJ_ZMIANY (ID_TABELI INTEGER, ID INTEGER)
RETURNS (DATA_MODYFIKACJI TIMESTAMP, KTO_MODYFIKOWAL VARCHAR(31), TERAZ TIMESTAMP, TYP INTEGER)
AS
BEGIN
    TERAZ = CURRENT_TIMESTAMP;
    FOR SELECT z.DATA_MODYFIKACJI, z.KTO_MODYFIKOWAL, z.TYP FROM ZMIANY z
        WHERE z.ID_TABELI = :ID_TABELI AND z.ID_REKORDU = :ID
        ORDER BY z.DATA_MODYFIKACJI DESC
        INTO :DATA_MODYFIKACJI, :KTO_MODYFIKOWAL, :TYP
    DO
        SUSPEND;
END^

/* GETDOKTYPNAZWA: nazwa typu dokumentu - zawsze dokładnie jeden wiersz */
CREATE PROCEDURE GETDOKTYPNAZWA (TYP INTEGER)
RETURNS (TYP_NAZWA VARCHAR(50))
AS
BEGIN
    TYP_NAZWA = CASE TYP
                    WHEN 0 THEN 'Plik'
                    WHEN 4 THEN 'Plik'
                    WHEN 1 THEN _UTF8 'Dowiązanie'
                    WHEN 2 THEN 'Link'
                    WHEN -1 THEN 'Szablon'
                    ELSE 'Inny'
                END;
    SUSPEND;
END^

/* PRAWA_*(PRAWO, LOGIN): identyfikatory rekordów, do których LOGIN ma prawo >= PRAWO
   (1 odczyt, 2 edycja) - nadane osobie w PRAWA_*_OS albo jej grupie (GRUPY_OSOBY)
   w PRAWA_*_GR. Login porównywany bez względu na wielkość liter; każde id raz.
   Administrator (PRACOWNICY.PR_ADMIN albo PR_*_ADMIN modułu > 0, jak w WSBase.getPrawo)
   dostaje wszystkie rekordy tabeli. */
CREATE PROCEDURE PRAWA_CZYNNOSCI (PRAWO INTEGER, LOGIN VARCHAR(31))
RETURNS (ID_CZYNNOSCI INTEGER)
AS
BEGIN
    FOR SELECT p.ID_CZYNNOSCI FROM PRAWA_CZYNNOSCI_OS p
        WHERE upper(p.OSOBA) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT p.ID_CZYNNOSCI FROM PRAWA_CZYNNOSCI_GR p JOIN GRUPY_OSOBY g ON g.GRUPA = p.GRUPA
        WHERE upper(g.SYMBOL) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT ID FROM CZYNNOSCI WHERE EXISTS (SELECT 1 FROM PRACOWNICY WHERE upper(SYMBOL) = upper(:LOGIN)
            AND (PR_ADMIN > 0 OR PR_CZYNNOSCI_ADMIN > 0))
        INTO :ID_CZYNNOSCI
    DO
        SUSPEND;
END^

CREATE PROCEDURE PRAWA_DOKUMENTY (PRAWO INTEGER, LOGIN VARCHAR(31))
RETURNS (ID_DOKUMENTU INTEGER)
AS
BEGIN
    FOR SELECT p.ID_DOKUMENTU FROM PRAWA_DOKUMENTY_OS p
        WHERE upper(p.OSOBA) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT p.ID_DOKUMENTU FROM PRAWA_DOKUMENTY_GR p JOIN GRUPY_OSOBY g ON g.GRUPA = p.GRUPA
        WHERE upper(g.SYMBOL) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT ID FROM DOKUMENTY WHERE EXISTS (SELECT 1 FROM PRACOWNICY WHERE upper(SYMBOL) = upper(:LOGIN)
            AND (PR_ADMIN > 0 OR PR_DOKUMENTY_ADMIN > 0))
        INTO :ID_DOKUMENTU
    DO
        SUSPEND;
END^

CREATE PROCEDURE PRAWA_FIRMY (PRAWO INTEGER, LOGIN VARCHAR(31))
RETURNS (ID_FIRMY INTEGER)
AS
BEGIN
    FOR SELECT p.ID_FIRMY FROM PRAWA_FIRMY_OS p
        WHERE upper(p.OSOBA) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT p.ID_FIRMY FROM PRAWA_FIRMY_GR p JOIN GRUPY_OSOBY g ON g.GRUPA = p.GRUPA
        WHERE upper(g.SYMBOL) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT ID FROM FIRMY WHERE EXISTS (SELECT 1 FROM PRACOWNICY WHERE upper(SYMBOL) = upper(:LOGIN)
            AND (PR_ADMIN > 0 OR PR_FIRMY_ADMIN > 0))
        INTO :ID_FIRMY
    DO
        SUSPEND;
END^

CREATE PROCEDURE PRAWA_KOSZTY (PRAWO INTEGER, LOGIN VARCHAR(31))
RETURNS (ID_KOSZTU INTEGER)
AS
BEGIN
    FOR SELECT p.ID_KOSZTU FROM PRAWA_KOSZTY_OS p
        WHERE upper(p.OSOBA) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT p.ID_KOSZTU FROM PRAWA_KOSZTY_GR p JOIN GRUPY_OSOBY g ON g.GRUPA = p.GRUPA
        WHERE upper(g.SYMBOL) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT ID FROM KOSZTY WHERE EXISTS (SELECT 1 FROM PRACOWNICY WHERE upper(SYMBOL) = upper(:LOGIN)
            AND (PR_ADMIN > 0 OR PR_KOSZTY_ADMIN > 0))
        INTO :ID_KOSZTU
    DO
        SUSPEND;
END^

CREATE PROCEDURE PRAWA_SPRAWY (PRAWO INTEGER, LOGIN VARCHAR(31))
RETURNS (ID_SPRAWY INTEGER)
AS
BEGIN
    FOR SELECT p.ID_SPRAWY FROM PRAWA_SPRAWY_OS p
        WHERE upper(p.OSOBA) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT p.ID_SPRAWY FROM PRAWA_SPRAWY_GR p JOIN GRUPY_OSOBY g ON g.GRUPA = p.GRUPA
        WHERE upper(g.SYMBOL) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT ID FROM SPRAWY WHERE EXISTS (SELECT 1 FROM PRACOWNICY WHERE upper(SYMBOL) = upper(:LOGIN)
            AND (PR_ADMIN > 0 OR PR_SPRAWY_ADMIN > 0))
        INTO :ID_SPRAWY
    DO
        SUSPEND;
END^

CREATE PROCEDURE PRAWA_TERMINY (PRAWO INTEGER, LOGIN VARCHAR(31))
RETURNS (ID_TERMINU INTEGER)
AS
BEGIN
    FOR SELECT p.ID_TERMINU FROM PRAWA_TERMINY_OS p
        WHERE upper(p.OSOBA) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT p.ID_TERMINU FROM PRAWA_TERMINY_GR p JOIN GRUPY_OSOBY g ON g.GRUPA = p.GRUPA
        WHERE upper(g.SYMBOL) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT ID FROM TERMINY WHERE EXISTS (SELECT 1 FROM PRACOWNICY WHERE upper(SYMBOL) = upper(:LOGIN)
            AND (PR_ADMIN > 0 OR PR_KALENDARZ_ADMIN > 0))
        INTO :ID_TERMINU
    DO
        SUSPEND;
END^

CREATE PROCEDURE PRAWA_ZADANIA (PRAWO INTEGER, LOGIN VARCHAR(31))
RETURNS (ID_ZADANIA INTEGER)
AS
BEGIN
    FOR SELECT p.ID_ZADANIA FROM PRAWA_ZADANIA_OS p
        WHERE upper(p.OSOBA) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT p.ID_ZADANIA FROM PRAWA_ZADANIA_GR p JOIN GRUPY_OSOBY g ON g.GRUPA = p.GRUPA
        WHERE upper(g.SYMBOL) = upper(:LOGIN) AND p.PRAWO >= :PRAWO
        UNION
        SELECT ID FROM ZADANIA WHERE EXISTS (SELECT 1 FROM PRACOWNICY WHERE upper(SYMBOL) = upper(:LOGIN)
            AND (PR_ADMIN > 0 OR PR_ZADANIA_ADMIN > 0))
        INTO :ID_ZADANIA
    DO
        SUSPEND;
END^

SET TERM ; ^

/* ===================================================================== */
/* Uprawnienia: aplikacja łączy się jako użytkownik = login, więc każdy  */
/* użytkownik potrzebuje praw do tabel, procedur i generatorów (FB3).    */
/* Blok nadaje je wszystkim obiektom użytkownika istniejącym w bazie.    */
/* ===================================================================== */

/* nowa migawka transakcji isql, żeby blok widział utworzone wyżej obiekty */
COMMIT;

SET TERM ^ ;
EXECUTE BLOCK
AS
DECLARE VARIABLE NAZWA VARCHAR(63);
BEGIN
    FOR SELECT trim(RDB$RELATION_NAME) FROM RDB$RELATIONS
        WHERE coalesce(RDB$SYSTEM_FLAG, 0) = 0 INTO :NAZWA
    DO EXECUTE STATEMENT 'GRANT ALL ON ' || NAZWA || ' TO PUBLIC';
    FOR SELECT trim(RDB$PROCEDURE_NAME) FROM RDB$PROCEDURES
        WHERE coalesce(RDB$SYSTEM_FLAG, 0) = 0 INTO :NAZWA
    DO EXECUTE STATEMENT 'GRANT EXECUTE ON PROCEDURE ' || NAZWA || ' TO PUBLIC';
    FOR SELECT trim(RDB$GENERATOR_NAME) FROM RDB$GENERATORS
        WHERE coalesce(RDB$SYSTEM_FLAG, 0) = 0 INTO :NAZWA
    DO EXECUTE STATEMENT 'GRANT USAGE ON SEQUENCE ' || NAZWA || ' TO PUBLIC';
END^
SET TERM ; ^

/* ===================================================================== */
/* Dane stałe                                                            */
/* ===================================================================== */

INSERT INTO FAKTURY_USTAWIENIA (ZATWIERDZANIE_CZYNNOSCI, EDYC_OS_WPR_SPR) VALUES (0, 0);
INSERT INTO USTAWIENIA (UKRYJ_NIEAKTYWNYCH_W_SZUKAJU, WERSJA, NR_KP_WEB) VALUES (0, '1.0', 1);

INSERT INTO KANCELARIE (ID, NAZWA) VALUES (1, 'Kancelaria');

INSERT INTO WALUTY (SYMBOL, NAZWA, DOMYSLNA) VALUES ('PLN', _UTF8 'złoty polski', 1);
INSERT INTO WALUTY (SYMBOL, NAZWA, DOMYSLNA) VALUES ('EUR', 'euro', 0);
INSERT INTO WALUTY (SYMBOL, NAZWA, DOMYSLNA) VALUES ('USD', _UTF8 'dolar amerykański', 0);

INSERT INTO VAT (WARTOSC, VAT) VALUES (23, '23%');
INSERT INTO VAT (WARTOSC, VAT) VALUES (8, '8%');
INSERT INTO VAT (WARTOSC, VAT) VALUES (5, '5%');
INSERT INTO VAT (WARTOSC, VAT) VALUES (0, '0%');

INSERT INTO SZABLONY_FAK (NAZWA, DOMYSLNY) VALUES ('Standardowy', 1);

/* KOLOR: liczba całkowita koloru (RGB) */
INSERT INTO KATEGORIE_KLIENTOW (NAZWA, KOLOR, SAD) VALUES ('Klient', 0, 0);
INSERT INTO KATEGORIE_KLIENTOW (NAZWA, KOLOR, SAD) VALUES (_UTF8 'Sąd', 8421504, 1);

INSERT INTO KATEGORIE_SPRAW (NAZWA, KOLOR, DOMYSLNA, AKTYWNY) VALUES (_UTF8 'Ogólna', 0, 1, 1);
INSERT INTO KATEGORIE_SPRAW (NAZWA, TYP, KOLOR, DOMYSLNA, AKTYWNY) VALUES (_UTF8 'Sądowa', 1, 255, 0, 1);

INSERT INTO KATEGORIE_CZYNNOSCI (NAZWA, KOLOR, POCZTA, DOMYSLNA) VALUES ('Spotkanie', 32768, 0, 1);
INSERT INTO KATEGORIE_CZYNNOSCI (NAZWA, KOLOR, POCZTA, DOMYSLNA) VALUES ('Rozprawa', 255, 0, 0);
INSERT INTO KATEGORIE_CZYNNOSCI (NAZWA, KOLOR, POCZTA, DOMYSLNA) VALUES ('Telefon', 16711680, 0, 0);
INSERT INTO KATEGORIE_CZYNNOSCI (NAZWA, KOLOR, POCZTA, DOMYSLNA) VALUES (_UTF8 'Korespondencja przychodząca', 8388736, 1, 0);
INSERT INTO KATEGORIE_CZYNNOSCI (NAZWA, KOLOR, POCZTA, DOMYSLNA) VALUES (_UTF8 'Korespondencja wychodząca', 32896, 1, 0);
INSERT INTO KATEGORIE_CZYNNOSCI (NAZWA, KOLOR, POCZTA, DOMYSLNA) VALUES ('Inne', 0, 0, 0);

INSERT INTO RODZAJE_DOKUMENTOW (NAZWA, KOLOR, DOMYSLNY, WINDYKACJA, AKTYWNY) VALUES ('Pismo', 0, 1, 0, 1);
INSERT INTO RODZAJE_DOKUMENTOW (NAZWA, KOLOR, DOMYSLNY, WINDYKACJA, AKTYWNY) VALUES ('Umowa', 32768, 0, 0, 1);
INSERT INTO RODZAJE_DOKUMENTOW (NAZWA, KOLOR, DOMYSLNY, WINDYKACJA, AKTYWNY) VALUES ('Korespondencja', 8388736, 0, 1, 1);
INSERT INTO RODZAJE_DOKUMENTOW (NAZWA, KOLOR, DOMYSLNY, WINDYKACJA, AKTYWNY) VALUES ('Inny', 8421504, 0, 0, 1);

INSERT INTO RODZAJE_KOSZTOW (NAZWA, KOLOR, DOMYSLNY, AKTYWNY) VALUES (_UTF8 'Opłata sądowa', 255, 1, 1);
INSERT INTO RODZAJE_KOSZTOW (NAZWA, KOLOR, DOMYSLNY, AKTYWNY) VALUES ('Dojazd', 32768, 0, 1);
INSERT INTO RODZAJE_KOSZTOW (NAZWA, KOLOR, DOMYSLNY, AKTYWNY) VALUES ('Poczta', 16711680, 0, 1);
INSERT INTO RODZAJE_KOSZTOW (NAZWA, KOLOR, DOMYSLNY, AKTYWNY) VALUES ('Inny', 0, 0, 1);

/* Klient i sprawa "nieprzypisane" (biblioteka, dokumenty bez sprawy) */
INSERT INTO FIRMY (ID, NAZWA, NAZWA_PELNA, KATEGORIA, FIRMA_OBS, ADRES_KOR, AKTYWNY)
VALUES (gen_id(GEN_FIRMY, 1), '!@nieprzypisany@!', '!@nieprzypisany@!', 'Klient', 1, 0, 1);

INSERT INTO SPRAWY (ID, ID_FIRMY, NAZWA, KATEGORIA, ZAKONCZONA, ROZLICZ_OSTAT, NUMER_PORZADKOWY)
SELECT gen_id(GEN_SPRAWY, 1), f.ID, '!@nieprzypisany@!', _UTF8 'Ogólna', 0, 0, ''
FROM FIRMY f WHERE f.NAZWA = '!@nieprzypisany@!';

COMMIT;
