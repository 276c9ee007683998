/*
 * Validates and prepares supplier form input. Validate returns the first error message, or null if
 * there is none. It checks required fields, then the opening balance, then name and code
 * uniqueness through lookups supplied by the caller. ParseOpening and SignedOpening turn the
 * balance text and direction into a signed amount, and NextAutoCode hands off to
 * PartyCodeAllocator.
 */
using System;
using System.Collections.Generic;
using QuateFen.Domain.Accounts;

namespace QuateFen.Domain.Validators
{
    public class SupplierFormInput
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Code { get; set; }
        public string Address { get; set; }
        public string OpeningText { get; set; }
    }

    public static class SupplierFormPolicy
    {
        public const string DefaultDirection = "له";
        public static readonly string[] Directions = { "عليه", "له" };

        public const string SupplierCodeTakenMessage = "كود المورد / الشركة موجود بالفعل , اختر كود اخر";
        public const string CustomerCodeTakenMessage = "الكود ده مستخدَم بالفعل عند عميل موجود — اختر كود تاني\n" +
                                                       "عشان الاتنين مايتشاركوش كشف حساب واحد بالغلط";

        public static string Validate(
            SupplierFormInput f,
            Func<string, bool> nameExists,
            Func<string, bool> supplierCodeExists,
            Func<string, bool> customerCodeExists)
        {
            // A null form is treated as all blank, so the first required-field message is
            // returned.
            if (f == null) f = new SupplierFormInput();

            if (IsBlank(f.Name)) return "رجاء إدخال اسم المورد  !!";
            if (IsBlank(f.Phone)) return "رجاء إدخال رقم الهاتف  !!";
            if (IsBlank(f.Code)) return "رجاء إدخال كود المورد !!";
            if (IsBlank(f.Address)) return "رجاء إدخال عنوان المورد !!";
            if (IsBlank(f.OpeningText)) return "رجاء إدخال الرصيد الإفتتاحي !!";

            // Uses the same parsing as prices, and negative amounts are refused.
            if (!PriceInputResolver.TryParse(f.OpeningText, out var amount) || amount < 0m)
                return "الرصيد الإفتتاحي غير صالح — أدخل رقماً (0 أو أكبر)";

            // Lookups receive trimmed values; a null lookup skips that check.
            if (nameExists != null && nameExists(f.Name.Trim()))
                return "المورد / الشركة موجود بالفعل , اختر اسم اخر";

            if (supplierCodeExists != null && supplierCodeExists(f.Code.Trim()))
                return SupplierCodeTakenMessage;

            // The same code is also checked against customer codes, with its own message.
            if (customerCodeExists != null && customerCodeExists(f.Code.Trim()))
                return CustomerCodeTakenMessage;

            return null;
        }

        public static decimal ParseOpening(string text)
        {
            // Invalid, negative or zero text yields 0.
            return PriceInputResolver.TryParse(text, out var v) && v > 0m ? v : 0m;
        }

        public static decimal SignedOpening(decimal amount, string direction)
        {
            // Only the trimmed, exact DefaultDirection negates, so 500 becomes -500. The other
            // direction, or any other text, keeps 500.
            return string.Equals((direction ?? string.Empty).Trim(), DefaultDirection, StringComparison.Ordinal)
                ? -amount
                : amount;
        }

        public static string NextAutoCode(IEnumerable<string> customerCodes, IEnumerable<string> supplierCodes)
        {
            return PartyCodeAllocator.NextCode(customerCodes, supplierCodes).ToString();
        }

        private static bool IsBlank(string s) => string.IsNullOrWhiteSpace(s);
    }
}
