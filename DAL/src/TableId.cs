/*
 * Fixed integer ids of module tables; GeneratorListySpraw reports SPRAWY_TABLE_ID, and
 * DataOstatniejModyfikacji takes such an id to filter the zmiany table.
 */
namespace DAL
{
    /// <summary>Identyfikatory tabel modułów (jak WSModule.Enums.IdTabel).</summary>
    public static class TableId
    {
        public const int KONTAKTY_TABLE_ID = 0;
        public const int SPRAWY_TABLE_ID = 1;
        public const int CZYNNOSCI_TABLE_ID = 2;
        public const int TERMINY_TABLE_ID = 4;
        public const int DOKUMENTY_TABLE_ID = 5;
        public const int KOSZTY_TABLE_ID = 6;
        public const int FINANSE_TABLE_ID = 7;
        public const int ZADANIA_TABLE_ID = 14;
    }
}
