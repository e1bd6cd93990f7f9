namespace Cynotor.Ng.Stoppable.Private
{
    /// <summary>
    /// Internal levels spaced by one hundred, with user levels grouped together at 400.
    /// </summary>
    internal enum StoppableInstanceLevel
    {
        Level1000 = 1000,
        Level900 = 900,
        Level800 = 800,
        Level700 = 700,
        Level600 = 600,
        Level500 = 500,
        LevelUser = 400,
        Level300 = 300,
        Level200 = 200,
        Level100 = 100,
        /// <summary>
        /// Names used by the SureStore reader: a sensor feeding the system stops with
        /// the first level, like the Kafka consumers; a functional unit stops with the portals.
        /// </summary>
        EmbeddedSystemSensor = Level1000,
        FunctionalUnit2 = Level200,
    }
}
