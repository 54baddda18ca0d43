/*
 * Research is editable only while it is Proposed, or when it has no status and no approval
 * metadata.
 */
namespace GalviVo.Core.Research;

public static class ResearchEditPolicy
{
    public static bool CanEdit(ResearchStatus? status, bool hasApprovalMetadata = false)
    {
        if (status == null)
        {
            return !hasApprovalMetadata;
        }

        return status == ResearchStatus.Proposed;
    }
}
