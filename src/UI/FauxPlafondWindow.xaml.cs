/*
 * Drives a window for creating ceilings in selected rooms. It asks FauxPlafondEventManager's
 * external events for project data, room picking and ceiling creation, and takes their results
 * back through OnCompleted callbacks wired in the constructor. Project data fills the level,
 * ceiling-type and wall-type combos. The level combo then rebuilds the room checklist through
 * CboLevel_SelectionChanged. On Create, the form is validated and read into a CeilingConfig, which
 * is handed to the create handler before its event is raised. Each completion callback runs its UI
 * work through Dispatcher.Invoke, and OnClosed detaches all three callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DorvaVan.ExternalEvents;
using DorvaVan.Models;
using DorvaVan.Services;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace DorvaVan.UI
{
    public partial class FauxPlafondWindow : Window
    {
        /// <summary>
        /// Shared event manager taken from FauxPlafondEventManager.Instance; its handlers carry the
        /// callbacks and the creation config between this window and the event handlers.
        /// </summary>
        private readonly FauxPlafondEventManager _events;
        /// <summary>
        /// Stays null until the first GetData completion arrives; PopulateRoomList and
        /// BtnLang_Click do nothing with rooms while it is null.
        /// </summary>
        private ProjectData? _projectData;
        /// <summary>
        /// Bound to LstRooms; it is rebuilt from scratch whenever the level filter changes, so
        /// ticks do not survive a filter change.
        /// </summary>
        private readonly ObservableCollection<RoomItem> _roomItems = new();
        private readonly ObservableCollection<LevelItem> _levelItems = new();
        /// <summary>
        /// Null or ElementId.InvalidElementId both mean every level is shown.
        /// </summary>
        private ElementId? _currentLevelFilter = null;

        public FauxPlafondWindow()
        {
            // The localizer is set up before the XAML loads, so ApplyLocalization can read strings
            // straight away.
            Localizer.Initialize();
            InitializeComponent();
            ApplyLocalization();
            LoadLogo();

            _events  = FauxPlafondEventManager.Instance;
            LstRooms.ItemsSource = _roomItems;

            // The callbacks are assigned before EvtGetData is raised below, so the first data load
            // has a receiver when it completes.
            _events.GetDataHandler.OnCompleted  = OnProjectDataReceived;
            _events.CreateHandler.OnCompleted   = OnCeilingCreationCompleted;
            _events.PickRoomsHandler.OnCompleted = OnRoomsPickedFromModel;

            foreach (var item in _roomItems)
                item.PropertyChanged += (_, _) => UpdateSelectionCount();

            InitTrialBanner();

            // Create stays usable only after OnProjectDataReceived enables it; until then the
            // status shows the loading text.
            SetStatus(Localizer.Get("Sts_Loading"), isLoading: true);
            _events.EvtGetData.Raise();
        }

        // ── Trial banner ──────────────────────────────────────────────────
        private void InitTrialBanner()
        {
            // Check full license first
            if (Services.LicenseService.CheckOnStartup(out _, out _))
            {
                // A valid full license hides the banner and skips the trial check entirely.
                BannerTrial.Visibility = Visibility.Collapsed;
                return;
            }

            var trial = Services.TrialService.GetStatus();
            if (trial.IsActive)
            {
                // Days left come from the trial status. The texts are chosen by the current
                // language code here instead of through Localizer.Get.
                int days = trial.DaysLeft;
                string lang = Services.Localizer.CurrentLanguage;
                TxtTrialTitle.Text = lang == "fr"
                    ? "VERSION D'ÉVALUATION — ESSAI GRATUIT"
                    : "EVALUATION VERSION — FREE TRIAL";
                TxtTrialMessage.Text = lang == "fr"
                    ? $"Il vous reste {days} jour(s) d'essai gratuit. Activez votre licence pour un accès complet et illimité."
                    : $"You have {days} day(s) left in your free trial. Activate your license for full unlimited access.";
                BtnActivateLicense.Content = lang == "fr" ? "🔑 Activer la licence" : "🔑 Activate license";
                BannerTrial.Visibility = Visibility.Visible;
            }
            else
            {
                BannerTrial.Visibility = Visibility.Collapsed;
            }
        }

        private void BtnActivateLicense_Click(object sender, RoutedEventArgs e)
        {
            // The saved key is passed to the activation dialog; the banner is hidden only if the
            // modal dialog reports that activation succeeded.
            string savedKey = Services.LicenseService.LoadSavedKey();
            var win = new ActivationWindow(savedKey);
            win.ShowDialog();
            if (win.LicenseActivated)
            {
                BannerTrial.Visibility = Visibility.Collapsed;
                SetStatus("✓ " + Services.Localizer.Get("Lic_Valid"), false);
            }
        }

        // ── Localization ──────────────────────────────────────────────────
        private void ApplyLocalization()
        {
            Title = Localizer.Get("Win_MainTitle");
            // The button shows the language the user would switch to: "EN" while French is active,
            // otherwise "FR".
            BtnLang.Content        = Localizer.CurrentLanguage == "fr" ? "EN" : "FR";
            TxtSubtitle.Text       = Localizer.Get("Hdr_Subtitle");
            TxtWebsite.ToolTip     = Localizer.Get("Hdr_WebsiteTooltip");
            LblPieces.Text         = Localizer.Get("Lbl_Pieces");
            BtnSelectAll.Content   = Localizer.Get("Btn_All");
            BtnClearAll.Content    = Localizer.Get("Btn_None");
            BtnPickFromModel.Content = Localizer.Get("Btn_PickFromModel");
            LblLevelFilter.Text    = Localizer.Get("Lbl_Level");
            GrpMode.Header         = Localizer.Get("Grp_Mode");
            RbSimple.Content       = Localizer.Get("Rb_Simple");
            RbCaissons.Content     = Localizer.Get("Rb_Caissons");
            GrpMainCeiling.Header  = Localizer.Get("Grp_Main");
            LblMainCeilingType.Text= Localizer.Get("Lbl_CeilingType");
            LblMainHeightLbl.Text  = Localizer.Get("Lbl_Height");
            GrpPeripheral.Header   = Localizer.Get("Grp_Peripheral");
            ChkHasPeripheral.Content = Localizer.Get("Chk_HasPeripheral");
            LblPeripheralTypeLbl.Text= Localizer.Get("Lbl_CeilingTypeShort");
            LblPeripheralHeightLbl.Text= Localizer.Get("Lbl_Height");
            LblCaissonWidth.Text   = Localizer.Get("Lbl_CaissonWidth");
            RbOffsetUniform.Content= Localizer.Get("Rb_Uniform");
            RbOffsetPerSide.Content= Localizer.Get("Rb_PerSide");
            LblOffsetUniformLbl.Text= Localizer.Get("Lbl_Offset");
            LblNorth.Text          = Localizer.Get("Lbl_North");
            LblSouth.Text          = Localizer.Get("Lbl_South");
            LblEast.Text           = Localizer.Get("Lbl_East");
            LblWest.Text           = Localizer.Get("Lbl_West");
            GrpWall.Header         = Localizer.Get("Grp_Wall");
            ChkHasWall.Content     = Localizer.Get("Chk_HasWall");
            LblWallTypeLbl.Text    = Localizer.Get("Lbl_WallType");
            TxtWallInfo.Text       = Localizer.Get("Txt_WallInfoDefault");
            GrpCentral.Header      = Localizer.Get("Grp_Central");
            ChkHasCentral.Content  = Localizer.Get("Chk_HasCentral");
            LblOffsetFromWalls.Text= Localizer.Get("Lbl_OffsetFromWalls");
            LblAutoDimensions.Text = Localizer.Get("Txt_AutoDimensions");
            RbCentralOffsetUniform.Content = Localizer.Get("Rb_Uniform");
            RbCentralOffsetPerSide.Content = Localizer.Get("Rb_PerSide");
            LblCentralOffsetLbl.Text   = Localizer.Get("Lbl_Offset");
            LblFromEachWall.Text   = Localizer.Get("Lbl_FromEachWall");
            LblCentralNorth.Text   = Localizer.Get("Lbl_North");
            LblCentralSouth.Text   = Localizer.Get("Lbl_South");
            LblCentralEast.Text    = Localizer.Get("Lbl_East");
            LblCentralWest.Text    = Localizer.Get("Lbl_West");
            ChkCentralWall.Content     = Localizer.Get("Chk_CentralWall");
            LblCentralWallTypeLbl.Text = Localizer.Get("Lbl_WallType");
            LblCentralTypeLbl.Text     = Localizer.Get("Lbl_CeilingTypeShort");
            LblCentralHeightLbl.Text   = Localizer.Get("Lbl_Height");
            // The status line is overwritten only before data has loaded; after that it keeps its
            // last message, in whatever language it was set.
            if (_projectData == null) TxtStatus.Text = Localizer.Get("Sts_Loading");
            // The count label text is localized, so it is refreshed along with the other strings.
            UpdateSelectionCount();
            BtnRefresh.Content     = Localizer.Get("Btn_Refresh");
            BtnCancel.Content      = Localizer.Get("Btn_Close");
            BtnCreate.Content      = Localizer.Get("Btn_Create");
        }

        private void BtnLang_Click(object sender, RoutedEventArgs e)
        {
            Localizer.Toggle();
            ApplyLocalization();
            // Re-populate level combo so "All Levels" text updates; the level filter and the
            // ticked rooms are put back afterwards.
            if (_projectData != null)
            {
                // The combo index and the ticked RoomIds are captured first, because
                // PopulateLevels clears the level list and selects the first entry, which rebuilds
                // the room list.
                var levelIndex = CboLevel.SelectedIndex;
                var tickedIds  = _roomItems.Where(r => r.IsSelected).Select(r => r.RoomId).ToList();
                PopulateLevels(_projectData);
                // Restoring the index brings back the previous level filter, and with it that
                // level's rooms. Ticks are then reapplied by RoomId, so only rooms present in the
                // rebuilt list get their tick back.
                CboLevel.SelectedIndex = levelIndex;
                foreach (var item in _roomItems) item.IsSelected = tickedIds.Contains(item.RoomId);
            }
        }

        // ── Handlers ──────────────────────────────────────────────────────
        private void OnProjectDataReceived(ProjectData data)
        {
            // Invoke runs the body on the window's dispatcher thread, so the controls are touched
            // there whichever thread calls the callback.
            Dispatcher.Invoke(() =>
            {
                _projectData = data;
                // PopulateLevels resets the filter to all levels, so after a Refresh the room list
                // is rebuilt and earlier ticks are cleared.
                PopulateLevels(data);
                PopulateCeilingTypes(data);
                PopulateWallTypes(data);
                SetStatus(Localizer.Get("Sts_Ready"));
                BtnCreate.IsEnabled = true;
            });
        }

        private void OnCeilingCreationCompleted(int count, List<string> errors)
        {
            Dispatcher.Invoke(() =>
            {
                // Re-enables Create, which BtnCreate_Click disabled before raising the creation
                // event.
                BtnCreate.IsEnabled = true;
                if (errors.Count == 0)
                {
                    SetStatus(string.Format(Localizer.Get("Sts_Success"), count));
                    System.Windows.MessageBox.Show(
                        string.Format(Localizer.Get("Msg_SuccessText"), count),
                        Localizer.Get("Msg_SuccessTitle"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                else
                {
                    // Only the first ten errors are listed in the dialog, while the status shows
                    // the full count. For example, 14 errors give 10 listed lines and a status
                    // that reports 14.
                    var errText = string.Join("\n", errors.Take(10));
                    SetStatus(string.Format(Localizer.Get("Sts_Warnings"), count, errors.Count));
                    System.Windows.MessageBox.Show(
                        string.Format(Localizer.Get("Msg_WarningText"), count, errText),
                        Localizer.Get("Msg_WarningTitle"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            });
        }

        private void PopulateLevels(ProjectData data)
        {
            _levelItems.Clear();
            // The first entry stands for all levels and uses InvalidElementId, which
            // PopulateRoomList treats as no filter.
            _levelItems.Add(new LevelItem { LevelId = ElementId.InvalidElementId, Name = Localizer.Get("Opt_AllLevels"), Elevation = 0 });

            // Levels are listed only when RoomsByLevel has an entry for them, so levels without
            // rooms never appear in the combo.
            foreach (var level in data.Levels)
                if (data.RoomsByLevel.ContainsKey(level.Id))
                    _levelItems.Add(new LevelItem { LevelId = level.Id, Name = level.Name, Elevation = level.Elevation });

            CboLevel.ItemsSource = _levelItems;
            CboLevel.DisplayMemberPath = "DisplayText";
            // Selecting the first entry raises CboLevel_SelectionChanged, which fills the room
            // list for all levels.
            CboLevel.SelectedIndex = 0;
        }

        private void PopulateRoomList(ElementId? levelFilter)
        {
            // The list is cleared before the null check, so with no project data the checklist
            // ends up empty.
            _roomItems.Clear();
            if (_projectData == null) return;

            IEnumerable<Room> filteredRooms;
            // With no filter, rooms from every level are flattened and sorted by name. A single
            // level keeps the order stored in RoomsByLevel, and a level that has no entry yields
            // an empty list.
            if (levelFilter == null || levelFilter == ElementId.InvalidElementId)
                filteredRooms = _projectData.RoomsByLevel.Values.SelectMany(r => r).OrderBy(r => r.Name);
            else
                filteredRooms = _projectData.RoomsByLevel.TryGetValue(levelFilter, out var lr)
                                ? lr : Enumerable.Empty<Room>();

            foreach (var room in filteredRooms)
            {
                var item = new RoomItem
                {
                    RoomId    = room.Id,
                    Name      = room.Name,
                    AreaM2    = room.Area * 0.0929,
                    LevelName = _projectData.Levels.FirstOrDefault(l => l.Id == room.LevelId)?.Name ?? ""
                };
                // Each new item refreshes the selected-count label when its tick or any other
                // property changes.
                item.PropertyChanged += (_, _) => UpdateSelectionCount();
                _roomItems.Add(item);
            }
            UpdateSelectionCount();
        }

        private void PopulateCeilingTypes(ProjectData data)
        {
            CboMainCeilingType.ItemsSource  = data.CeilingTypes;
            CboPeripheralType.ItemsSource   = data.CeilingTypes;
            CboCentralType.ItemsSource      = data.CeilingTypes;
            // The three ceiling combos share one list. Each starts on the first type only if the
            // list has any, so with none they stay unselected and BtnCreate_Click refuses to
            // proceed.
            if (data.CeilingTypes.Count > 0)
            {
                CboMainCeilingType.SelectedIndex = 0;
                CboPeripheralType.SelectedIndex  = 0;
                CboCentralType.SelectedIndex     = 0;
            }
        }

        private void PopulateWallTypes(ProjectData data)
        {
            CboWallType.ItemsSource        = data.WallTypes;
            CboCentralWallType.ItemsSource = data.WallTypes;
            if (data.WallTypes.Count > 0)
            {
                CboWallType.SelectedIndex        = 0;
                CboCentralWallType.SelectedIndex = 0;
            }
        }

        // ── Events ────────────────────────────────────────────────────────
        private void CboLevel_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var item = CboLevel.SelectedItem as LevelItem;
            // A null selection, such as when the list is cleared, gives a null filter, which
            // PopulateRoomList treats as all levels.
            _currentLevelFilter = item?.LevelId;
            PopulateRoomList(_currentLevelFilter);
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        { foreach (var item in _roomItems) item.IsSelected = true; }

        private void BtnClearAll_Click(object sender, RoutedEventArgs e)
        { foreach (var item in _roomItems) item.IsSelected = false; }

        private void BtnPickFromModel_Click(object sender, RoutedEventArgs e)
        {
            // The window is minimized so the model is reachable for picking;
            // OnRoomsPickedFromModel restores and activates it.
            WindowState = WindowState.Minimized;
            SetStatus(Localizer.Get("Sts_Picking"), isLoading: true);
            _events.EvtPickRooms.Raise();
        }

        private void OnRoomsPickedFromModel(IList<ElementId>? pickedIds)
        {
            Dispatcher.Invoke(() =>
            {
                WindowState = WindowState.Normal;
                Activate();
                // A null or empty pick is treated as a cancel, and the current ticks are left
                // untouched.
                if (pickedIds == null || pickedIds.Count == 0)
                {
                    SetStatus(Localizer.Get("Sts_PickCancelled"));
                    return;
                }
                int matched = 0;
                // Only rooms in the current filtered list can be ticked; picked rooms on other
                // levels are ignored. matched counts only rows that were not already ticked, so
                // picking three rooms of which one was already ticked reports 2.
                foreach (var item in _roomItems)
                    if (pickedIds.Contains(item.RoomId) && !item.IsSelected)
                    { item.IsSelected = true; matched++; }
                UpdateSelectionCount();
                SetStatus(string.Format(Localizer.Get("Sts_PickDone"), matched));
            });
        }

        private void RbMode_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks cover calls made while InitializeComponent is still building the
            // controls, before later-named elements are assigned. Simple mode hides all three
            // caisson groups.
            bool isCaissons = RbCaissons?.IsChecked == true;
            if (GrpPeripheral != null) GrpPeripheral.Visibility = isCaissons ? Visibility.Visible : Visibility.Collapsed;
            if (GrpWall       != null) GrpWall.Visibility       = isCaissons ? Visibility.Visible : Visibility.Collapsed;
            if (GrpCentral    != null) GrpCentral.Visibility    = isCaissons ? Visibility.Visible : Visibility.Collapsed;
            // The wall height hint depends on both heights and is refreshed whenever the mode
            // changes.
            UpdateWallInfo();
        }

        private void ChkHasPeripheral_Changed(object sender, RoutedEventArgs e)
        {
            bool hasPeripheral = ChkHasPeripheral?.IsChecked == true;
            // The peripheral panel stays visible but is disabled when the checkbox is clear, so
            // its values are kept.
            if (PanelPeripheral   != null)
                PanelPeripheral.IsEnabled = hasPeripheral;
        }

        private void ChkHasCentral_Changed(object sender, RoutedEventArgs e)
        {
            bool hasCentral = ChkHasCentral?.IsChecked == true;
            if (PanelCentral   != null)
                PanelCentral.IsEnabled = hasCentral;
        }

        private void RbOffsetMode_Checked(object sender, RoutedEventArgs e)
        {
            bool uniform = RbOffsetUniform?.IsChecked == true;
            if (PanelOffsetUniform != null)
                PanelOffsetUniform.Visibility = uniform ? Visibility.Visible : Visibility.Collapsed;
            if (PanelOffsetPerSide  != null)
                PanelOffsetPerSide.Visibility = uniform ? Visibility.Collapsed : Visibility.Visible;
        }

        private void RbCentralOffset_Checked(object sender, RoutedEventArgs e)
        {
            bool uniform = RbCentralOffsetUniform?.IsChecked == true;
            if (PanelCentralOffsetUniform != null)
                PanelCentralOffsetUniform.Visibility = uniform ? Visibility.Visible : Visibility.Collapsed;
            if (PanelCentralOffsetPerSide  != null)
                PanelCentralOffsetPerSide.Visibility = uniform ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            SetStatus(Localizer.Get("Sts_Refreshing"), isLoading: true);
            // Create is disabled until the new data arrives, because OnProjectDataReceived
            // re-enables it.
            BtnCreate.IsEnabled = false;
            _events.EvtGetData.Raise();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => Close();

        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            // Only rooms in the current filtered list can be selected, because the list holds
            // nothing else.
            var selectedRooms = _roomItems.Where(r => r.IsSelected).ToList();
            if (selectedRooms.Count == 0)
            {
                System.Windows.MessageBox.Show(Localizer.Get("Msg_SelectRoom"),
                    Localizer.Get("Msg_GarlatorTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (CboMainCeilingType.SelectedItem == null)
            {
                System.Windows.MessageBox.Show(Localizer.Get("Msg_SelectMainType"),
                    Localizer.Get("Msg_GarlatorTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The peripheral type is required only in caisson mode with peripheral caissons
            // enabled. The central type is not checked here, because BuildConfig falls back to the
            // peripheral type.
            if (RbCaissons.IsChecked == true &&
                ChkHasPeripheral.IsChecked == true &&
                CboPeripheralType.SelectedItem == null)
            {
                System.Windows.MessageBox.Show(Localizer.Get("Msg_SelectCaissonType"),
                    Localizer.Get("Msg_GarlatorTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var config = BuildConfig(selectedRooms);
            // The config is stored on the handler before the event is raised, so the handler finds
            // it when it runs.
            _events.CreateHandler.Config = config;
            BtnCreate.IsEnabled = false;
            SetStatus(string.Format(Localizer.Get("Sts_Creating"), selectedRooms.Count), isLoading: true);
            _events.EvtCreate.Raise();
        }

        private CeilingConfig BuildConfig(List<RoomItem> selectedRooms)
        {
            var config = new CeilingConfig
            {
                Mode                 = RbCaissons.IsChecked == true ? CeilingMode.WithCaissons : CeilingMode.Simple,
                SelectedRoomIds      = selectedRooms.Select(r => r.RoomId).ToList(),
                MainCeilingTypeId    = (CboMainCeilingType.SelectedItem as CeilingType)?.Id ?? ElementId.InvalidElementId,
                MainHeightFromFloorMm= ParseDouble(TxtMainHeight.Text, 2800),
            };
            // In simple mode, none of the caisson fields below are set on the config.
            if (config.Mode == CeilingMode.WithCaissons)
            {
                // The peripheral type, offsets and wall settings are read even when their
                // checkboxes are clear; the Has flags tell the consumer whether to use them.
                config.HasPeripheralCaissons   = ChkHasPeripheral.IsChecked == true;
                config.PeripheralCeilingTypeId = (CboPeripheralType.SelectedItem as CeilingType)?.Id ?? ElementId.InvalidElementId;
                config.PeripheralHeightFromFloorMm = ParseDouble(TxtPeripheralHeight.Text, 2500);
                config.PeripheralOffsetMode    = RbOffsetUniform.IsChecked == true ? OffsetMode.Uniform : OffsetMode.PerSide;
                config.UniformOffsetMm         = ParseDouble(TxtOffsetUniform.Text, 500);
                config.OffsetNorthMm           = ParseDouble(TxtOffsetNorth.Text, 500);
                config.OffsetSouthMm           = ParseDouble(TxtOffsetSouth.Text, 500);
                config.OffsetEastMm            = ParseDouble(TxtOffsetEast.Text,  500);
                config.OffsetWestMm            = ParseDouble(TxtOffsetWest.Text,  500);
                config.HasPeripheralWall       = ChkHasWall.IsChecked == true;
                config.PeripheralWallTypeId    = (CboWallType.SelectedItem as WallType)?.Id ?? ElementId.InvalidElementId;

                // Central caisson
                config.HasCentralCaissons      = ChkHasCentral.IsChecked == true;
                if (config.HasCentralCaissons)
                {
                    var offsetCentralMode = RbCentralOffsetUniform?.IsChecked == true
                                            ? CentralOffsetMode.Uniform : CentralOffsetMode.PerSide;
                    var centralConfig = new CentralCaissonConfig
                    {
                        OffsetMode           = offsetCentralMode,
                        UniformOffsetMm      = ParseDouble(TxtCentralOffsetUniform?.Text, 300),
                        OffsetNorthMm        = ParseDouble(TxtCentralOffsetNorth?.Text, 300),
                        OffsetSouthMm        = ParseDouble(TxtCentralOffsetSouth?.Text, 300),
                        OffsetEastMm         = ParseDouble(TxtCentralOffsetEast?.Text,  300),
                        OffsetWestMm         = ParseDouble(TxtCentralOffsetWest?.Text,  300),
                        HeightFromFloorMm    = ParseDouble(TxtCentralHeight?.Text, 2500),
                        // Use the peripheral ceiling type if no central type selected
                        CeilingTypeId        = ((CboCentralType.SelectedItem as CeilingType)?.Id)
                                               ?? (config.PeripheralCeilingTypeId ?? ElementId.InvalidElementId),
                    };
                    // Exactly one central caisson entry is added, and only when the central
                    // checkbox is ticked.
                    config.CentralCaissons.Add(centralConfig);
                }
                // The central wall flag and type are read whether or not central caissons are
                // enabled.
                config.HasCentralWall    = ChkCentralWall.IsChecked == true;
                config.CentralWallTypeId = (CboCentralWallType.SelectedItem as WallType)?.Id ?? ElementId.InvalidElementId;
            }
            return config;
        }

        // ── Helpers ───────────────────────────────────────────────────────
        private void UpdateSelectionCount()
        {
            // Counts only ticked rows in the current room list.
            int count = _roomItems.Count(r => r.IsSelected);
            if (TxtSelectedCount != null)
                TxtSelectedCount.Text = string.Format(Localizer.Get("Lbl_Selected"), count);
        }

        private void UpdateWallInfo()
        {
            if (TxtWallInfo == null) return;
            double mh   = ParseDouble(TxtMainHeight?.Text, 2800);
            double ph   = ParseDouble(TxtPeripheralHeight?.Text, 2500);
            // The wall spans the drop between the two ceilings. With the defaults, 2800 − 2500
            // gives 300 mm and the height message. A peripheral height of 2900 gives −100 and the
            // warning text instead.
            double diff = mh - ph;
            TxtWallInfo.Text = diff > 0
                ? string.Format(Localizer.Get("Txt_WallHeight"), diff, mh, ph)
                : Localizer.Get("Txt_WallWarning");
        }

        private static double ParseDouble(string? text, double defaultVal)
        {
            // Text is trimmed and parsed with the current culture, and only positive values are
            // kept. For example, " 2650 " gives 2650, while "0" or "abc" give defaultVal.
            if (double.TryParse(text?.Trim(), out double val) && val > 0) return val;
            return defaultVal;
        }

        private void SetStatus(string message, bool isLoading = false)
        {
            // Only the text is updated; isLoading does not change anything here.
            if (TxtStatus != null) TxtStatus.Text = message;
        }

        private void LoadLogo()
        {
            // Loads the logo from a resource compiled into the DorvaVan assembly using an absolute
            // pack URI.
            ImgLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(
                "pack://application:,,,/DorvaVan;component/Resources/logo_zaldatro.png", UriKind.Absolute));
        }

        private void TxtWebsite_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // UseShellExecute hands the address to the system's default handler. Any exception is
            // swallowed, so a failed launch has no effect on the window.
            try { Process.Start(new ProcessStartInfo { FileName = "https://www.ceiling-tools.example", UseShellExecute = true }); } catch { }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clearing these callbacks keeps a closed window from being updated by a late GetData,
            // Create or pick completion.
            _events.GetDataHandler.OnCompleted = null;
            _events.CreateHandler.OnCompleted  = null;
            _events.PickRoomsHandler.OnCompleted = null;
            base.OnClosed(e);
        }
    }
}
