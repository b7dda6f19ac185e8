/*
 * Pairs a MakerCode with a CertId; both start null until assigned.
 */
namespace MySystem.Models
{
    public class TmpCert
    {
        public string MakerCode {get;set;} = null!;

        public string CertId {get;set;} = null!;
    }
}
