/*
 * An error response body with a status code, a message and error text.
 */
namespace Common.Models.OpenAirQuality
{
    public class ErrorResponseDto
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
    }
}
