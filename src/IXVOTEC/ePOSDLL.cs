/*
 * Declares a contract of parameterless operations that each report only success or failure as a
 * bool, plus a string store keyed by an int, written through SetVariable and read through
 * GetVariable. The interface itself fixes no call order or shared state; any such rules belong to
 * the implementing class.
 */
namespace IXVOTEC.IXVOTEC
{
    public interface ePOSDLL
    {
        bool PAX_SetConfiguration();

        bool PAX_Configuration();

        bool PAX_Initialisation();

        bool PAX_Sale();

        bool PAX_SaleWithTip();

        bool PAX_PreReceipt();

        bool PAX_TipAdjust();

        bool PAX_Preauth();

        bool PAX_PreauthCompletion();

        bool PAX_Refund();

        bool PAX_Void();

        bool PAX_Settle();

        bool PAX_Restart();

        bool PAX_DownloadApp();

        bool PAX_DownloadParam();

        bool PAX_DownloadADK();

        bool PAX_DownloadTPK();

        bool PAX_SyncTMS();

        bool PAX_GenericFunction();

        bool PAX_GetVersion();

        bool PAX_LastReceipt();

        bool PAX_DuplicateReceipt();

        bool PAX_ManualAuth();

        bool PAX_DetailReport();

        #region v2.0.0.2

        bool SetVariable(int I, string Data);

        string GetVariable(int I);

        bool PAX_DoTransaction();

        bool PAX_SignOn();

        bool PAX_SignOff();

        bool PAX_Echo();

        bool PAX_TxnInquiry();

        /// <summary>
        /// Returns a string instead of a success flag.
        /// </summary>
        string PAX_GetTransactionResult();

        #endregion

        #region v2.0.0.3

        bool PAX_DetailReportWithResponse();

        bool PAX_DetailReportPrintOnly();

        bool PAX_SummaryReportWithResponse();

        #endregion

        #region v2.0.0.5

        bool PAX_LastTransactionWithResponse();

        bool PAX_ClearBuffer();

        #endregion
    }
}
