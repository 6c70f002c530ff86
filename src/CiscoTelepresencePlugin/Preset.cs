/*
 * Holds a preset's position number and name; the parameterless constructor leaves Position at
 * int.MinValue and Name empty.
 */
using System.Xml.Serialization;


namespace CiscoTelepresencePlugin
{
    class Preset
    {
        public int Position { get; set; } = int.MinValue;
        public string Name { get; set; } = string.Empty;

        public Preset(int pos, string name)
        {
            this.Position = pos;
            this.Name = name;
        }

        public Preset()
        {

        }
    }
}
