/*
 * Turns sequences of objects and open DbDataReader results into DataTable instances, and copies
 * sequences into a KPList. For objects, reflection on the first item's runtime type (or T when the
 * sequence is empty) gives one nullable column per public property, and each item becomes one row
 * with DBNull for null values. For readers, the current result set is read to its end. Ordinals
 * the caller lists become bool columns, and DateTime columns become strings formatted with
 * BOKonfiguracja.MaskaDatyICzasu(). The overloads without a table name build one from their
 * caller, taken from the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using BO;

namespace WSModule
{
    public static class MyExtenders
    {
        public static DataTable ToDataTable<T>(this IEnumerable<T> collection, string nazwaTabeli)
        {
            DataTable dtTemp = new DataTable(nazwaTabeli);
            Type nazwaZwracanegoTypu;
            PropertyInfo[] listaPropertiesDlaKlasyObiektow;
            try
            {
                // The sequence is enumerated up to three times (Count, First, then the row loop),
                // so it must yield the same items on each pass.
                if (collection.Count() > 0)
                {
                    T sample = collection.First();
                    // Columns follow the first item's runtime type rather than T. A null first
                    // item makes GetType throw, and that exception is rethrown.
                    nazwaZwracanegoTypu = sample.GetType();
                }

                else
                    nazwaZwracanegoTypu = typeof(T);

            }
            catch (Exception ex)
            {
                throw ex;
            }

            listaPropertiesDlaKlasyObiektow = nazwaZwracanegoTypu.GetProperties();

            foreach (PropertyInfo prop in listaPropertiesDlaKlasyObiektow)
            {
                DataColumn dc;
                if (prop.PropertyType == typeof(Nullable<DateTime>)
                    || prop.PropertyType == typeof(Nullable<int>)
                    || prop.PropertyType == typeof(Nullable<double>)
                    )
                {
                    // The getter of Value returns the underlying type, so a Nullable<int> property
                    // gives an int column.
                    Type nazwaTypuWlasciwosci = prop.PropertyType.GetProperty("Value").GetGetMethod().ReturnType;

                    dc = new DataColumn(prop.Name, nazwaTypuWlasciwosci);
                }

                else
                    dc = new DataColumn(prop.Name, prop.PropertyType);

                // Null property values are stored as DBNull, so every column must accept it.
                dc.AllowDBNull = true;

                dtTemp.Columns.Add(dc);
            }

            foreach (T item in collection)
            {
                DataRow drValeus = dtTemp.NewRow();
                foreach (PropertyInfo prop in listaPropertiesDlaKlasyObiektow)
                {
                    prop.GetValue(item, null);
                    try
                    {

                        if (prop.GetValue(item, null) == null)
                            drValeus[prop.Name] = DBNull.Value;
                        else

                            drValeus[prop.Name] = prop.GetValue(item, null);
                    }

                    catch (Exception ex)
                    {
                        throw ex;
                    }

                }
                dtTemp.Rows.Add(drValeus);
            }

            return dtTemp;
        }


        public static DataTable ToDataTable<T>(this IEnumerable<T> collection)
        {
            // GetFrame(1) is the method that called this overload. The first two characters of its
            // class name are removed, so a caller Load in class XYOrders gives the table name
            // "Orders.Load".
            string methodPath = new StackTrace().GetFrame(1).GetMethod().ReflectedType.Name.Remove(0, 2);
            string methodName = new StackTrace().GetFrame(1).GetMethod().Name;
            return collection.ToDataTable(methodPath + "." + methodName);
        }


        /// <summary>
        /// Copies the items one by one, in enumeration order, into a new KPList.
        /// </summary>
        public static KPList<T> ToKPList<T>(this IEnumerable<T> collection)
        {
            KPList<T> listaTemp = new KPList<T>();
            foreach (T item in collection)
            {
                listaTemp.Add(item);

            }

            return listaTemp;
        }


        public static DataTable ToDataTable(this DbDataReader reader, string tableName, params int[] booleanColumnOrdinal)
        {
            DataTable dt = new DataTable(tableName);

            for (int a = 0; a < reader.FieldCount; a++)
            {
                // Listed ordinals become bool columns whatever type the reader reports. DateTime
                // fields become string columns.
                if (booleanColumnOrdinal.Contains(a))
                {
                    dt.Columns.Add(reader.GetName(a), typeof(bool));
                }
                else if (reader.GetFieldType(a) == typeof(DateTime))
                {
                    dt.Columns.Add(reader.GetName(a), typeof(string));
                }
                else
                {
                    dt.Columns.Add(reader.GetName(a), reader.GetFieldType(a));
                }
            }

            // Reads the current result set until it ends. The reader is left open for the caller.
            while (reader.Read())
            {
                DataRow dr = dt.NewRow();
                for (int a = 0; a < reader.FieldCount; a++)
                {
                    if (booleanColumnOrdinal.Contains(a))
                    {
                        // The field is cast to int, so a listed column must hold an int. DBNull
                        // gives false, 0 gives false, and 5 gives true.
                        dr[reader.GetName(a)] = !(reader.IsDBNull(a)) && (int)reader.GetValue(a) != 0;
                        continue;
                    }
                    else if (reader.GetFieldType(a) == typeof(DateTime))
                    {
                        dr[reader.GetName(a)] = reader.IsDBNull(a) ? (object)null : reader.GetDateTime(a).ToString(BOKonfiguracja.MaskaDatyICzasu());
                    }
                    else
                    {
                        dr[reader.GetName(a)] = reader.IsDBNull(a) ? (object)null : reader.GetValue(a);
                    }
                    

                }
                dt.Rows.Add(dr);
            }
            // Rows start out Unchanged, so the table has no pending inserts.
            dt.AcceptChanges();
            return dt;
        }

        public static DataTable ToDataTable(this DbDataReader reader, params int[] booleanColumnOrdinal)
        {
            string methodPath = new StackTrace().GetFrame(1).GetMethod().ReflectedType.Name.Remove(0, 2);
            string methodName = new StackTrace().GetFrame(1).GetMethod().Name;
            return reader.ToDataTable(methodPath + "." + methodName, booleanColumnOrdinal);
        }

    }
}
