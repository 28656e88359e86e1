/*
 * Serializable record of a mission: its name, id, active flag, levels and a star list. Its setters
 * have protected-internal access.
 */
using System;
using System.Collections.Generic;

namespace Bot
{
    [Serializable]
    public class Mission
    { 
        public string MissionName { get; protected internal set; }
        public string MissionId { get; protected internal set; }
        public bool IsActive { get; protected internal set; }
        public List<Level> LevelsList { get; protected internal set; }
        public List<int> Stars { get; protected internal set; }
    }
}
