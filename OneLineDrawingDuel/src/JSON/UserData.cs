/*
 * Full user profile, sent in the login request, read from login, user info and refresh responses,
 * and serialized by User for local storage. The defaults describe a user with no server identity
 * yet: Id -1, empty Guid, the localized anonymous name and DateTime.MinValue dates.
 */
using System;
using Newtonsoft.Json;
using OneLineDrawingDuel.Resources;

namespace OneLineDrawingDuel.JSON
{
    public class UserData
    {
        [JsonIgnore]
        public static string DEFAULT_NAME { get { return AppResource.IDS_ANONYM; } }

        public int Id { get; set; } = -1;

        public string Guid { get; set; } = "";

        public string Name { get; set; } = DEFAULT_NAME;

        public int Icon { get; set; } = 1;

        public int Flag { get; set; } = 1;

        public int Score { get; set; } = 0;
        public int Win { get; set; } = 0;
        public int Lose { get; set; } = 0;
        public int TotalPlay { get; set; } = 0;
        public int Position { get; set; } = 0;

        public DateTime Registration { get; set; } = DateTime.MinValue;

        public DateTime LastSeen { get; set; } = DateTime.MinValue;

        /// <summary>
        /// JsonIgnore keeps this one-line debug summary out of the serialized payload.
        /// </summary>
        [JsonIgnore]
        public string Log { get { return $"{Name} / {Id} / {Guid} / I={Icon} / F={Flag} /// S={Score} / P={Position} / W={Win} / L={Lose} / T={TotalPlay} / R={Registration} / L={LastSeen}"; } }

    }
}
