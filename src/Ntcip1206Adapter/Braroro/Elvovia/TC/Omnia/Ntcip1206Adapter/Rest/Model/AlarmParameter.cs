using System;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Rest.Model
{
    /// <summary>
    /// Alarm parameter
    /// </summary>
    public class AlarmParameter
    {
        public AlarmParameter()
        {
        }

        public AlarmParameter(string parameter, string value)
        {
            Parameter = parameter;
            Value = value;
        }

        /// <summary>
        /// Name of parameter
        /// </summary>
        public string Parameter { get; set; }
        /// <summary>
        /// Value of parameter
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Progress id
        /// </summary>
        public int ProgressId { get; set; }
    }
}
