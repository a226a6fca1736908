/*
 * Maps one saved metronome preset to the MetronomeSettings table for LINQ to SQL, and also serves
 * as its display item. Each mapped setter raises PropertyChanging before the write and
 * PropertyChanged after it, which lets the data context track edits. The ToBind properties derive
 * read-only display strings from the same fields, and the setters raise no notifications for them.
 */
using System.ComponentModel;
using System.Data.Linq.Mapping;

namespace SubdivisionMetronome.Models
{
    [Table(Name = "MetronomeSettings")]
    public class SettingsModel : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private int _id;

        /// <summary>
        /// The database assigns the identity value, and AutoSync.OnInsert copies it back into Id
        /// after an insert is submitted.
        /// </summary>
        [Column(IsPrimaryKey=true, IsDbGenerated=true, DbType = "INT NOT NULL IDENTITY", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                OnPropertyChanging("Id");
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        private int _tempo;

        [Column(CanBeNull = false)]
        public int Tempo
        {
            get
            {
                return _tempo;
            }
            set
            {
                OnPropertyChanging("Tempo");
                _tempo = value;
                OnPropertyChanged("Tempo");
            }
        }

        private int _helperNotes;

        [Column(CanBeNull = false)]
        public int HelperNotes
        {
            get
            {
                return _helperNotes;
            }
            set
            {
                OnPropertyChanging("HelperNotes");
                _helperNotes = value;
                OnPropertyChanged("HelperNotes");
            }
        }

        private int _beats;

        [Column(CanBeNull = false)]
        public int Beats
        {
            get
            {
                return _beats;
            }
            set
            {
                OnPropertyChanging("Beats");
                _beats = value;
                OnPropertyChanged("Beats");
            }
        }

        private string _name;

        [Column(CanBeNull=false)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                OnPropertyChanging("Name");
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string NameToBind
        {
            get
            {
                return _name;
            }
        }

        public string TempoToBind
        {
            get
            {
                // E.g. a tempo of 120 shows "BPM: 120".
                return "BPM: " + _tempo;
            }
        }

        public string BeatsToBind
        {
            get
            {
                // The stored value is offset by two for display, e.g. a stored 0 shows "Bts: 2"
                // and 3 shows "Bts: 5".
                return "Bts: " + (_beats + 2);
            }
        }

        public string HelperNotesToBind
        {
            get
            {
                // Maps stored codes 0 to 4 to names, e.g. 2 gives "Triplets". Any other value,
                // including negatives, falls back to "None" like 0.
                switch(_helperNotes)
                {
                    case 0:
                        return "None";
                    case 1:
                        return "Eights";
                    case 2:
                        return "Triplets";
                    case 3:
                        return "Sixteens";
                    case 4:
                        return "Quintuplets";
                    default:
                        return "None";
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// This method is private, so only this class's setters raise PropertyChanging.
        /// OnPropertyChanged is public, and callers can raise it for any property name.
        /// </summary>
        private void OnPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
        }
    }
}
