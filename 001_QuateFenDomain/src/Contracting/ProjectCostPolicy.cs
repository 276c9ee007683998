using System;

namespace QuateFen.Domain.Contracting
{
    /// <summary>
    /// نتيجة قرار ربط project_id بالعملية.
    /// </summary>
    public enum ProjectCostOutcome
    {
        /// <summary>مفيش project_id مطلوب.</summary>
        None,
        /// <summary>البوابة قافلة: project_id (لو اتبعت) بيتم تجاهله.</summary>
        IgnoredGateOff,
        /// <summary>project_id مش موجود - بيتم تجاهله.</summary>
        IgnoredUnknownProject,
        /// <summary>تعذر التحقق من وجود project_id - تسجيل بدونه.</summary>
        IgnoredLookupFailed,
        /// <summary>project_id متحقق منه - هيتستخدم فعليًا.</summary>
        Applied
    }

    public struct ProjectCostDecision
    {
        /// <summary>null ما لم يكن القرار Applied.</summary>
        public Nullable<int> ProjectId { get; }

        public ProjectCostOutcome Outcome { get; }

        public ProjectCostDecision(Nullable<int> projectId, ProjectCostOutcome outcome)
        {
            ProjectId = projectId;
            Outcome = outcome;
        }
    }

    /// <summary>
    /// قاعدة تطبيق project_id: بيتطبق بس لو البوابة مفتوحة والمشروع موجود،
    /// وأي فشل في التحقق بيرجع قرار من غير مشروع.
    /// </summary>
    public static class ProjectCostPolicy
    {
        /// <summary>
        /// Only a positive requested id is considered. A failed or missing lookup never throws and
        /// never applies the project; it returns a decision without one.
        /// </summary>
        public static ProjectCostDecision Resolve(
            Nullable<int> requestedProjectId,
            bool gateOn,
            Func<int, bool> projectExists)
        {
            if (!requestedProjectId.HasValue || requestedProjectId.Value <= 0)
                return new ProjectCostDecision(null, ProjectCostOutcome.None);

            if (!gateOn)
                return new ProjectCostDecision(null, ProjectCostOutcome.IgnoredGateOff);

            if (projectExists == null)
                return new ProjectCostDecision(null, ProjectCostOutcome.IgnoredLookupFailed);

            bool exists;
            try
            {
                exists = projectExists(requestedProjectId.Value);
            }
            catch
            {
                return new ProjectCostDecision(null, ProjectCostOutcome.IgnoredLookupFailed);
            }

            if (!exists)
                return new ProjectCostDecision(null, ProjectCostOutcome.IgnoredUnknownProject);

            return new ProjectCostDecision(requestedProjectId.Value, ProjectCostOutcome.Applied);
        }
    }
}
