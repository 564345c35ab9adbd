namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model
{
    /// <summary>
    /// Status parameter
    /// </summary>
    public class StatusParameter
    {
        /// <summary>
        /// Name of parameter
        /// </summary>
        public string Parameter { get; set; }
        /// <summary>
        /// Value of parameter
        /// </summary>
        public string Value { get; set; }
    }
}
