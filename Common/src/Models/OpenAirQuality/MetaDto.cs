/*
 * Paging details of a response: page number, page size and total found.
 */
namespace Common.Models.OpenAirQuality
{
    public class MetaDto
    {
        public int Page { get; set; }
        public int Limit { get; set; }
        public int Found { get; set; }
    }
}
