/*
 * Integer codes for a unit's status, with Arabic labels, a membership test over All, and a
 * transition table that Validate turns into a message for the user.
 */
namespace QuateFen.Domain.Contracting
{
    // The unit status codes.
    public static class UnitStatus
    {
        public const int Available = 0;
        public const int Reserved = 1;
        public const int Contracted = 2;
        public const int Delivered = 3;
        public const int Rented = 4;
        public const int Closed = 9;

        /// <summary>
        /// IsKnown searches this array, so a new status code counts as known only once it is listed
        /// here as well as declared.
        /// </summary>
        public static readonly int[] All = { Available, Reserved, Contracted, Delivered, Rented, Closed };

        public static bool IsKnown(int status) { return System.Array.IndexOf(All, status) >= 0; }

        // Every status other than Available reads as "not free".
        public static bool IsFree(int status) { return status == Available; }

        public static string Label(int status)
        {
            switch (status)
            {
                case Available: return "متاحة";
                case Reserved: return "محجوزة";
                case Contracted: return "متعاقد عليها";
                case Delivered: return "مسلَّمة";
                case Rented: return "مؤجَّرة";
                case Closed: return "مقفولة";
            }
            return "غير معروفة";
        }

        // The allowed status transitions of a unit.
        public static bool CanTransition(int from, int to)
        {
            // E.g. Reserved may go to Available or Contracted but not to Rented, Closed may only
            // return to Available, and only Contracted leads to Delivered.
            switch (from)
            {
                case Available: return to == Reserved || to == Contracted || to == Rented || to == Closed;
                case Reserved: return to == Available || to == Contracted;
                case Contracted: return to == Delivered || to == Available;
                case Rented: return to == Available;
                case Closed: return to == Available;
                default: return false; // Delivered, or an unknown code - terminal
            }
        }

        // Null = allowed; otherwise the message to show. Never throws.
        public static string Validate(int from, int to)
        {
            // Label has a fallback text for codes outside its cases, so the message still reads
            // for any pair of inputs.
            if (CanTransition(from, to)) return null;
            return "الوحدة «" + Label(from) + "» - مينفعش تتحوّل لـ«" + Label(to) + "».";
        }
    }
}
