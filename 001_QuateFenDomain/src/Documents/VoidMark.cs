namespace QuateFen.Domain.Documents
{
    /// <summary>علامة فاتورة ورقم المستند المرتبط بيها.</summary>
    public struct VoidMark
    {
        public VoidMarkKind Kind { get; set; }
        public int OtherDocId { get; set; }
    }
}
