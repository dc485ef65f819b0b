/*
 * Dialog that takes a licence key, checks it off the UI thread and reports the result. A button
 * click or Enter in the key box runs DoActivateAsync. It trims the key, disables the button and
 * runs LicenseService.Validate through Task.Run, then restores the button and shows a coloured
 * status. On success it sets LicenseActivated and closes itself with DialogResult true after 1.2
 * seconds. The _isClosing flag is set by Cancel and by OnClosing, so a result that arrives after
 * closing leaves the controls untouched.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace DorvaVan.UI
{
    public partial class ActivationWindow : Window
    {
        // Flag exposé à App.cs pour savoir si la licence a été activée
        public bool LicenseActivated { get; private set; }
        /// <summary>
        /// This is checked after the await and again in the timer tick, so a late result never
        /// touches a closing window.
        /// </summary>
        private bool _isClosing;

        public ActivationWindow(string prefillKey = "")
        {
            // Assurer que la culture est initialisée (Window est souvent créée
            // sur le thread UI qui a déjà été initialisé, mais on vérifie par sécurité)
            Services.Localizer.Initialize();
            // This must run before ApplyLocalization and the TxtKey assignment, because it creates
            // the named controls.
            InitializeComponent();
            ApplyLocalization();
            TxtKey.Text = prefillKey;
            // Focus waits for Loaded because the box can't take keyboard focus before the window
            // is shown; selecting all lets a typed key replace the prefilled text.
            Loaded += (s, e) =>
            {
                TxtKey.Focus();
                TxtKey.SelectAll();
            };
        }

        private void ApplyLocalization()
        {
            Title = Services.Localizer.Get("Win_ActivTitle");
            TxtActTitle.Text = Services.Localizer.Get("Act_Title");
            TxtActSubtitle.Text = Services.Localizer.Get("Act_Subtitle");
            TxtActEnterKey.Text = Services.Localizer.Get("Act_EnterKey");
            TxtActKeyFormat.Text = Services.Localizer.Get("Act_KeyFormat");
            TxtActBuyLicense.Text = Services.Localizer.Get("Act_BuyLicense");
            BtnCancel.Content = Services.Localizer.Get("Act_Cancel");
            BtnActivate.Content = Services.Localizer.Get("Act_Activate");
        }

        private async void BtnActivate_Click(object sender, RoutedEventArgs e)
            => await DoActivateAsync();

        private async void TxtKey_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
                await DoActivateAsync();
        }

        private async System.Threading.Tasks.Task DoActivateAsync()
        {
            // After trimming, a key of only spaces counts as empty and never reaches the
            // validator.
            string key = TxtKey.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                SetStatus(Services.Localizer.Get("Act_EmptyKey"), false);
                return;
            }

            BtnActivate.IsEnabled = false;
            BtnActivate.Content = Services.Localizer.Get("Act_Validating");
            SetStatus(Services.Localizer.Get("Act_Connecting"), null);

            bool ok = false;
            // Starts as the generic error text and is replaced by the validator's message or the
            // exception text.
            string msg = Services.Localizer.Get("Act_UnexpectedError");

            try
            {
                // Exécuter la validation dans un thread de fond pour ne pas bloquer l'UI.
                (ok, msg) = await System.Threading.Tasks.Task.Run(() =>
                {
                    bool result = Services.LicenseService.Validate(key, out string errMsg);
                    return (result, errMsg);
                });
            }
            catch (Exception ex)
            {
                // ok stays false here, so the failure branch shows this text.
                msg = "Erreur : " + ex.Message;
            }

            // If the user cancelled or closed during the check, the result is dropped and the
            // button and status stay as they are.
            if (_isClosing) return;

            BtnActivate.IsEnabled = true;
            BtnActivate.Content = Services.Localizer.Get("Act_Activate");

            if (ok)
            {
                // This is set before the delay, so it already reads true if the user closes the
                // window during the 1.2 seconds.
                LicenseActivated = true;
                SetStatus("✓ " + msg, true);
                var timer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(1.2)
                };
                timer.Tick += (_, __) =>
                {
                    // Stopping first makes the tick run only once.
                    timer.Stop();
                    if (_isClosing) return;
                    DialogResult = true;
                    Close();
                };
                timer.Start();
            }
            else
            {
                SetStatus("✗ " + msg, false);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _isClosing = true;
            // This is forced false, so cancelling after a success message still reports no
            // activation.
            LicenseActivated = false;
            DialogResult = false;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Marquer la fermeture pour ignorer le résultat d'une validation en cours.
            _isClosing = true;
            base.OnClosing(e);
        }

        private void LnkSite_Navigate(object sender,
            System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // With UseShellExecute true, the system opens the link's URI in the default
                // browser; any failure is swallowed.
                Process.Start(new ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
            catch { }
            // Marking the event handled stops the hyperlink from trying to navigate on its own.
            e.Handled = true;
        }

        /// <summary>Affiche un message de statut coloré (vert=OK, rouge=erreur, ambre=indéterminé).</summary>
        private void SetStatus(string text, bool? success)
        {
            TxtStatus.Text = text;
            // true gives green and false gives red; null, used while connecting, gives dark
            // orange.
            TxtStatus.Foreground = success switch
            {
                true => new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(0x1b, 0x5e, 0x20)),
                false => new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(0xb7, 0x1c, 0x1c)),
                _ => System.Windows.Media.Brushes.DarkOrange
            };
        }
    }
}
