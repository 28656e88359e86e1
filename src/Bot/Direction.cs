namespace Bot
{
    /// <summary>
    /// Represents the different directions that can be taken by the simulator.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Moves the simulator upwards.
        /// </summary>
        Top,

        /// <summary>
        /// Moves the simulator downwards.
        /// </summary>
        Bottom,

        /// <summary>
        /// Moves the simulator to the left.
        /// </summary>
        Left,

        /// <summary>
        /// Moves the simulator to the right.
        /// </summary>
        Right
    }
}
