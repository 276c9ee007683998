namespace QuateFen.Domain.Items
{
    /// <summary>
    /// فاتورة الشراء الدائمة (plan-fattora-shira-dayma.md §1) — قواعد منطق البولد اللي
    /// <c>PurchaseInvoicePage</c> بيحرسها عند الإضافة/الحفظ. كلها Pure-UI-less: Domain عاري من WPF.
    /// </summary>
    public static class QuickAddCartPolicy
    {
        /// <summary>
        /// كلمة تصريح الحقول المكتوبة قبل إضافة الصنف للبولد (§1.4.1) — <see cref="HasUnsavedInput"/>
        /// مش بيشتق دلالة من لغة العرض، والرسالة نفسها في <see cref="UnsavedInputPrompt"/>.
        /// </summary>
        public const string UnsavedInputPhrase = "مااتحفظش";

        public const string UnsavedInputPrompt =
            "فيه صنف مكتوب ومااتحفظش.\n\nتحفظه وتضيفه للفاتورة قبل الإغلاق؟\n\nنعم = يتحفظ ويتضاف  ·  لا = يتقفل من غير حفظ  ·  إلغاء = رجوع للنافذة";

        /// <summary>السعر اللي بيبقى في الحقل لما بيتوقف صنف في السطر — §1.4: فايت ← آخر سعر شراء فعلي، مفيش ← الكل.</summary>
        public static decimal PurchaseSeed(decimal lastPurchasePrice, decimal fullExport)
        {
            // A zero or negative last purchase price counts as "never bought", so the seed falls
            // back to the full price.
            return lastPurchasePrice > 0m ? lastPurchasePrice : fullExport;
        }

        /// <summary>سعر سطر خط الشراء: لو المستخدم كتب تكلفة في الحقل بنستخدمها، وإلا الفولباك (§1.4.1 ط).</summary>
        public static decimal LinePrice(decimal typedCost, decimal fallback)
        {
            // A blank or zero typed cost uses the fallback, and so does a negative one; a line
            // never takes a non-positive typed cost.
            return typedCost > 0m ? typedCost : fallback;
        }

        /// <summary>دمج إضافة في سطر موجود (§1.1 بيع) — الكمية بتتراكم، الإضافة مش بتنكر (سالب/صفر بيتجاهل).</summary>
        public static decimal MergedQty(decimal existingQty, decimal addedQty)
        {
            // A negative existing quantity is clamped to zero before merging, so a bad row can't
            // reduce what is added.
            var existing = existingQty < 0m ? 0m : existingQty;
            // Example: existing 3, added 2 gives 5; existing 3, added -1 gives 3, because the
            // non-positive addition is ignored.
            return addedQty > 0m ? existing + addedQty : existing;
        }

        /// <summary>هل في نص مكتوب لسه ماتحفظش (§1.4.1 ط — يسأل المستخدم قبل الإغلاق؟).</summary>
        public static bool HasUnsavedInput(string productName, string productCost)
            => !string.IsNullOrWhiteSpace(productName) || !string.IsNullOrWhiteSpace(productCost);

        /// <summary>كمية إعادة التخزين صالحة لو أكبر من صفر فعلياً.</summary>
        public static bool IsRestockQtyValid(decimal qty) => qty > 0m;
    }
}
