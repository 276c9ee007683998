namespace QuateFen.Domain.Items
{
    /// <summary>
    /// تقسيم فورم التفاصيل على الموبايل حسب ارتفاع الشاشة: تحت الحد بنستخدم
    /// ثلاث أعمدة، وعرض الإطار بيتحدد على كده.
    /// </summary>
    public static class MobilePanelLayout
    {
        public const double TwoColumnsMinHeight = 900;

        public static bool UseThreeColumns(double windowHeight)
        {
            // A height of zero or less, e.g. one not yet measured, keeps two columns.
            return windowHeight > 0 && windowHeight < TwoColumnsMinHeight;
        }

        public static double FrameWidth(bool threeColumns)
        {
            return threeColumns ? 380 : 340;
        }
    }
}
