/*
 * Holds two option flags for the board reset; Copy takes both values from another instance.
 */
namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ResetAllFlagsProperties
    {
        public bool ResetBoardForceBoardZero { get; set; }
        /// <summary>
        /// Defaults to true, while ResetBoardForceBoardZero defaults to false.
        /// </summary>
        public bool ReleaseBoardsLockForTerminalBeforeSettingNewLock { get; set; } = true;
        public void Copy(ResetAllFlagsProperties source)
        {
            this.ResetBoardForceBoardZero = source.ResetBoardForceBoardZero;
            this.ReleaseBoardsLockForTerminalBeforeSettingNewLock = source.ReleaseBoardsLockForTerminalBeforeSettingNewLock;
        }
    }

}
