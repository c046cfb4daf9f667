/*
 * Records practice results as a list of packs, each holding its completed levels with their best
 * time in milliseconds. Add creates pack and level entries on first use and afterwards only lowers
 * the stored time. Get and IsRecord read that time back, with 0 standing for no entry. Zip
 * serializes the whole object to JSON and passes it through ZipHelper, and Unzip reverses both
 * steps, so the two must stay paired.
 */
using Newtonsoft.Json;
using OneLineDrawingDuel.Util;
using System.Collections.Generic;
using System.Linq;

namespace OneLineDrawingDuel.JSON
{
    public class LevelPackProgress
    {
        public List<LevelPackProgressItem> packprogress { get; set; } = new List<LevelPackProgressItem>(4);

        public class LevelPackProgressItem
        {
            public int pack { get; set; }
            public List<LevelPackCompletedLevelItem> completedlevels { get; set; } = new List<LevelPackCompletedLevelItem>(4);
        }

        public class LevelPackCompletedLevelItem
        {
            public int level{ get; set; }
            public int msec { get; set; }
        }

        /// <summary>
        /// Returns 0 both when the pack has no entry and when its completed list is empty or null.
        /// </summary>
        public int GetCompletedLevelCount(int pack)
        {
            return packprogress.FirstOrDefault(packItem => packItem.pack == pack)?.completedlevels?.Count ?? 0;
        }

        public void Add(int pack, int level, int msec)
        {
            var packItem = packprogress.FirstOrDefault(item => item.pack == pack);

            if (packItem == null)
            {
                packItem = new LevelPackProgressItem() { pack = pack };

                packprogress.Add(packItem);
            }

            var levelItem = packItem.completedlevels.FirstOrDefault(item => item.level == level);

            if (levelItem == null)
            {
                levelItem = new LevelPackCompletedLevelItem() { level = level, msec = msec };

                packItem.completedlevels.Add(levelItem);
            }

            // Keeps the lower time: stored 5000 then Add 4200 gives 4200, and a later Add 6000
            // leaves 4200. A freshly created entry already holds msec, so this test is false for
            // it.
            if (levelItem.msec > msec)
                levelItem.msec = msec;
        }

        public int Get(int pack, int level)
        {
            // Zero doubles as "not completed", so a level stored with 0 ms reads the same as a
            // missing one.
            int currentBest = 0;
            var packItem = packprogress.FirstOrDefault(item => item.pack == pack);

            if (packItem != null)
            {
                var levelItem = packItem.completedlevels.FirstOrDefault(item => item.level == level);
                if (levelItem != null)
                {
                    currentBest = levelItem.msec;
                }
            }

            return currentBest;
        }

        public bool IsRecord(int pack, int level, int msec)
        {
            int currentBest = Get(pack, level);

            // With no stored time any finish is a record; otherwise only a strictly faster one is,
            // so best 4200 and msec 4200 gives false.
            if (currentBest == 0)
                return true;

            return currentBest > msec;
        }

        public string Zip()
        {
            return ZipHelper.ZipToBase64(JsonConvert.SerializeObject(this));
        }

        public static LevelPackProgress Unzip(string zipBase64)
        {
            return JsonConvert.DeserializeObject<LevelPackProgress>(ZipHelper.UnzipFromBase64(zipBase64));
        }

        public void Log()
        {
            foreach (var levelPack in packprogress)
            {
                foreach (var levelItem in levelPack.completedlevels)
                {
                }
            }
        }
    }
}
