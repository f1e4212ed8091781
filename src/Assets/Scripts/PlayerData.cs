/*
 * Converts PlayerData to and from JSON with Newtonsoft. Serialize writes indented output and
 * ignores reference loops. Deserialize parses a string as PlayerData.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Assets.Scripts
{
    [DataContract]
    public class PlayerData
    {
        [DataMember]
        public static string PlayerNickame = null;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }


        public static void Deserialize(string jsonString)
        {
            JsonConvert.DeserializeObject<PlayerData>(jsonString);
        }
    }
}
