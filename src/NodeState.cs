namespace SELDALOR.Vsx
{
    /// <summary>
    /// Internal nodes states. They different node look in the Solution Explorer window.
    /// </summary>
    internal enum NodeState
    {
        /// <summary>
        /// Offline is zero, so a default state means offline.
        /// </summary>
        Offline = 0,
        Online = 1,
    }
}
