/*
 * Decimal multiply and divide that never throw. Overflow yields 0, with TryMultiply returning
 * false and Multiply passing that 0 on. Divide returns 0 for a zero divisor or an overflowing
 * quotient.
 */
using System;

namespace QuateFen.Domain.Validators {
    public static class EntryMath {
        public static bool TryMultiply(decimal a, decimal b, out decimal result) {
            try { result = a * b; return true; }
            catch (OverflowException) { result = 0m; return false; }
        }
        public static decimal Multiply(decimal a, decimal b) { TryMultiply(a, b, out var r); return r; }
        public static decimal Divide(decimal a, decimal b) {
            if (b == 0m) return 0m;
            try { return a / b; } catch (OverflowException) { return 0m; }
        }
    }
}
