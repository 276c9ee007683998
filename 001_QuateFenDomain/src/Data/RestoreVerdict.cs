/*
 * Lists nine verdicts: two Accept values and seven Reject values, each naming its reason.
 */
namespace QuateFen.Domain.Data
{
    /// <summary>حكم استرجاع نسخة احتياطية.</summary>
    public enum RestoreVerdict
    {
        Accept,
        AcceptWithLossWarning,
        RejectEmptyFile,
        RejectNotSqlite,
        RejectEncryptedFile,
        RejectCorrupt,
        RejectMissingTables,
        RejectForeignShop,
        RejectMuchSmaller
    }
}
