/*
 * Pairs a bank name with a bank code string; both start as null.
 */
namespace MySystem.Models
{
    public class OpenBankTable
    {
        public string BankName { get; set; }
        public string BankCode { get; set; }
    }
}
