/*
 * Integer codes for a unit contract's lifecycle status; Label maps each known code to its Arabic
 * text and any other value to a fixed fallback.
 */
namespace QuateFen.Domain.Contracting
{
    public static class UnitContractStatus
    {
        public const int Active = 0;
        public const int Completed = 1;
        public const int Cancelled = 2;
        public const int Converted = 3;

        public static string Label(int status)
        {
            switch (status)
            {
                case Active: return "ساري";
                case Completed: return "مكتمل";
                case Cancelled: return "مفسوخ";
                case Converted: return "محوَّل";
            }
            return "غير معروف";
        }
    }
}
