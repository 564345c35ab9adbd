using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
	/// <summary>
	/// TaskDiagnostic
	/// </summary>
	[ConfigSection("TaskDiagnostic")]
    public class TaskDiagnosticConfig: ITaskDiagnosticConfig
    {
        /// <inheritdoc/>
        public bool Enabled { get; set; }
        /// <inheritdoc/>
        public TimerOptions Timer { get; set; }
        /// <inheritdoc/>
        public string OutcomingQueue { get; set; }
        /// <inheritdoc/>
        public int RecoveryTimerInterval { get; set; }
        /// <inheritdoc/>
        public int StoreTimerInterval { get; set; }

        
	}
}
