/*
 * Exposes static read-only fields holding the boolean values true and false.
 */
namespace DisplayInfo.Controls.Utilities
{
    public static class BoolUtilities
    {
        public static readonly bool TrueValue = true;
        public static readonly bool FalseValue = false;
    }
}
