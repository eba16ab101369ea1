namespace VMSManagedDatabases.Serialization
{
    using Newtonsoft.Json;

    /// <summary>
    /// JSON for the configuration, requests and responses that callers exchange with the audit
    /// database; enums travel as numbers.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }
    }
}
