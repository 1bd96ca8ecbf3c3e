/*
 * Stand-in for KP's native DMS client KPDMSClient.dll (outside code that cannot be had here).
 *
 * WSModule's DmsSynchronizerAccess imports the client by ordinal; Mono maps the DLL name and each
 * ordinal to this library (libKPDMSClient.so) with the dllmap in WSModule.dll.config, which the build of
 * WSModule writes beside WSModule.dll together with this library (gcc, Firebird's C client):
 *   #1 dmsLogin, #2 dmsLogout, #3 dmsCreateDocument, #4 dmsGetDocumentOperations,
 *   #5 dmsInvokeDocumentOperation, #6 dmsWrite, #8 dmsRead, #9 dmsServerSearch,
 *   #14 dmsServerNotificationsSend.
 * It does the DMS server's work itself, with no canned answers:
 *   - on the same Firebird database as KP (the path dmsLogin receives, "server:file-or-alias"),
 *     attached with the user's own login and password; a token names that attachment;
 *   - documents and their versions are rows of DOKUMENTY and DOKUMENTY_WERSJE (HEAD, STAN as
 *     WSModule.Enums.DmsDocumentStatus: 0 current, 1 edited, 2 final, 4 historical, 8 edited outside,
 *     16 cancelled); each DmsOperation changes those rows; the operations allowed depend on the state;
 *   - version content is a file per version in a folder: the environment variable KPDMS_KATALOG,
 *     or without it $TMPDIR/kpdms (else /tmp/kpdms), with a subfolder per database;
 *   - full-text search writes the hits (name, remarks, version descriptions, file content) to
 *     DMS_WYSZUKIWANIE for the current user; notifications are rows of DMS_POWIADOMIENIA.
 * Return codes are DmsReturnType (ELDETEC.KPWeb.WSModule.Adapters). Strings arrive from Mono as UTF-8;
 * the length arguments are the managed character counts, so the library reads up to the terminating zero.
 */
#include <ibase.h>
#include <ctype.h>
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

enum {
    DMS_OK, DMS_GENERIC_ERROR, DMS_FILE_ALREADY_LOCKED, DMS_INVALID_ID, DMS_NET_ERROR,
    DMS_FILE_ALREADY_EXISTS, DMS_UNKNOWN_FILE_OPERATION, DMS_FILE_OPERATION_FAILED,
    DMS_FILE_OPERATION_FAILED_NO_PERMISSION, DMS_INVALID_TOKEN, DMS_INVALID_DATABASE, DMS_JAVA_SERVICE_ERROR
};

/* WSModule.Enums.DmsOperation */
enum {
    OP_NOWA_WERSJA = 1, OP_NOWA_WERSJA_POZA = 2, OP_FINALNA = 3, OP_COFNIJ_FINALNA = 4, OP_ANULUJ_EDYCJE = 5,
    OP_ZAKONCZ_EDYCJE = 6, OP_USUN = 7, OP_PRZYWROC = 8, OP_USUN_CALKOWICIE = 9, OP_Z_HISTORYCZNEJ = 10
};

/* WSModule.Enums.DmsDocumentStatus */
enum { ST_BIEZACA = 0, ST_EDYTOWANA = 1, ST_FINALNA = 2, ST_HISTORYCZNA = 4, ST_EDYTOWANA_POZA = 8, ST_ANULOWANA = 16 };

#define MAX_SESJI 256

typedef struct {
    int token;
    isc_db_handle baza;
    char login[64];
    char katalog[4096];
} Sesja;

static Sesja sesje[MAX_SESJI];
static int nastepnyToken = 1;
static pthread_mutex_t blokada = PTHREAD_MUTEX_INITIALIZER;
static int operacje[16];

/* ------------------------------------------------------------------ */
/* SQL: parametry, kursor                                              */
/* ------------------------------------------------------------------ */

typedef struct {
    char typ;          /* 'i' int, 's' tekst, 'n' NULL */
    int i;
    const char *s;
} Param;

static Param P_I(int i) { Param p = {'i', i, NULL}; return p; }
static Param P_S(const char *s) { Param p = {'s', 0, s}; return p; }
static Param P_N(void) { Param p = {'n', 0, NULL}; return p; }

typedef struct {
    isc_stmt_handle st;
    XSQLDA *wy;
    int czySelect;
} Kursor;

typedef struct {
    Sesja *s;
    isc_tr_handle tr;
    ISC_STATUS status[ISC_STATUS_LENGTH];
    ISC_STATUS blad;    /* pierwszy kod błędu Firebirda (0 = brak) */
} Praca;

static void zapiszBlad(Praca *p)
{
    if (p->blad == 0)
        p->blad = p->status[1];
    char tekst[512];
    const ISC_STATUS *wsk = p->status;
    fprintf(stderr, "KPDMSClient (stand-in):");
    while (fb_interpret(tekst, sizeof tekst, &wsk))
        fprintf(stderr, " %s;", tekst);
    fprintf(stderr, "\n");
}

static void zamknij(Kursor *k)
{
    ISC_STATUS st[ISC_STATUS_LENGTH];
    if (k->st)
        isc_dsql_free_statement(st, &k->st, DSQL_drop);
    k->st = 0;
    if (k->wy) {
        for (int i = 0; i < k->wy->sqld; i++) {
            free(k->wy->sqlvar[i].sqldata);
            free(k->wy->sqlvar[i].sqlind);
        }
        free(k->wy);
    }
    k->wy = NULL;
}

/* Przygotowuje i wykonuje polecenie z parametrami; dla select zostawia otwarty kursor. 0 = błąd. */
static int otworz(Praca *p, Kursor *k, const char *sql, int np, const Param *par)
{
    memset(k, 0, sizeof *k);
    if (p->blad)
        return 0;
    if (isc_dsql_allocate_statement(p->status, &p->s->baza, &k->st)) {
        zapiszBlad(p);
        return 0;
    }
    k->wy = (XSQLDA *)calloc(1, XSQLDA_LENGTH(1));
    k->wy->version = SQLDA_VERSION1;
    k->wy->sqln = 1;
    if (isc_dsql_prepare(p->status, &p->tr, &k->st, 0, sql, SQL_DIALECT_V6, k->wy)) {
        zapiszBlad(p);
        zamknij(k);
        return 0;
    }
    if (k->wy->sqld > k->wy->sqln) {
        int n = k->wy->sqld;
        free(k->wy);
        k->wy = (XSQLDA *)calloc(1, XSQLDA_LENGTH(n));
        k->wy->version = SQLDA_VERSION1;
        k->wy->sqln = n;
        isc_dsql_describe(p->status, &k->st, SQL_DIALECT_V6, k->wy);
    }
    for (int i = 0; i < k->wy->sqld; i++) {
        XSQLVAR *v = &k->wy->sqlvar[i];
        int typ = v->sqltype & ~1;
        int dl = v->sqllen;
        if (typ == SQL_VARYING)
            dl += 2;
        v->sqldata = (char *)calloc(1, dl + 1);
        v->sqlind = (short *)calloc(1, sizeof(short));
        v->sqltype = typ | 1;
    }

    XSQLDA *we = NULL;
    short *wskazniki = NULL;
    if (np > 0) {
        we = (XSQLDA *)calloc(1, XSQLDA_LENGTH(np));
        we->version = SQLDA_VERSION1;
        we->sqln = we->sqld = np;
        wskazniki = (short *)calloc(np, sizeof(short));
        for (int i = 0; i < np; i++) {
            XSQLVAR *v = &we->sqlvar[i];
            v->sqlind = &wskazniki[i];
            if (par[i].typ == 'i') {
                v->sqltype = SQL_LONG + 1;
                v->sqllen = sizeof(int);
                v->sqldata = (char *)&par[i].i;
            } else if (par[i].typ == 's' && par[i].s != NULL) {
                v->sqltype = SQL_TEXT + 1;
                v->sqlsubtype = 4; /* UTF8, zestaw znaków połączenia */
                v->sqllen = (short)strlen(par[i].s);
                v->sqldata = (char *)par[i].s;
            } else {
                v->sqltype = SQL_LONG + 1;
                v->sqllen = sizeof(int);
                v->sqldata = (char *)&par[i].i;
                wskazniki[i] = -1;
            }
        }
    }

    char info[] = {isc_info_sql_stmt_type};
    char wynik[16];
    int typPolecenia = 0;
    if (!isc_dsql_sql_info(p->status, &k->st, sizeof info, info, sizeof wynik, wynik) && wynik[0] == isc_info_sql_stmt_type) {
        short dl = (short)isc_vax_integer(wynik + 1, 2);
        typPolecenia = (int)isc_vax_integer(wynik + 3, dl);
    }
    k->czySelect = typPolecenia == isc_info_sql_stmt_select;

    ISC_STATUS r;
    if (k->czySelect)
        r = isc_dsql_execute(p->status, &p->tr, &k->st, SQL_DIALECT_V6, we);
    else
        r = isc_dsql_execute2(p->status, &p->tr, &k->st, SQL_DIALECT_V6, we, k->wy->sqld > 0 ? k->wy : NULL);
    free(we);
    free(wskazniki);
    if (r) {
        zapiszBlad(p);
        zamknij(k);
        return 0;
    }
    return 1;
}

/* 1 = wiersz, 0 = koniec albo błąd */
static int nastepny(Praca *p, Kursor *k)
{
    if (!k->st || !k->czySelect)
        return 0;
    ISC_STATUS r = isc_dsql_fetch(p->status, &k->st, SQL_DIALECT_V6, k->wy);
    if (r == 100)
        return 0;
    if (r) {
        zapiszBlad(p);
        return 0;
    }
    return 1;
}

static int czyNull(Kursor *k, int i)
{
    return *k->wy->sqlvar[i].sqlind < 0;
}

static long long kolInt(Kursor *k, int i)
{
    XSQLVAR *v = &k->wy->sqlvar[i];
    if (*v->sqlind < 0)
        return 0;
    switch (v->sqltype & ~1) {
    case SQL_SHORT: return *(short *)v->sqldata;
    case SQL_LONG: return *(ISC_LONG *)v->sqldata;
    case SQL_INT64: return *(ISC_INT64 *)v->sqldata;
    default: return 0;
    }
}

static const char *kolTekst(Kursor *k, int i, char *bufor, size_t rozmiar)
{
    XSQLVAR *v = &k->wy->sqlvar[i];
    bufor[0] = 0;
    if (*v->sqlind < 0)
        return bufor;
    int typ = v->sqltype & ~1;
    size_t dl;
    const char *dane;
    if (typ == SQL_VARYING) {
        dl = *(unsigned short *)v->sqldata;
        dane = v->sqldata + 2;
    } else if (typ == SQL_TEXT) {
        dl = v->sqllen;
        dane = v->sqldata;
        while (dl > 0 && dane[dl - 1] == ' ')
            dl--;
    } else {
        snprintf(bufor, rozmiar, "%lld", kolInt(k, i));
        return bufor;
    }
    if (dl >= rozmiar)
        dl = rozmiar - 1;
    memcpy(bufor, dane, dl);
    bufor[dl] = 0;
    return bufor;
}

static int wykonaj(Praca *p, const char *sql, int np, const Param *par)
{
    Kursor k;
    int ok = otworz(p, &k, sql, np, par);
    zamknij(&k);
    return ok;
}

/* Pierwsza kolumna pierwszego wiersza jako liczba; brakWiersza gdy nie ma wiersza. */
static long long skalar(Praca *p, const char *sql, int np, const Param *par, long long brakWiersza)
{
    Kursor k;
    long long w = brakWiersza;
    if (otworz(p, &k, sql, np, par) && nastepny(p, &k))
        w = czyNull(&k, 0) ? brakWiersza : kolInt(&k, 0);
    zamknij(&k);
    return w;
}

/* ------------------------------------------------------------------ */
/* Sesje, transakcje, pliki                                            */
/* ------------------------------------------------------------------ */

static Sesja *sesja(int token)
{
    if (token <= 0)
        return NULL;
    for (int i = 0; i < MAX_SESJI; i++)
        if (sesje[i].token == token)
            return &sesje[i];
    return NULL;
}

static int zacznij(Praca *p, Sesja *s)
{
    static char tpb[] = {isc_tpb_version3, isc_tpb_write, isc_tpb_read_committed, isc_tpb_rec_version, isc_tpb_nowait};
    memset(p, 0, sizeof *p);
    p->s = s;
    if (isc_start_transaction(p->status, &p->tr, 1, &s->baza, (unsigned short)sizeof tpb, tpb)) {
        zapiszBlad(p);
        return 0;
    }
    return 1;
}

/* Zatwierdza albo wycofuje; zwraca kod DMS odpowiadający błędowi (DMS_OK bez błędu). */
static int zakoncz(Praca *p)
{
    if (!p->blad) {
        if (isc_commit_transaction(p->status, &p->tr))
            zapiszBlad(p);
        else
            return DMS_OK;
    }
    ISC_STATUS st[ISC_STATUS_LENGTH];
    if (p->tr)
        isc_rollback_transaction(st, &p->tr);
    switch (p->blad) {
    case isc_lock_conflict:
    case isc_update_conflict:
    case isc_deadlock:
        return DMS_FILE_ALREADY_LOCKED;
    case isc_network_error:
        return DMS_NET_ERROR;
    default:
        return DMS_GENERIC_ERROR;
    }
}

static void sciezkaPliku(Sesja *s, int idWersji, char *bufor, size_t rozmiar)
{
    snprintf(bufor, rozmiar, "%s/%d", s->katalog, idWersji);
}

static int utworzKatalogi(const char *sciezka)
{
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s", sciezka);
    for (char *c = tmp + 1; *c; c++) {
        if (*c == '/') {
            *c = 0;
            if (mkdir(tmp, 0700) && errno != EEXIST)
                return 0;
            *c = '/';
        }
    }
    return !mkdir(tmp, 0700) || errno == EEXIST;
}

static int kopiujPlik(const char *z, const char *do_)
{
    FILE *we = fopen(z, "rb");
    if (!we)
        return 0;
    FILE *wy = fopen(do_, "wb");
    if (!wy) {
        fclose(we);
        return 0;
    }
    char bufor[65536];
    size_t n;
    int ok = 1;
    while ((n = fread(bufor, 1, sizeof bufor, we)) > 0)
        if (fwrite(bufor, 1, n, wy) != n)
            ok = 0;
    if (ferror(we))
        ok = 0;
    fclose(we);
    if (fclose(wy))
        ok = 0;
    return ok;
}

static int istniejePlik(const char *sciezka)
{
    struct stat st;
    return stat(sciezka, &st) == 0;
}

/* Czy plik zawiera frazę (bez względu na wielkość liter ASCII). */
static int plikZawiera(const char *sciezka, const char *fraza)
{
    size_t df = strlen(fraza);
    if (df == 0)
        return 0;
    FILE *f = fopen(sciezka, "rb");
    if (!f)
        return 0;
    fseek(f, 0, SEEK_END);
    long dl = ftell(f);
    fseek(f, 0, SEEK_SET);
    int znaleziono = 0;
    if (dl > 0) {
        char *dane = (char *)malloc((size_t)dl);
        if (dane && fread(dane, 1, (size_t)dl, f) == (size_t)dl) {
            for (long i = 0; !znaleziono && i + (long)df <= dl; i++) {
                size_t j = 0;
                while (j < df && tolower((unsigned char)dane[i + j]) == tolower((unsigned char)fraza[j]))
                    j++;
                znaleziono = j == df;
            }
        }
        free(dane);
    }
    fclose(f);
    return znaleziono;
}

/* ------------------------------------------------------------------ */
/* Stan wersji i dozwolone operacje                                    */
/* ------------------------------------------------------------------ */

typedef struct {
    int id, idDokumentu, head, stan, wersja, usuniety, dokumentEdytowany;
    char tworca[64];
} Wersja;

/* 1 = wczytana, 0 = nie ma takiej wersji (albo błąd w p->blad) */
static int wczytajWersje(Praca *p, int idWersji, Wersja *w)
{
    Kursor k;
    int jest = 0;
    Param par[] = {P_I(idWersji)};
    memset(w, 0, sizeof *w);
    if (otworz(p, &k,
               "select dw.ID, dw.ID_DOKUMENTU, dw.HEAD, dw.STAN, coalesce(dw.WERSJA, 0), d.USUNIETY, "
               "(select count(*) from DOKUMENTY_WERSJE e where e.ID_DOKUMENTU = dw.ID_DOKUMENTU and e.STAN in (1, 8)), "
               "coalesce(dw.OS_TWORZACA, '') "
               "from DOKUMENTY_WERSJE dw join DOKUMENTY d on d.ID = dw.ID_DOKUMENTU where dw.ID = ?",
               1, par) && nastepny(p, &k)) {
        w->id = (int)kolInt(&k, 0);
        w->idDokumentu = (int)kolInt(&k, 1);
        w->head = (int)kolInt(&k, 2);
        w->stan = (int)kolInt(&k, 3);
        w->wersja = (int)kolInt(&k, 4);
        w->usuniety = (int)kolInt(&k, 5);
        w->dokumentEdytowany = kolInt(&k, 6) > 0;
        kolTekst(&k, 7, w->tworca, sizeof w->tworca);
        jest = 1;
    }
    zamknij(&k);
    return jest;
}

/* Wersja id w osobnej transakcji tylko do odczytu (wołane pod blokadą); kod DmsReturnType */
static int odczytajWersje(int token, int id, Sesja **s, Wersja *w)
{
    Praca p;
    *s = sesja(token);
    if (!*s)
        return DMS_INVALID_TOKEN;
    if (!zacznij(&p, *s))
        return DMS_GENERIC_ERROR;
    int jest = wczytajWersje(&p, id, w);
    int kod = zakoncz(&p);
    return kod == DMS_OK && !jest ? DMS_INVALID_ID : kod;
}

static int czyEdytujeKtosInny(const Wersja *w, const char *uzytkownik)
{
    return (w->stan == ST_EDYTOWANA || w->stan == ST_EDYTOWANA_POZA) && w->tworca[0] && strcasecmp(w->tworca, uzytkownik) != 0;
}

/* Operacje dozwolone dla stanu wersji (bez sprawdzania, kto edytuje). */
static int dozwolone(const Wersja *w, int *wynik)
{
    int n = 0;
    if (w->usuniety) {
        wynik[n++] = OP_PRZYWROC;
        wynik[n++] = OP_USUN_CALKOWICIE;
    } else if (w->head && (w->stan == ST_EDYTOWANA || w->stan == ST_EDYTOWANA_POZA)) {
        wynik[n++] = OP_ANULUJ_EDYCJE;
        wynik[n++] = OP_ZAKONCZ_EDYCJE;
    } else if (w->head && w->stan == ST_BIEZACA) {
        wynik[n++] = OP_NOWA_WERSJA;
        wynik[n++] = OP_NOWA_WERSJA_POZA;
        wynik[n++] = OP_FINALNA;
        wynik[n++] = OP_USUN;
    } else if (w->head && w->stan == ST_FINALNA) {
        wynik[n++] = OP_COFNIJ_FINALNA;
        wynik[n++] = OP_USUN;
    } else if (!w->head && w->stan == ST_HISTORYCZNA && !w->dokumentEdytowany) {
        wynik[n++] = OP_Z_HISTORYCZNEJ;
    }
    return n;
}

/* Nowa wersja (bieżąca, edytowana) jako kopia wersji źródłowej; zwraca jej id albo 0. */
static int nowaWersja(Praca *p, const Wersja *zrodlo, int stan, const char *uzytkownik)
{
    int id = (int)skalar(p, "select gen_id(GEN_DOKUMENTY_WERSJE, 1) from rdb$database", 0, NULL, 0);
    Param par[] = {P_I(id), P_I(zrodlo->idDokumentu), P_I(stan), P_S(uzytkownik), P_I(zrodlo->id)};
    wykonaj(p,
            "insert into DOKUMENTY_WERSJE (ID, ID_DOKUMENTU, HEAD, WERSJA, STAN, NAZWA, OPIS, LINK, OS_TWORZACA, LICZNIK_ZMIAN, DATA_MODYFIKACJI) "
            "select ?, z.ID_DOKUMENTU, 0, (select coalesce(max(WERSJA), 0) + 1 from DOKUMENTY_WERSJE m where m.ID_DOKUMENTU = ?), "
            "?, z.NAZWA, z.OPIS, z.LINK, ?, 0, current_timestamp from DOKUMENTY_WERSJE z where z.ID = ?",
            5, par);
    Param par2[] = {P_I(id), P_I(zrodlo->idDokumentu)};
    wykonaj(p, "update DOKUMENTY_WERSJE set HEAD = iif(ID = ?, 1, 0) where ID_DOKUMENTU = ?", 2, par2);
    if (p->blad)
        return 0;
    char z[4200], d[4200];
    sciezkaPliku(p->s, zrodlo->id, z, sizeof z);
    sciezkaPliku(p->s, id, d, sizeof d);
    if (!istniejePlik(z))
        remove(d);
    else if (!kopiujPlik(z, d))
        return -1;
    return id;
}

/* ------------------------------------------------------------------ */
/* Punkty wejścia                                                      */
/* ------------------------------------------------------------------ */

int dmsLogin(const char *login, int loginLen, const char *password, int passwordLen, const char *kpDbPath, int kpDbPathLen, int *token)
{
    (void)loginLen; (void)passwordLen; (void)kpDbPathLen;
    *token = -1;
    if (!login || !password || !kpDbPath || !*kpDbPath)
        return DMS_INVALID_DATABASE;

    char dpb[1024];
    int n = 0;
    dpb[n++] = isc_dpb_version1;
    const char *wartosci[] = {login, password, "UTF8"};
    const char kody[] = {isc_dpb_user_name, isc_dpb_password, isc_dpb_lc_ctype};
    for (int i = 0; i < 3; i++) {
        size_t dl = strlen(wartosci[i]);
        if (dl > 255 || n + 2 + (int)dl > (int)sizeof dpb)
            return DMS_GENERIC_ERROR;
        dpb[n++] = kody[i];
        dpb[n++] = (char)dl;
        memcpy(dpb + n, wartosci[i], dl);
        n += (int)dl;
    }

    ISC_STATUS status[ISC_STATUS_LENGTH];
    isc_db_handle baza = 0;
    if (isc_attach_database(status, 0, kpDbPath, &baza, (short)n, dpb)) {
        Praca p = {0};
        memcpy(p.status, status, sizeof status);
        zapiszBlad(&p);
        if (status[1] == isc_network_error)
            return DMS_NET_ERROR;
        if (status[1] == isc_login)
            return DMS_FILE_OPERATION_FAILED_NO_PERMISSION;
        return DMS_INVALID_DATABASE;
    }

    pthread_mutex_lock(&blokada);
    Sesja *s = NULL;
    for (int i = 0; i < MAX_SESJI && !s; i++)
        if (sesje[i].token == 0)
            s = &sesje[i];
    if (!s) {
        pthread_mutex_unlock(&blokada);
        isc_detach_database(status, &baza);
        return DMS_GENERIC_ERROR;
    }
    memset(s, 0, sizeof *s);
    s->token = nastepnyToken++;
    s->baza = baza;
    snprintf(s->login, sizeof s->login, "%s", login);

    const char *katalog = getenv("KPDMS_KATALOG");
    char domyslny[4096];
    if (!katalog || !*katalog) {
        const char *tmp = getenv("TMPDIR");
        snprintf(domyslny, sizeof domyslny, "%s/kpdms", tmp && *tmp ? tmp : "/tmp");
        katalog = domyslny;
    }
    char podkatalog[1024];
    snprintf(podkatalog, sizeof podkatalog, "%s", kpDbPath);
    for (char *c = podkatalog; *c; c++)
        if (!isalnum((unsigned char)*c) && *c != '.' && *c != '-')
            *c = '_';
    snprintf(s->katalog, sizeof s->katalog, "%.3000s/%.1000s", katalog, podkatalog);
    int ok = utworzKatalogi(s->katalog);
    *token = s->token;
    pthread_mutex_unlock(&blokada);
    return ok ? DMS_OK : DMS_GENERIC_ERROR;
}

int dmsLogout(int token)
{
    pthread_mutex_lock(&blokada);
    Sesja *s = sesja(token);
    if (!s) {
        pthread_mutex_unlock(&blokada);
        return DMS_INVALID_TOKEN;
    }
    ISC_STATUS status[ISC_STATUS_LENGTH];
    isc_detach_database(status, &s->baza);
    memset(s, 0, sizeof *s);
    pthread_mutex_unlock(&blokada);
    return DMS_OK;
}

/* data jak TDateTime (dni od 1899-12-30); -700000 = brak daty */
static Param dataParam(int dni)
{
    return dni == -700000 ? P_N() : P_I(dni);
}

static Param tekstLubNull(const char *t)
{
    return t && *t ? P_S(t) : P_N();
}

int dmsCreateDocument(int token, int matterId,
                      const char *comments, int commentsLen, const char *localization, int localizationLen,
                      const char *kind, int kindLen, const char *fileName, int fileNameLen,
                      const char *user, int userLen, int type, int libraryId, int incomeDate,
                      int vindicationDate1, int vindicationDate2, double vindicationValue,
                      const char *vindicationComments, int vindicationCommentsLen,
                      const char *documentNumber, int documentNumberLen,
                      const char *internalNumber, int internalNumberLen,
                      const char *deleteOperationUser, int deleteOperationUserLen,
                      int deleted, int webAccess, const char *link, int linkLen,
                      const char *versionDescription, int versionDescriptionLen,
                      int *id_in_documents, int *id_in_documents_versions)
{
    (void)commentsLen; (void)localizationLen; (void)kindLen; (void)fileNameLen; (void)userLen;
    (void)vindicationCommentsLen; (void)documentNumberLen; (void)internalNumberLen;
    (void)deleteOperationUserLen; (void)linkLen; (void)versionDescriptionLen;
    *id_in_documents = *id_in_documents_versions = 0;
    pthread_mutex_lock(&blokada);
    Sesja *s = sesja(token);
    if (!s) {
        pthread_mutex_unlock(&blokada);
        return DMS_INVALID_TOKEN;
    }
    Praca p;
    if (!zacznij(&p, s)) {
        pthread_mutex_unlock(&blokada);
        return DMS_GENERIC_ERROR;
    }
    Param sprawa[] = {P_I(matterId)};
    if (skalar(&p, "select count(*) from SPRAWY where ID = ?", 1, sprawa, 0) == 0 && !p.blad) {
        zakoncz(&p);
        pthread_mutex_unlock(&blokada);
        return DMS_INVALID_ID;
    }
    int idDok = (int)skalar(&p, "select gen_id(GEN_DOKUMENTY, 1) from rdb$database", 0, NULL, 0);
    int idWer = (int)skalar(&p, "select gen_id(GEN_DOKUMENTY_WERSJE, 1) from rdb$database", 0, NULL, 0);
    /* webAccess: 0 - udostępniony klientom, 1 - nie (DmsSynchronizerAccess podaje wwwUdost ? 0 : 1) */
    Param dok[] = {
        P_I(idDok), P_I(matterId), P_S(fileName ? fileName : ""), P_S(localization ? localization : ""),
        tekstLubNull(kind), P_I(type), tekstLubNull(internalNumber), tekstLubNull(user), dataParam(incomeDate),
        P_S(comments ? comments : ""), P_S(documentNumber ? documentNumber : ""),
        P_S(vindicationComments ? vindicationComments : ""), dataParam(vindicationDate1), dataParam(vindicationDate2),
        libraryId > 0 ? P_I(libraryId) : P_N(), P_I(webAccess ? 0 : 1), P_I(deleted ? 1 : 0), tekstLubNull(deleteOperationUser)};
    wykonaj(&p,
            "insert into DOKUMENTY (ID, ID_SPRAWY, NAZWA, LOKALIZACJA, RODZAJ, TYP, NUMER_WEWNETRZNY, OS_WPROWADZAJACA, "
            "DATA_WPROWADZENIA, DATA_WPLYWU, UWAGI, NR_DOKUMENTU, UWAGI_WIND, DATA_WIND, DATA_PLAT_WIND, ID_BIBLIOTEKA, "
            "WWW_UDOST, USUNIETY, OS_USUWAJACA) values (?, ?, ?, ?, ?, ?, ?, ?, current_timestamp, "
            "date '1899-12-30' + cast(? as integer), ?, ?, ?, date '1899-12-30' + cast(? as integer), "
            "date '1899-12-30' + cast(? as integer), ?, ?, ?, ?)",
            18, dok);
    if (vindicationValue != 0) {
        char kwota[64];
        snprintf(kwota, sizeof kwota, "%.17g", vindicationValue);
        Param k[] = {P_S(kwota), P_I(idDok)};
        wykonaj(&p, "update DOKUMENTY set KWOTA_WIND = cast(? as double precision) where ID = ?", 2, k);
    }
    Param wer[] = {P_I(idWer), P_I(idDok), P_S(fileName ? fileName : ""), tekstLubNull(versionDescription), tekstLubNull(link), tekstLubNull(user)};
    wykonaj(&p,
            "insert into DOKUMENTY_WERSJE (ID, ID_DOKUMENTU, HEAD, WERSJA, STAN, NAZWA, OPIS, LINK, OS_TWORZACA, LICZNIK_ZMIAN, DATA_MODYFIKACJI) "
            "values (?, ?, 1, 1, 0, ?, ?, ?, ?, 0, current_timestamp)",
            6, wer);
    /* twórca dostaje prawo edycji dokumentu */
    Param prawo[] = {P_I(idDok), P_S(user && *user ? user : s->login)};
    wykonaj(&p, "update or insert into PRAWA_DOKUMENTY_OS (ID_DOKUMENTU, OSOBA, PRAWO) values (?, upper(?), 2)", 2, prawo);
    int kod = zakoncz(&p);
    if (kod == DMS_OK) {
        *id_in_documents = idDok;
        *id_in_documents_versions = idWer;
        /* nowa wersja nie ma treści (plik po bazie utworzonej od nowa pod tą samą ścieżką byłby obcy) */
        char sc[4200];
        sciezkaPliku(s, idWer, sc, sizeof sc);
        remove(sc);
    }
    pthread_mutex_unlock(&blokada);
    return kod;
}

int dmsGetDocumentOperations(int token, int id, const char *user, int usrlen, int **operations, int *operationsCount)
{
    (void)usrlen;
    *operationsCount = 0;
    *operations = operacje;
    pthread_mutex_lock(&blokada);
    Sesja *s;
    Wersja w;
    int kod = odczytajWersje(token, id, &s, &w);
    if (kod == DMS_OK) {
        int wszystkie[16];
        int n = dozwolone(&w, wszystkie);
        for (int i = 0; i < n; i++) {
            int op = wszystkie[i];
            if ((op == OP_ANULUJ_EDYCJE || op == OP_ZAKONCZ_EDYCJE) && czyEdytujeKtosInny(&w, user ? user : ""))
                continue;
            operacje[(*operationsCount)++] = op;
        }
    }
    pthread_mutex_unlock(&blokada);
    return kod;
}

int dmsInvokeDocumentOperation(int token, int id, const char *user, int usrlen, int operation)
{
    (void)usrlen;
    if (operation < OP_NOWA_WERSJA || operation > OP_Z_HISTORYCZNEJ)
        return DMS_UNKNOWN_FILE_OPERATION;
    const char *uzytkownik = user ? user : "";
    pthread_mutex_lock(&blokada);
    Sesja *s = sesja(token);
    if (!s) {
        pthread_mutex_unlock(&blokada);
        return DMS_INVALID_TOKEN;
    }
    Praca p;
    Wersja w;
    if (!zacznij(&p, s)) {
        pthread_mutex_unlock(&blokada);
        return DMS_GENERIC_ERROR;
    }
    int kod = DMS_OK;
    if (!wczytajWersje(&p, id, &w)) {
        kod = p.blad ? DMS_GENERIC_ERROR : DMS_INVALID_ID;
    } else {
        int ops[16], n = dozwolone(&w, ops), wolno = 0;
        for (int i = 0; i < n; i++)
            wolno |= ops[i] == operation;
        if (!wolno)
            kod = DMS_FILE_OPERATION_FAILED;
        else if ((operation == OP_ANULUJ_EDYCJE || operation == OP_ZAKONCZ_EDYCJE) && czyEdytujeKtosInny(&w, uzytkownik))
            kod = DMS_FILE_OPERATION_FAILED_NO_PERMISSION;
    }

    /* wersje dokumentu usuwanego na zawsze (ich pliki znikają po zatwierdzeniu) */
    int *doUsuniecia = NULL, ileDoUsuniecia = 0;
    if (kod == DMS_OK) {
        Param wid[] = {P_I(w.id)};
        Param dok[] = {P_I(w.idDokumentu)};
        switch (operation) {
        case OP_NOWA_WERSJA:
        case OP_Z_HISTORYCZNEJ:
            if (nowaWersja(&p, &w, ST_EDYTOWANA, uzytkownik) < 0)
                kod = DMS_FILE_OPERATION_FAILED;
            break;
        case OP_NOWA_WERSJA_POZA:
            if (nowaWersja(&p, &w, ST_EDYTOWANA_POZA, uzytkownik) < 0)
                kod = DMS_FILE_OPERATION_FAILED;
            break;
        case OP_ZAKONCZ_EDYCJE: {
            Param par[] = {P_I(w.id), P_I(w.idDokumentu), P_I(w.id)};
            wykonaj(&p, "update DOKUMENTY_WERSJE set STAN = iif(ID = ?, 0, 4), DATA_MODYFIKACJI = current_timestamp "
                        "where ID_DOKUMENTU = ? and (STAN <> 16 or ID = ?)", 3, par);
            break;
        }
        case OP_ANULUJ_EDYCJE: {
            wykonaj(&p, "update DOKUMENTY_WERSJE set STAN = 16, HEAD = 0, DATA_MODYFIKACJI = current_timestamp where ID = ?", 1, wid);
            int poprzednia = (int)skalar(&p, "select first 1 ID from DOKUMENTY_WERSJE where ID_DOKUMENTU = ? and STAN <> 16 "
                                             "order by WERSJA desc", 1, dok, 0);
            if (poprzednia > 0) {
                Param par[] = {P_I(poprzednia)};
                wykonaj(&p, "update DOKUMENTY_WERSJE set HEAD = 1 where ID = ?", 1, par);
            } else if (!p.blad) {
                kod = DMS_FILE_OPERATION_FAILED; /* pierwszej wersji nie ma czym zastąpić */
            }
            break;
        }
        case OP_FINALNA:
            wykonaj(&p, "update DOKUMENTY_WERSJE set STAN = 2, DATA_MODYFIKACJI = current_timestamp where ID = ?", 1, wid);
            break;
        case OP_COFNIJ_FINALNA:
            wykonaj(&p, "update DOKUMENTY_WERSJE set STAN = 0, DATA_MODYFIKACJI = current_timestamp where ID = ?", 1, wid);
            break;
        case OP_USUN: {
            Param par[] = {P_S(uzytkownik), P_I(w.idDokumentu)};
            wykonaj(&p, "update DOKUMENTY set USUNIETY = 1, OS_USUWAJACA = upper(?) where ID = ?", 2, par);
            break;
        }
        case OP_PRZYWROC:
            wykonaj(&p, "update DOKUMENTY set USUNIETY = 0, OS_USUWAJACA = null where ID = ?", 1, dok);
            break;
        case OP_USUN_CALKOWICIE: {
            Kursor k;
            if (otworz(&p, &k, "select ID from DOKUMENTY_WERSJE where ID_DOKUMENTU = ?", 1, dok))
                while (nastepny(&p, &k)) {
                    doUsuniecia = (int *)realloc(doUsuniecia, sizeof(int) * (ileDoUsuniecia + 1));
                    doUsuniecia[ileDoUsuniecia++] = (int)kolInt(&k, 0);
                }
            zamknij(&k);
            wykonaj(&p, "delete from DOKUMENTY where ID = ?", 1, dok);
            break;
        }
        }
    }
    int wynik = zakoncz(&p);
    if (kod == DMS_OK)
        kod = wynik;
    if (kod == DMS_OK)
        for (int i = 0; i < ileDoUsuniecia; i++) {
            char sc[4200];
            sciezkaPliku(s, doUsuniecia[i], sc, sizeof sc);
            remove(sc);
        }
    free(doUsuniecia);
    pthread_mutex_unlock(&blokada);
    return kod;
}

int dmsWrite(int token, int id, const char *filePath, int filePathLen)
{
    (void)filePathLen;
    pthread_mutex_lock(&blokada);
    Sesja *s = sesja(token);
    if (!s) {
        pthread_mutex_unlock(&blokada);
        return DMS_INVALID_TOKEN;
    }
    Praca p;
    Wersja w;
    if (!zacznij(&p, s)) {
        pthread_mutex_unlock(&blokada);
        return DMS_GENERIC_ERROR;
    }
    int kod = DMS_OK;
    char sc[4200];
    sciezkaPliku(s, id, sc, sizeof sc);
    if (!wczytajWersje(&p, id, &w))
        kod = p.blad ? DMS_GENERIC_ERROR : DMS_INVALID_ID;
    else if (w.usuniety || !w.head)
        kod = DMS_FILE_OPERATION_FAILED;
    /* treść zapisanej wersji się nie zmienia: pisze się do wersji edytowanej albo do pierwszej, jeszcze pustej */
    else if (w.stan != ST_EDYTOWANA && w.stan != ST_EDYTOWANA_POZA && !(w.stan == ST_BIEZACA && !istniejePlik(sc)))
        kod = DMS_FILE_OPERATION_FAILED;
    else {
        Param par[] = {P_I(id)};
        wykonaj(&p, "update DOKUMENTY_WERSJE set DATA_MODYFIKACJI = current_timestamp where ID = ?", 1, par);
        if (!p.blad && !kopiujPlik(filePath, sc))
            kod = DMS_FILE_OPERATION_FAILED;
    }
    if (kod != DMS_OK)
        p.blad = p.blad ? p.blad : -1;
    int wynik = zakoncz(&p);
    pthread_mutex_unlock(&blokada);
    return kod != DMS_OK ? kod : wynik;
}

int dmsRead(int token, int id, const char *filePath, int filePathLen)
{
    (void)filePathLen;
    pthread_mutex_lock(&blokada);
    Sesja *s;
    Wersja w;
    int kod = odczytajWersje(token, id, &s, &w);
    if (kod == DMS_OK) {
        char sc[4200];
        sciezkaPliku(s, id, sc, sizeof sc);
        if (!istniejePlik(sc) || !kopiujPlik(sc, filePath))
            kod = DMS_FILE_OPERATION_FAILED;
    }
    pthread_mutex_unlock(&blokada);
    return kod;
}

int dmsServerSearch(int token, const char *value, int valueLen)
{
    (void)valueLen;
    const char *fraza = value ? value : "";
    pthread_mutex_lock(&blokada);
    Sesja *s = sesja(token);
    if (!s) {
        pthread_mutex_unlock(&blokada);
        return DMS_INVALID_TOKEN;
    }
    Praca p;
    if (!zacznij(&p, s)) {
        pthread_mutex_unlock(&blokada);
        return DMS_GENERIC_ERROR;
    }
    wykonaj(&p, "delete from DMS_WYSZUKIWANIE where SYMBOL = current_user", 0, NULL);
    if (*fraza) {
        Param par[] = {P_S(fraza), P_S(fraza), P_S(fraza)};
        wykonaj(&p,
                "insert into DMS_WYSZUKIWANIE (SYMBOL, ID_DOKUMENTU) select current_user, d.ID from DOKUMENTY d "
                "where d.NAZWA containing ? or d.UWAGI containing ? or exists (select 1 from DOKUMENTY_WERSJE w "
                "where w.ID_DOKUMENTU = d.ID and w.OPIS containing ?)",
                3, par);
        /* treść bieżących wersji dokumentów, których nie znalazły pola */
        Kursor k;
        int *trafienia = NULL, ile = 0;
        if (otworz(&p, &k, "select w.ID, w.ID_DOKUMENTU from DOKUMENTY_WERSJE w where w.HEAD = 1 and not exists "
                           "(select 1 from DMS_WYSZUKIWANIE x where x.SYMBOL = current_user and x.ID_DOKUMENTU = w.ID_DOKUMENTU)",
                   0, NULL))
            while (nastepny(&p, &k)) {
                char sc[4200];
                sciezkaPliku(s, (int)kolInt(&k, 0), sc, sizeof sc);
                if (plikZawiera(sc, fraza)) {
                    trafienia = (int *)realloc(trafienia, sizeof(int) * (ile + 1));
                    trafienia[ile++] = (int)kolInt(&k, 1);
                }
            }
        zamknij(&k);
        for (int i = 0; i < ile; i++) {
            Param t[] = {P_I(trafienia[i])};
            wykonaj(&p, "insert into DMS_WYSZUKIWANIE (SYMBOL, ID_DOKUMENTU) values (current_user, ?)", 1, t);
        }
        free(trafienia);
    }
    int kod = zakoncz(&p);
    pthread_mutex_unlock(&blokada);
    return kod;
}

int dmsServerNotificationsSend(int token, const char *type, int typeLen, int id)
{
    (void)typeLen;
    pthread_mutex_lock(&blokada);
    Sesja *s = sesja(token);
    if (!s) {
        pthread_mutex_unlock(&blokada);
        return DMS_INVALID_TOKEN;
    }
    Praca p;
    if (!zacznij(&p, s)) {
        pthread_mutex_unlock(&blokada);
        return DMS_GENERIC_ERROR;
    }
    Param par[] = {P_S(type ? type : ""), P_I(id)};
    wykonaj(&p, "insert into DMS_POWIADOMIENIA (ID, TYP, ID_OBIEKTU, SYMBOL, DATA) "
                "values (gen_id(GEN_DMS_POWIADOMIENIA, 1), ?, ?, current_user, current_timestamp)",
            2, par);
    int kod = zakoncz(&p);
    pthread_mutex_unlock(&blokada);
    return kod;
}
