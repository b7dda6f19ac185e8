/*
 * Carries an order number with a response code and message; OrderIds is one string, not a list.
 */
namespace MySystem.Models
{
    public class OrderForNo
    {
        public string OrderNo { get; set; }
        public string RspMsg { get; set; }
        public int RspCode { get; set; }
        public string OrderIds { get; set; }
    }
}
