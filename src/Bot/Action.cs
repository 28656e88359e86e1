using System;

namespace Bot
{
    /// <summary>
    /// Represents the different movement actions that can be taken by the simulator.
    /// </summary>
    public enum Action
    {
        /// <summary>
        /// Moves the simulator to the right.
        /// </summary>
        Right,

        /// <summary>
        /// Moves the simulator to the left.
        /// </summary>
        Left,

        /// <summary>
        /// Moves the simulator forward.
        /// </summary>
        Forward,

        /// <summary>
        /// Moves the simulator backward.
        /// </summary>
        Backward
    }
}

[Serializable]
public enum NotificationType
{
    Success,
    Info,
    Warning,
    Error
}
