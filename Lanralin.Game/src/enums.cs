using System;

namespace Lanralin.Game
{
    /// <summary>
    /// The current game's mode.
    /// </summary>
    public enum gameMode
    {
        Arena,
        Maze,
        Race
    }

    /// <summary>
    /// The current menu state.
    /// </summary>
    public enum menuState
    {
        Start,
        Type,
        // This are all the types of actual game modes.
        Arena,
        Maze,
        Race
    }
    public enum positronCameras
    {
        Crashed,
        Default,
        Close,
        FirstPerson,
        TopDown,
        Overview,
        Far,
        /// <summary>
        /// Max is 7, the count of views above it, so it stays last.
        /// </summary>
        Max
    }
}
