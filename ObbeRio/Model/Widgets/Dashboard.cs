/*
 * A named dashboard whose Id is a fresh GUID, or the fixed Id DEFAULT when it is built as the
 * default one; rows default to 10, and ToString returns Name so lists display it.
 */
using Newtonsoft.Json;
using System;

namespace ObbeRio.Model
{
    public class Dashboard
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int NumRows { get; set; } = 10;

        public Dashboard(string name)
        {
            Id = Guid.NewGuid().ToString();
            Name = name;
        }

        public Dashboard( string name, bool isDefault )
        {
            if (isDefault)
                Id = "DEFAULT";
            else
                Id = Guid.NewGuid().ToString();

            Name = name;
        }

        [JsonConstructor]
        public Dashboard() { }

        public override string ToString()
        {
            return Name;
        }
    }
}
