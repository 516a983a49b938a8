// Stand-in for the BinaryPack package (not served): the two calls this project makes, handed on to
// MessagePack's contractless resolver (public members, no attributes needed).
using MessagePack;
using MessagePack.Resolvers;

namespace BinaryPack
{
    public static class BinaryConverter
    {
        private static readonly MessagePackSerializerOptions Options = ContractlessStandardResolver.Options;

        public static byte[] Serialize<T>(T obj) => MessagePackSerializer.Serialize(obj, Options);

        public static T Deserialize<T>(byte[] data) => MessagePackSerializer.Deserialize<T>(data, Options);
    }
}
