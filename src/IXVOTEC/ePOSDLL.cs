namespace IXVOTEC.IXVOTEC
{
    /// <summary>
    /// Contract for driving a card payment terminal. Each operation returns a bool, and data moves
    /// through numbered variables, so the caller sets inputs before a call and reads outputs after
    /// it.
    /// </summary>
    public interface ePOSDLL
    {
        bool JALRERA_SetConfiguration();

        bool JALRERA_Configuration();

        bool JALRERA_Initialisation();

        bool JALRERA_Sale();

        bool JALRERA_SaleWithTip();

        bool JALRERA_PreReceipt();

        bool JALRERA_TipAdjust();

        bool JALRERA_Preauth();

        bool JALRERA_PreauthCompletion();

        bool JALRERA_Refund();

        bool JALRERA_Void();

        bool JALRERA_Settle();

        bool JALRERA_Restart();

        bool JALRERA_DownloadApp();

        bool JALRERA_DownloadParam();

        bool JALRERA_DownloadADK();

        bool JALRERA_DownloadTPK();

        bool JALRERA_SyncTMS();

        bool JALRERA_GenericFunction();

        bool JALRERA_GetVersion();

        bool JALRERA_LastReceipt();

        bool JALRERA_DuplicateReceipt();

        bool JALRERA_ManualAuth();

        bool JALRERA_DetailReport();

        #region v2.0.0.2

        /// <summary>
        /// Stores one input value under slot I, to be read by the next operation.
        /// </summary>
        bool SetVariable(int I, string Data);

        /// <summary>
        /// Reads the value held in slot I, typically after an operation has run.
        /// </summary>
        string GetVariable(int I);

        bool JALRERA_DoTransaction();

        bool JALRERA_SignOn();

        bool JALRERA_SignOff();

        bool JALRERA_Echo();

        bool JALRERA_TxnInquiry();

        /// <summary>
        /// The result of the transaction comes back as text, not as the bool returned by the
        /// operation.
        /// </summary>
        string JALRERA_GetTransactionResult();

        #endregion

        #region v2.0.0.3

        bool JALRERA_DetailReportWithResponse();

        bool JALRERA_DetailReportPrintOnly();

        bool JALRERA_SummaryReportWithResponse();

        #endregion

        #region v2.0.0.5

        bool JALRERA_LastTransactionWithResponse();

        bool JALRERA_ClearBuffer();

        #endregion
    }
}
