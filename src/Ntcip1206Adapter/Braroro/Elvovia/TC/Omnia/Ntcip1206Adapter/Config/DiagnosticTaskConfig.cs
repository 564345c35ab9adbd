/*
 * Binds the "TaskDiagnostic" configuration section to a settable class, read through
 * IDiagnosticTaskConfig: whether the task runs, its timer options and the name of its outgoing
 * queue.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Config
{
    [ConfigSection("TaskDiagnostic")]
    public class DiagnosticTaskConfig : IDiagnosticTaskConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public string OutcomingQueue { get; set; }
    }

    public interface IDiagnosticTaskConfig
    {
        bool Enabled { get;}
        TimerOptions Timer { get; }
        string OutcomingQueue { get; }
    }

}
