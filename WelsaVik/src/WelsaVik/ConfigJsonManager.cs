using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelsaVik
{
    /// <summary>
    /// Reads and writes device configurations; a register's value is read back as the type its
    /// dataType names.
    /// </summary>
    public class ConfigJsonManager : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Register);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject json = JObject.Load(reader);
            Register register = new Register();
            register.registerNumber = (int?)json["registerNumber"];
            register.registerName = (string)json["registerName"];
            register.dataType = (string)json["dataType"];
            register.unit = (string)json["unit"];
            JToken value = json["value"];
            if (value != null && value.Type != JTokenType.Null)
            {
                switch (register.dataType)
                {
                    case "int32":
                        register.value = (int)value;
                        break;
                    case "float":
                        register.value = (float)value;
                        break;
                    default:
                        register.value = (uint)value;
                        break;
                }
            }
            return register;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public static void SaveJsonToFile(DorlavioDeviceConfig config, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(config, Formatting.Indented));
        }
    }
}
