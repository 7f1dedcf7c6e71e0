/*
 * Stores each definition's name and derives its integer ID from that name.
 */
using System;

namespace Object_Definitions
{
    public abstract class ObjectDefinition
    {
        public string Name { get; private set; }
        public int ID { get; private set; }

        public ObjectDefinition(string Name)
        {
            this.Name = Name;
            this.ID = HashString(Name);
        }

        public static int HashString(string String)
        {
            // Each char c turns hash into hash*33 + c with uint wraparound; "A" gives 5381*33+65 =
            // 177638.
            uint hash = 5381;
            for (int i = 0; i < String.Length; ++i)
                hash = ((hash << 5) + hash) + (uint)String[i];
            return (int)hash;
        }
    }
}
