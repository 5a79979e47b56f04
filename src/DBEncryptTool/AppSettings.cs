using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO;
using System.Reflection;

namespace DBEncryptTool
{
    /// <summary>
    /// Saves settings as indented JSON and loads them again, internal properties included, since
    /// they hold state that outlives a run.
    /// </summary>
    internal class AppSettings<T> where T : new()
    {
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
#pragma warning disable CS0618
            ContractResolver = new DefaultContractResolver { DefaultMembersSearchFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic }
#pragma warning restore CS0618
        };

        public static T Load(string fileName)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName), jsonSettings);
        }

        public void Save(string fileName)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(this, jsonSettings));
        }
    }
}
