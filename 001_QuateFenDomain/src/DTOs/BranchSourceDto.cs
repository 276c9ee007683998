namespace QuateFen.Domain.DTOs
{
    /// <summary>الفرع والمستخدم اللي بعتوا المستند.</summary>
    public sealed class BranchSourceDto
    {
        public string FromBranchName { get; set; }
        public string FromUser { get; set; }
    }
}
