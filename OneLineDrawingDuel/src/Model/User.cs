/*
 * Holds the local player's UserData and converts it to and from JSON, plus a login flag that lives
 * only in memory and is never serialized.
 */
using Newtonsoft.Json;
using OneLineDrawingDuel.JSON;

namespace OneLineDrawingDuel.Model
{
    public class User
    {
        private bool _loggedIn = false;

        public UserData Data { get; set; } = new UserData();

        public string ToJSON(Formatting format = Formatting.None)
        {
            return JsonConvert.SerializeObject(Data, format);
        }

        public static User FromJSON(string json)
        {
            UserData data = JsonConvert.DeserializeObject<UserData>(json);

            return new User()
            {
                Data = data
            };
        }

        /// <summary>
        /// A player counts as registered once Guid is non-empty; the default "" means not
        /// registered.
        /// </summary>
        public bool IsRegistered { get { return !string.IsNullOrEmpty(Data.Guid); } }

        public bool LoggedIn { get { return _loggedIn; } set { _loggedIn = value; } }

        /// <summary>
        /// Copies the server-managed fields only; Name, Icon and Flag keep their local values.
        /// </summary>
        internal void UpdateFromUserData(UserData userData)
        {
            Data.Id = userData.Id;
            Data.Guid = userData.Guid;
            Data.LastSeen = userData.LastSeen;
            Data.Registration = userData.Registration;
            Data.Score = userData.Score;
            Data.TotalPlay = userData.TotalPlay;
            Data.Win = userData.Win;
            Data.Lose = userData.Lose;
            Data.Position = userData.Position;
        }
    }
}
