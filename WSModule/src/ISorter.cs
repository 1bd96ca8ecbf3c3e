/*
 * Declares one Sort call taking a field name and a bool flag.
 */
namespace WSModule
{
    public interface ISorter
    {
        void Sort(string nazwaPolaSortowania, bool rosnaco);
    }
}
