/*
 * Label maps Reservation, Sale and Rent to their Arabic display text and returns a fixed fallback
 * text for any other integer code.
 */
namespace QuateFen.Domain.Contracting
{
    // The contract kinds a unit deal is booked under.
    public static class UnitContractKind
    {
        public const int Reservation = 0;
        public const int Sale = 1;
        public const int Rent = 2;

        public static string Label(int kind)
        {
            switch (kind)
            {
                case Reservation: return "حجز";
                case Sale: return "بيع";
                case Rent: return "إيجار";
            }
            return "غير معروف";
        }
    }
}
