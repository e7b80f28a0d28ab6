/*
 * Result of a checkout approval dialog: duration, approver message and dialog result.
 */
namespace Core
{
    using System.Windows.Forms;

    public interface IPamCheckOutApprovalResult
    {
        int Duration { get; }
        string ApproverMessage { get; }
        DialogResult Result { get; }
    }
}
