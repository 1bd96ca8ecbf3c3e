/*
 * Abstract base for list rows: it holds an ID, int f/s keys and two names that default to "".
 * Ordering, equality and hashing all use ID alone, so rows with the same ID count as duplicates in
 * sets and sort by ID.
 */
using System;
namespace WSModule.ListGenerators.ListRowDeclaration
{
    public abstract class IListRow : IComparable
    {
        private System.IComparable _ID;
        private int _ID_FIRMY;
        private int _ID_SPRAWY;

        public System.IComparable ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public int ID_FIRMY
        {
            get { return _ID_FIRMY; }
            set { _ID_FIRMY = value; }
        }
        public int ID_SPRAWY
        {
            get { return _ID_SPRAWY; }
            set { _ID_SPRAWY = value; }
        }

        #region NAZWA_SPRAWY
        private string _NAZWA_SPRAWY = "";
        public string NAZWA_SPRAWY
        {
            get { return _NAZWA_SPRAWY; }
            set { _NAZWA_SPRAWY = value; }
        }
        #endregion
        #region NAZWA_FIRMY
        private string _NAZWA_FIRMY = "";
        public string NAZWA_FIRMY
        {
            get { return _NAZWA_FIRMY; }
            set { _NAZWA_FIRMY = value; }
        }
        #endregion

        /// <summary>
        /// Throws if ID is null or if obj is not an IListRow, because Other is then null. Built-in
        /// ID types such as int also throw when Other.ID is of another type.
        /// </summary>
        public int CompareTo(Object obj)
        {
            IListRow Other = obj as IListRow;
            return ID.CompareTo(Other.ID);
        }
        public override bool Equals(Object obj)
        {
            IListRow Other = obj as IListRow;
            return Other != null && ID.Equals(Other.ID);
        }
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        #region Konstruktory
        protected IListRow()
        {
        }
        #endregion
    }
}
