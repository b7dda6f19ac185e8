/*
 * Wraps a single RecordNo string, which stays null until assigned.
 */
namespace MySystem.Models
{
    public class TmpTradeNo
    {
        public string RecordNo {get;set;} = null!;
    }
}
