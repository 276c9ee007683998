/*
 * Supplies identifier strings for the controls of a cart line, each formed by joining a screen
 * prefix to a control suffix.
 */
namespace QuateFen.Domain.Mobile;

public static class CartLineIds
{
    public const string Line = "CartLine";

    public const string Name = "CartLineName";
    public const string Qty = "CartQtyEntry";
    public const string QtyDetail = "CartQtyDetailLabel";
    public const string Price = "CartPriceEntry";

    public const string PriceLabel = "CartPriceLabel";

    public const string Unit = "CartUnitButton";
    public const string Total = "CartLineTotalLabel";
    public const string Remove = "CartRemoveButton";
    public const string Minus = "CartQtyMinusButton";
    public const string Plus = "CartQtyPlusButton";

    /// <summary>
    /// The empty prefix gives the bare ids, and five prefixes across eleven suffixes give 55
    /// combinations.
    /// </summary>
    public static readonly string[] Prefixes = { "", "Purch", "SRet", "PRet", "Inst" };

    public static readonly string[] Suffixes =
    {
        Line, Name, Qty, QtyDetail, Price, PriceLabel, Unit, Total, Remove, Minus, Plus
    };

    /// <summary>
    /// A null prefix counts as empty. For example, For("Purch", Qty) gives "PurchCartQtyEntry".
    /// </summary>
    public static string For(string prefix, string suffix) => (prefix ?? string.Empty) + suffix;
}
