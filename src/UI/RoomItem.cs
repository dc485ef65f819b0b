using System.ComponentModel;
using Autodesk.Revit.DB;

namespace DorvaVan.UI
{
    /// <summary>Elément de liste pour les pièces</summary>
    public class RoomItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public ElementId RoomId { get; set; }
        public string Name { get; set; }
        public string LevelName { get; set; }
        public double AreaM2 { get; set; }
        /// <summary>
        /// Lié en TwoWay à la case à cocher ; chaque changement prévient la fenêtre, qui recompte
        /// la sélection.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
