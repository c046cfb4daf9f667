/*
 * Wraps the music, sound, vibration and practice-invitation-muting preferences and converts them
 * to and from JSON. Only the inner SettingsData is serialized, so Load reads exactly what Save
 * writes. By default everything is on except invitation muting.
 */
using Newtonsoft.Json;

namespace OneLineDrawingDuel.Model
{
    public class Settings
    {
        public class SettingsData
        {
            public bool Music { get; set; } = true;
            public bool Sound { get; set; } = true;
            public bool Vibration { get; set; } = true;
            public bool MuteInvitationsDuringPractice { get; set; } = false;
        }

        public SettingsData Data { get; private set; } = new SettingsData();

        public Settings()
        {
        }

        public static Settings Load(string json)
        {
            SettingsData data = JsonConvert.DeserializeObject<SettingsData>(json);

            return new Settings()
            {
                Data = data
            };
        }

        public string Save()
        {
            return JsonConvert.SerializeObject(Data);
        }
    }
}
