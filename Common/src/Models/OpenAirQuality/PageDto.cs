/*
 * One page of results of any type, together with its paging metadata.
 */
using System.Collections.Generic;

namespace Common.Models.OpenAirQuality
{
    public class PageDto<T>
    {
        public MetaDto Meta { get; set; }
        public List<T> Results { get; set; }
    }
}
