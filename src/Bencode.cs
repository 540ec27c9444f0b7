/*
 * Decodes bencode by recursive descent over one shared cursor, position, which each Read call
 * moves past the value it returns, so one Read on a new instance decodes the whole top-level value
 * and fills Info on the way.
 */
using System.Text;

namespace RemoteForkCP
{
    // Reads bencoded data: integers as long, byte strings as byte[], lists as List<object>, dictionaries as Dictionary<string, object>.
    public class Bencode
    {
        private readonly byte[] data;
        private int position;

        public Bencode(byte[] data)
        {
            this.data = data;
        }

        // The raw bytes of the outermost value read under the key "info", whose SHA-1 is a torrent's info hash.
        public byte[] Info { get; private set; }

        public object Read()
        {
            switch ((char)data[position])
            {
                case 'i':
                    var end = Array.IndexOf(data, (byte)'e', position);
                    // For "i42e" at position 0, end is 3, the text between, "42", parses to 42,
                    // and position moves to 4.
                    var number = long.Parse(Encoding.ASCII.GetString(data, position + 1, end - position - 1));
                    position = end + 1;
                    return number;
                case 'l':
                    position++;
                    var list = new List<object>();
                    while (data[position] != 'e')
                    {
                        list.Add(Read());
                    }
                    position++;
                    return list;
                case 'd':
                    position++;
                    var dictionary = new Dictionary<string, object>();
                    while (data[position] != 'e')
                    {
                        var key = Encoding.UTF8.GetString((byte[])Read());
                        // start sits where the value's encoding begins, so once Read returns,
                        // data[start..position] is exactly those bytes.
                        var start = position;
                        dictionary[key] = Read();
                        if (key == "info")
                        {
                            Info = data[start..position];
                        }
                    }
                    position++;
                    return dictionary;
                default:
                    var colon = Array.IndexOf(data, (byte)':', position);
                    // For "4:spam" at position 0, colon is 1 and length 4, so position becomes 6
                    // and bytes 2 to 5 are returned.
                    var length = int.Parse(Encoding.ASCII.GetString(data, position, colon - position));
                    position = colon + 1 + length;
                    return data[(colon + 1)..position];
            }
        }
    }
}
