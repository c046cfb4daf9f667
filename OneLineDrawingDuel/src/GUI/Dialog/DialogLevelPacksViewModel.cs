/*
 * Builds the rows of the level-pack picker dialog. The view model walks DataBag's packs in order
 * and decides each pack's lock state from practice progress. It then wraps each pack in a list
 * item that formats its title and progress and chooses whether to show the counter or a star.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.ViewModel;
using Xamarin.Forms;

namespace OneLineDrawingDuel.GUI.Dialog {
    public class DialogLevelPacksListItem {
        /// <summary>
        /// A fully completed, unlocked pack shows the star instead of the counter, and a locked
        /// pack shows neither.
        /// </summary>
        public DialogLevelPacksListItem(LevelPack pack, int levelCompleted, bool locked) {
            Pack        = pack;
            Name        = string.Format(AppResource.IDS_LEVEL_PACK, Pack.Index+1);
            Progress    = $@"{levelCompleted} / {pack.levels.Count}";
            Locked      = locked;
            ProgressVisible = !locked;
            if(levelCompleted == pack.levels.Count && !Locked) {
                StarVisible = true;
                ProgressVisible = false;
            }
        }

        public LevelPack Pack { get; private set; }
        public Color BackColor { get; set; } = Colors.BLUE_LIGHT;
        public Color BorderColor { get; set; } = Colors.BLUE_DARK;
        public bool ProgressVisible { get; set; } = true;
        public bool Locked { get; set; } = true;
        public string Name { get; set; }
        public string Progress { get; set; }
        public bool StarVisible { get; set; }
        public string LockIcon { get { return Const.FONT_ICON.LOCK; } }
        public string StarIcon { get { return Const.FONT_ICON.STAR_FILLED; } }
    }

    public class DialogLevelPacksViewModel : ViewModelBase {
        public ObservableCollection<DialogLevelPacksListItem> LevelPacks { get; private set; }

        public DialogLevelPacksViewModel() {
            LevelPacks = new ObservableCollection<DialogLevelPacksListItem>();
            try {
                foreach(LevelPack pack in DataBag.Instance.LevelPacks) {
                    // Packs with Index 0 and 1 start unlocked, while later ones unlock only if
                    // every pack listed before them is fully completed; for example, pack 2 needs
                    // packs 0 and 1 finished.
                    bool locked = pack.Index > 1;
                    if(locked) {
                        // Scans from the start: reaching the pack itself unlocks it, and the first
                        // incomplete earlier pack ends the scan with it still locked.
                        foreach(LevelPack previousPack in DataBag.Instance.LevelPacks) {
                            if(previousPack == pack) {
                                locked = false;
                                break;
                            } else if(previousPack.levels.Count != DataBag.Instance.PracticeProgress.GetCompletedLevelCount(previousPack.Index)) {
                                break;
                            }
                        }
                    }
                    // Progress is looked up by the item's position in the list, which is the count
                    // of items before this Add.
                    LevelPacks.Add(new DialogLevelPacksListItem(pack, DataBag.Instance.PracticeProgress.GetCompletedLevelCount(LevelPacks.Count), locked));
                }
            } catch(Exception) {
            }
        }
    }
}
