using Intel.EVLEVIA.ServiceManager.Common;

namespace Intel.EVLEVIA.PCHealthCenter.Common
{
    /// <summary>
    /// One saved severity bookkeeper entry (key and state), as a serializable key/value pair.
    /// </summary>
    public class DataItem
    {
        public DataItem()
        {
        }

        public DataItem(string key, SeverityStateData value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public SeverityStateData Value { get; set; }
    }
}
