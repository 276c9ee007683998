namespace QuateFen.Domain.Data
{
    /// <summary>May the app create / seed a database right now?  This is the GATE in front of the
    ///          `new LocalDbContext()` → `CreateIfNotExists` path.  It never answers yes while a working
    ///          file exists; otherwise only when the owner acknowledged a new database or the evidence
    ///          shows a genuine first run.</summary>
    public static class DbCreationPolicy
    {
        public static bool MayCreate(DbIdentityEvidence e, bool newDbAcknowledged)
        {
            // Missing evidence is treated as a refusal, never as a fresh install.
            if (e == null) return false;
            // A working file points at the shop's database ⇒ NEVER create over it.
            if (e.WorkExists) return false;
            // The owner's acknowledgement overrides the history check but never the working-file
            // check above it.
            if (newDbAcknowledged) return true;
            // Only FreshInstall allows creation; Ambiguous and recovery states still need the
            // acknowledgement.
            return DbIdentityPolicy.Decide(e) == DbIdentity.FreshInstall;
        }
    }
}
