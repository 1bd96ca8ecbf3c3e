using WSModule.InsertModifiers;

namespace WSModule.Enums
{
    /// <summary>
    /// Implicit values are 0, 1 and 2 in declaration order, so reordering changes the stored
    /// numbers.
    /// </summary>
    public enum RodzajCzcionki { wykonane, niewykonane, przeterminowane }

    /// <summary>
    /// Identyfikatory tabel dla odpowiednich modułów.
    /// Patrz view_MODULY, view_REJESTR_MODULOW.
    /// </summary>
    public enum IdTabel
    {
        /// <summary>
        /// Unnumbered members count up from 0, so kon=0 through sad=10. dms and rap_zbi are
        /// numbered explicitly, and zad follows rdk as 14. Inserting a member before sad shifts
        /// every later implicit value.
        /// </summary>
        kon,
        spr,
        czy,
        poc,
        kal,
        dok,
        kos,
        fin,
        bil,
        zak,
        sad,
        dms = 12,
        rap_zbi = 11,
        rdk = 13,
        zad
    }

    /// <summary>
    /// Lista modułów z odnośnikami do procedur walidacji i modyfikacji insertów.
    /// </summary>
    public enum ModuleEnum
    {
        Kontakty,
        Sprawy,
        Czynnosci,
        Terminy,
        Dokumenty,
        Koszty,
        Finanse
    }

    /// <summary>
    /// Rodzaj blokady obiektu
    /// </summary>
    public enum DealLockType
    {
        /// <summary>
        /// Blokada na wersję dokumentu
        /// </summary>
        File,
        /// <summary>
        /// Blokada na stan dokumentu
        /// </summary>
        State,
        /// <summary>
        /// Blokada na zmianę stanu dokumentu
        /// </summary>
        UnchangeState,
        /// <summary>
        /// Blokada na usunięcie wersji dokumentu
        /// </summary>
        Deleted
    }

    /// <summary>
    /// Stan dokumentu
    /// </summary>
    public enum DmsDocumentStatus
    {
        /// <summary>
        /// Aktualna, finalna
        /// </summary>
        BIEZACA = 0,
        /// <summary>
        /// Alias of BIEZACA, both 0. A switch cannot list both, and Enum.ToString for 0 may give
        /// either name.
        /// </summary>
        NORMALNY = BIEZACA,
        /// <summary>
        /// Nowa, edytowana w DMSie
        /// </summary>
        EDYTOWANY = 1,
        /// <summary>
        /// Finalna
        /// </summary>
        FINALNY = 2,
        /// <summary>
        /// Histoyczna
        /// </summary>
        HISTORYCZNY = 4,
        /// <summary>
        /// Nowa, edytowana poza DMSem
        /// </summary>
        EDYTOWANY_POZA = 8,
        /// <summary>
        /// Nonzero states are distinct powers of two, so they can be tested as bits, though the
        /// enum has no [Flags].
        /// </summary>
        ANULOWANY = 16
    }

    /// <summary>
    /// Operacja DMS na wersji dokumentu.
    /// </summary>
    public enum DmsOperation
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps them. 0 is not an operation.
        /// </summary>
        DMS_CREATE_NEW_VERSION = 1,
        DMS_CREATE_NEW_VERSION_CHECKOUT = 2,
        DMS_CREATE_FINAL_VERSION = 3,
        DMS_UNDO_FINAL_VERSION = 4,
        DMS_CANCEL_EDITING = 5,
        DMS_CLOSE_EDITING = 6,
        DMS_DELETE = 7,
        DMS_UNDELETE = 8,
        DMS_PERMANENT_DELETE = 9,
        DMS_ACTUAL_FROM_HISTORICAL = 10,
    }
}
