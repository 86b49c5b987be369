using System;

namespace IxriLor.MeteorPlugin {
    /// <summary>
    /// A Simulator statistic value to be defined inside plugin.
    /// </summary>
    public class SimStatValue{
        /// <summary>
        /// Gets or sets the patient seconds associated with the statistics.
        /// </summary>
        public int? RawPatientSeconds { get; set; }

        /// <summary>
        /// Gets or sets the patient seconds when candidate passes the station. 
        /// Excludes checks scenario time spent on in the beginning of scenarios.
        /// </summary>
        public int PatientSeconds { get; set; }

        /// <summary>
        /// Gets or sets the clock time associated with the statistics.
        /// </summary>
        public DateTime? ClockTime { get; set; }

        /// <summary>
        /// Gets or sets the name of the statistics.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the statistics value.
        /// </summary>
        public double Value { get; set; }
    }
}
