/*
 * A list of titled station groups, with an optional copying constructor.
 */
using System.Collections.Generic;

namespace Common.Models
{
    public class GroupedStations : List<Group<Station>>
    {
        public GroupedStations() { }
        public GroupedStations(IEnumerable<Group<Station>> items) : base(items) { }
    }
}
