/*
 * Serializable wrappers that each hold a single list of ints or strings. String entries may be
 * null.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System;


namespace Bot
{
    [Serializable]
    public class ListOfInts
    {
        public List<int> values;
    }
    
    [Serializable]
    public class ListOfStrings
    {
        [ItemCanBeNull]
        public List<string> values;
    }
}
