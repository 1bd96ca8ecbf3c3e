/*
 * Holds shared colour name strings as mutable static fields.
 */
namespace BO
{
    public static class BOColor
    {
        public static string czarny = "czarny";
        public static string szary = "szary";
        public static string czerwony = "czerwony";
    }
}
