/*
 * Pairs a city name with a code string; both start as null.
 */
namespace MySystem.Models
{
    public class OpenBankCityTable
    {
        public string CityName { get; set; }
        public string Code { get; set; }
    }
}
