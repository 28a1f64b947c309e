// Stand-in for the game's CDN: the asset bundles, built at start from 002_Tutorial/Data.
// Each folder of Data is one bundle (a zip archive, one entry per asset), listed in assetlist.txt
// (/work/helpers/contracts.md). A .json file that names
// a "table" becomes the protobuf bytes of that obritia.Client message, in an entry named as the
// file without its extension (what getGameData asks for); any other file goes in as it is (a
// GameObject asset: one prefabs.txt line; a scene: an empty entry named after it).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Servers
{
    public class Bundles
    {
        public const string ListFile = "assetlist.txt";

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,   // a member the type lacks is a slip in the data
            Converters = { new JsonStringEnumConverter() },
        };

        readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

        public Bundles(string dataDir)
        {
            // The list core's AssetBundleManager reads: one bundle a line, "<file> <version> <size> <asset> ...".
            var list = new StringBuilder();
            foreach (string dir in Directory.GetDirectories(dataDir).OrderBy(d => d))
            {
                string name = Path.GetFileName(dir);
                var assets = new List<string>();
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(dir).OrderBy(f => f))
                    {
                        string entry = Path.GetFileName(file);
                        byte[] bytes = File.ReadAllBytes(file);
                        if (entry.EndsWith(".json"))
                        {
                            entry = Path.GetFileNameWithoutExtension(file);
                            try
                            {
                                bytes = Table(bytes);
                            }
                            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is KeyNotFoundException)
                            {
                                Console.WriteLine("servers: {0} left out: {1}", file, e.Message);
                                continue;
                            }
                        }
                        assets.Add(Path.GetFileNameWithoutExtension(file));
                        ZipArchiveEntry ze = archive.CreateEntry(entry);
                        ze.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using (Stream s = ze.Open()) s.Write(bytes, 0, bytes.Length);
                    }
                }
                _files[name + ".zip"] = zip.ToArray();
                // The version follows the content, so a client fetches a bundle again once its data changed.
                int version = BitConverter.ToInt32(SHA256.HashData(_files[name + ".zip"]), 0) & int.MaxValue;
                list.AppendFormat("{0}.zip {1} {2} {3}\n", name, version, zip.Length, string.Join(" ", assets));
            }
            _files[ListFile] = Encoding.UTF8.GetBytes(list.ToString());
        }

        public byte[] Get(string file)
        {
            return _files.TryGetValue(file, out byte[] b) ? b : null;
        }

        /// <summary>The JSON of a table message (its "table" names the obritia.Client type) as protobuf bytes.</summary>
        public static byte[] Table(byte[] json)
        {
            JsonObject node = JsonNode.Parse(json).AsObject();
            string typeName = node["table"].GetValue<string>();
            node.Remove("table");
            Type t = typeof(MessageSerializer).Assembly.GetType("obritia.Client." + typeName, true);
            object table = node.Deserialize(t, Options);
            var ms = new MemoryStream();
            Wire.Serializer.Serialize(ms, table);
            return ms.ToArray();
        }
    }
}
