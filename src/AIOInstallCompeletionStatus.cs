/*
 * Outcomes an install run can report; the main window passes one to LunchFinishWindow.
 */
namespace Ixtelin.AIOInstallManager
{
    public enum AIOInstallCompeletionStatus
    {
        Success,
        SuccessRestart,
        Error,
        UnsupportedOS,
        declinedUAC
    }
}
