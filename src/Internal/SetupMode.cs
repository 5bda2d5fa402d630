namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// <para>Describes a setup mode.</para>
    /// </summary>
    internal enum SetupMode
    {
        /// <summary>
        /// <para>A setup mode where an AutoSetup is used.</para>
        /// </summary>
        AutoSetup,

        /// <summary>
        /// <para>A setup mode where a Default setup is used.</para>
        /// </summary>
        DefaultSetup,
    }
}
