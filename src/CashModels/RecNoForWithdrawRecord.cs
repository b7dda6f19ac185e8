/*
 * Pairs a CashRecNo string with an integer WithdrawRecordId, with no behaviour.
 */
namespace MySystem.CashModels
{
    public class RecNoForWithdrawRecord
    {
        public string CashRecNo { get; set; }
        public int WithdrawRecordId { get; set; }
    }
}
