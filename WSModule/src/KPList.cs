/*
 * Holds rows of type T and sorts them by a property named at runtime, which is found on T through
 * reflection. Sort saves that property and the direction in two fields, then hands one of three
 * comparers to the base sort; each comparer reads those fields. String values are compared after
 * stripping punctuation, and NUMER_PORZADKOWY values after reversing their slash-separated parts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using WSModule.ListGenerators.ListRowDeclaration;

namespace WSModule
{
    public class KPList<T> : List<IListRow>, ISorter
    {
        /// <summary>
        /// Property and direction used by the comparers. Sort sets both before each base sort.
        /// </summary>
        private PropertyInfo _pi;
        /// <summary>
        /// Holds 1 for ascending or -1 for descending. The comparers multiply their result by it,
        /// which reverses the order.
        /// </summary>
        private int _kierunek;

        /// <summary>
        /// Usuwa wszystkie znaki niealfanumeryczne z tekstu, aby ułatwić sortowanie
        /// </summary>
        /// <param name="lancuch">tekst do przetworzenia</param>
        /// <returns>Tekst bez znaków niealfanumerycznych</returns>
        protected string popraw(string lancuch)
        {
            if (lancuch == null)
            {
                return lancuch;
            }
            //usuwanie wszystkich znaków niestanowiących liter, cyfr ani białych znaków
            int licznik = 0;
            // The foreach walks the original string while lancuch shrinks, so licznik tracks the
            // position in the shortened copy. For example, with "a-b", the '-' is met when licznik
            // is 1, and removing index 1 gives "ab".
            foreach (var znak in lancuch)
            {
                if (!Char.IsLetterOrDigit(znak) && !Char.IsWhiteSpace(znak))
                {
                    lancuch = lancuch.Remove(licznik, 1);
                }
                else
                {
                    licznik++;
                }
            }
            lancuch = lancuch.Trim();
            return lancuch;
        }

        protected string poprawNumerPorzadkowy(string numer)
        {
            if (numer == null)
            {
                return numer;
            }
            numer = numer.Trim();
            var tablica = numer.Split(new[]{'/'});
            // Values that do not have exactly three parts are compared as they are, after
            // trimming.
            if (tablica.Length != 3)
            {
                return numer;
            }
                
            // Puts the parts in reverse order, so "a/b/c" becomes "cba" and the last part weighs
            // most in the comparison.
            numer = tablica[2] + tablica[1] + tablica[0];
            return numer;
        }


        /// <summary>
        /// Prywatna metoda porównująca kolejność dwóch teksów. Sortuje wyłącznie według pola ustawionego przez metodę Sort.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns>Wynik porównania jak w metodzie CompareTo tekstów</returns>
        private int porownaj(IListRow a, IListRow b)
        {
            return _kierunek*((IComparable) _pi.GetValue(a, null)).CompareTo((IComparable) _pi.GetValue(b, null));
        }

        private int porownajStringi(IListRow a, IListRow b)
        {
            return _kierunek*String.Compare(popraw((string) _pi.GetValue(a, null)), popraw((string) _pi.GetValue(b, null)));
        }

        private int porownajNumeryPorzadkowe(IListRow a, IListRow b)
        {
            return _kierunek*
                   String.Compare(poprawNumerPorzadkowy((string) _pi.GetValue(a, null)),
                       poprawNumerPorzadkowy((string) _pi.GetValue(b, null)));
        }

        public void Sort(string nazwaPolaSortowania, bool rosnaco)
        {
            // An empty name falls back to sorting by NAZWA_FIRMY.
            if (nazwaPolaSortowania.Equals(""))
            {
                nazwaPolaSortowania = "NAZWA_FIRMY";
            }
            _pi = typeof(T).GetProperty(nazwaPolaSortowania);
            if (rosnaco)
            {
                _kierunek = 1;
            }
            else
            {
                _kierunek = -1;
            }
            // If the property is not found, or its type is neither string nor IComparable, no sort
            // runs and the list keeps its order.
            if (_pi != null)
            {
                if (nazwaPolaSortowania.Trim().Equals("NUMER_PORZADKOWY"))
                {
                    base.Sort(porownajNumeryPorzadkowe);
                }
                else
                {
                    if (_pi.PropertyType == typeof(string))
                    {
                        base.Sort(porownajStringi);
                    }
                    else
                    {
                        if (typeof(IComparable).IsAssignableFrom(_pi.PropertyType))
                        {
                            base.Sort(porownaj);
                        }
                    }
                }
            }
        }

        public new T this[int index]
        {
            get { return (T) (object) base[index]; }
        }

        internal void Add(T w)
        {
            // The element must implement both IComparable and IListRow, or the cast throws
            // InvalidCastException.
            base.Add((IListRow) (IComparable) w);
        }
    }
}
