/*
 * Shipment status codes stored as integers, with an Arabic label for each, a test for end states
 * and the allowed moves between states.
 */
namespace QuateFen.Domain.Shipping
{
    public static class ShippingStatus
    {
        public const int Shipped = 1;
        public const int Delivered = 2;
        public const int Returned = 3;
        /// <summary>إلغاء قبل الشحن - لا ربح ولا مصروف.</summary>
        public const int Cancelled = 4;

        public static string Label(int status)
        {
            switch (status)
            {
                case Shipped: return "تم الشحن - جاري التوصيل";
                case Delivered: return "تم التسليم";
                case Returned: return "راجع للمحل";
                case Cancelled: return "ملغاة";
                default: return "غير معروفة";
            }
        }

        /// <summary>
        /// Delivered is not an end state because CanTransition still lets it become Returned.
        /// </summary>
        public static bool IsTerminal(int status)
        {
            return status == Returned || status == Cancelled;
        }

        /// <summary>
        /// Shipped may become Delivered or Returned, and Delivered only Returned; any other origin,
        /// including Cancelled and unknown codes, allows no move.
        /// </summary>
        public static bool CanTransition(int from, int to)
        {
            if (from == Shipped) return to == Delivered || to == Returned;
            if (from == Delivered) return to == Returned;
            return false;
        }
    }
}
