/*
 * JSON shape of one event: snake_case keys map the id and voice-command fields, Group and Name
 * keep their property names, and voice commands default to off.
 */
using Newtonsoft.Json;

namespace ObbeRio.Model.Events
{
    [JsonObject]
    public class HsEvent
    {
        public string Group { get; set; }
        public string Name { get; set; }
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("voice_command")]
        public string VoiceCommand { get; set; }
        [JsonProperty("voice_command_enabled")]
        public bool VoiceCommandEnabled { get; set; } = false;

        [JsonConstructor]
        public HsEvent() { }

        public HsEvent( string name, int id )
        {
            Name = name;
            Id = id;
        }
    }
}
