/*
 * Holds an API key with an integer timestamp, as plain settable properties.
 */
namespace MySystem.Models
{
    public class ApiVersion
    {
        public string ApiKey { get; set; }
        public int Timestamp { get; set; }
    }
}
