/*
 * Turns a level pack into a bindable list of rows, one per level, for a level picker dialog.
 * Assigning Pack raises a change for Caption and rebuilds Levels, reading each level's stored
 * practice time from DataBag; a time of zero marks a level with no recorded time.
 */
using OneLineDrawingDuel.JSON;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Resources;
using OneLineDrawingDuel.ViewModel;
using System.Collections.ObjectModel;

namespace OneLineDrawingDuel.GUI.Dialog
{
    /// <summary>
    /// Row data for one level; the colours default to the app palette, and only StarColor is set
    /// per row.
    /// </summary>
    public class DialogLevelsListItem
    {
        public string Name { get; set; }
        public string Time { get; set; }
        public int Index { get; set; }
        public string StarIcon { get; set; }

        public Xamarin.Forms.Color TextColor { get; set; } = Colors.BUTTON_COLOR;
        public Xamarin.Forms.Color BackColor { get; set; } = Colors.BLUE_LIGHT;
        public Xamarin.Forms.Color BorderColor { get; set; } = Colors.BLUE_DARK;
        public Xamarin.Forms.Color StarColor { get; set; } = Xamarin.Forms.Color.FromHex("1BBC9B");
    };

    public class DialogLevelsViewModel : ViewModelBase
    {
        public DialogLevelsViewModel()
        {
            Levels = new ObservableCollection<DialogLevelsListItem>();
        }

        LevelPack _pack;
        public LevelPack Pack {
            get { return _pack; }
            set {
                _pack = value;
                OnPropertyChanged("Caption");
                BuildLevelsList();
            }
        }

        public string Caption {
            get { return string.Format(AppResource.IDS_LEVEL_PACK, _pack.Index + 1); }
        }

        public ObservableCollection<DialogLevelsListItem> Levels { get; private set; }

        private void BuildLevelsList()
        {
            // Levels is cleared and refilled rather than replaced, so the bound collection stays
            // the same object.
            Levels.Clear();
            int i = 1;
            foreach (var level in Pack.levels) {
                int time = DataBag.Instance.PracticeProgress.Get(Pack.Index, i - 1);

                // Initializer assignments run in order, so Index takes i - 1 before Name's i++
                // advances i: the first level gets Index 0 and Name "1". Time is divided by 1000
                // and shown with two decimals, so 12345 shows 12.35 and 500 shows .50.
                Levels.Add(new DialogLevelsListItem
                {
                    Index = i - 1,
                    Name = string.Format("{0}", i++),
                    Time = time == 0 ? " " : Const.FONT_ICON.TIME + "  " + (time / 1000.0).ToString("######.00"),
                    StarColor =  time == 0 ? Colors.BUTTON_COLOR : Colors.YELLOW,
                    StarIcon = time == 0 ? Const.FONT_ICON.STAR_EMPTY : Const.FONT_ICON.STAR_FILLED
                });
            }
        }
    }
};
