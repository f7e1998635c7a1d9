/*
 * Protobuf-serialisable city: Id is field 1 and Name is field 2.
 */
using ProtoBuf;

namespace Common.Models
{
    [ProtoContract]
    public class City
    {
        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
    }
}
