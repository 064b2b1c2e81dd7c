namespace CALVIVAN.Application.Services
{
    /// <summary>
    ///     Formats in which a report can be generated.
    /// </summary>
    public enum ReportKind
    {
        /// <summary>
        /// The executive
        /// </summary>
        Executive = 0,

        /// <summary>
        /// The detailed per device
        /// </summary>
        DetailedPerDevice,

        /// <summary>
        /// The detailed per program
        /// </summary>
        DetailedPerProgram,
        /// <summary>
        /// The executive valkyrie
        /// </summary>
        ExecutiveWithValkyrie,

        /// <summary>
        /// The detailed per device with valkyrie
        /// </summary>
        DetailedPerDeviceWithValkyrie,

        /// <summary>
        /// The detailed per program with valkyrie
        /// </summary>
        DetailedPerProgramWithValkyrie,
    }
}
