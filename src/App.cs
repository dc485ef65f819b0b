using System;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace DorvaVan
{
    public class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            // Any exception during startup returns Failed, so Revit adds no ribbon button for this
            // add-in.
            try
            {
                // -----------------------------------------------------------------
                //  Localisation : chaque thread (Revit UI + ExternalEvent) doit avoir
                //  sa culture initialisee. On le fait ici en premier.
                // -----------------------------------------------------------------
                Services.Localizer.Initialize();

                // ---- Verification de licence ----
                string reason;
                bool licenseOk = Services.LicenseService.CheckOnStartup(out reason, out _);
                if (!licenseOk)
                {
                    // Essai gratuit actif ? Pas besoin de cle : plugin disponible
                    bool trialActive;
                    try
                    {
                        var trialStatus = Services.TrialService.GetStatus();
                        trialActive = trialStatus.IsActive;
                    }
                    catch
                    {
                        // En cas d'erreur lors du test d'essai, demander une cle de licence
                        trialActive = false;
                    }

                    // An active trial unlocks the add-in without a key and without showing the
                    // activation window.
                    if (trialActive)
                    {
                        licenseOk = true;
                    }
                    else
                    {
                        // Pas de licence + essai expire : afficher la fenetre d'activation
                        var dlg = new DorvaVan.UI.ActivationWindow(reason);
                        dlg.ShowDialog();
                        // Cancelling or closing the window any other way leaves this false, so
                        // startup fails below.
                        licenseOk = dlg.LicenseActivated;
                    }
                }

                // Without a licence or trial nothing is registered: no event manager, tab or
                // button.
                if (!licenseOk) return Result.Failed;

                // ---- Initialiser le gestionnaire d'evenements (une seule fois) ----
                ExternalEvents.FauxPlafondEventManager.Instance.Initialize();

                // ---- Creer l'onglet BS-O s'il n'existe pas encore ----
                try { application.CreateRibbonTab("BS-O"); }
                catch (Autodesk.Revit.Exceptions.ArgumentException) { /* onglet deja existant */ }

                // Relies on the "BS-O" tab created or found just above, so the tab names must
                // match exactly.
                RibbonPanel panel = application.CreateRibbonPanel("BS-O", "Faux Plafonds");
                string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

                // The class name string must match the command's full type name in this assembly,
                // or the button cannot run the command.
                PushButtonData btnData = new PushButtonData(
                    "cmdFauxPlafond", "Faux\nPlafonds",
                    assemblyPath, "DorvaVan.Commands.FauxPlafondCommand");
                // Checked again for the tooltip only. When this check fails, as during a trial,
                // the tooltip shows the trial days left instead of the standard text.
                bool isLicensed = Services.LicenseService.CheckOnStartup(out _, out _);
                btnData.ToolTip = isLicensed
                    ? "Créer des faux plafonds automatiquement depuis les pièces Revit"
                    : string.Format(
                        Services.Localizer.Get("Trial_Tooltip"),
                        Services.TrialService.DaysLeft);
                btnData.LongDescription =
                    "Sélectionnez les pièces par niveau ou projet et créez :\n" +
                    "• Plafond uni (couvre toute la pièce)\n" +
                    "• Plafond avec caissons périphériques et/ou centraux\n" +
                    "• Murs de fermeture entre les niveaux de plafond\n\n" +
                    "Studio Exemple | J. Martin | www.studio-exemple.example";

                // Charger le logo depuis les ressources embarquees
                try
                {
                    var uriBig = new Uri(
                        "pack://application:,,,/DorvaVan;component/Resources/logo_zaldatro.png",
                        UriKind.Absolute);
                    var bigImg = new BitmapImage();
                    bigImg.BeginInit();
                    bigImg.UriSource = uriBig;
                    // Decoding straight to 32×32 gives the large ribbon icon size without keeping
                    // the full-size image in memory.
                    bigImg.DecodePixelWidth = 32;
                    bigImg.DecodePixelHeight = 32;
                    bigImg.CacheOption = BitmapCacheOption.OnLoad; // liberer le stream une fois chargee
                    bigImg.EndInit();
                    // Freezing makes the bitmap read-only and usable from threads other than the
                    // one that created it.
                    bigImg.Freeze();
                    btnData.LargeImage = bigImg;

                    // Meme logo en taille reduite (16x16)
                    var smallImg = new BitmapImage();
                    smallImg.BeginInit();
                    // Same embedded resource as the large icon, decoded to 16×16 for the small
                    // one.
                    smallImg.UriSource = uriBig;
                    smallImg.DecodePixelWidth = 16;
                    smallImg.DecodePixelHeight = 16;
                    smallImg.CacheOption = BitmapCacheOption.OnLoad;
                    smallImg.EndInit();
                    smallImg.Freeze();
                    btnData.Image = smallImg;
                }
                catch { /* images non bloquantes */ }

                panel.AddItem(btnData);

                return Result.Succeeded;
            }
            catch (Exception)
            {
                // En cas d'erreur au demarrage, echouer proprement
                return Result.Failed;
            }
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // Liberer les ExternalEvents pour ne pas laisser de handlers suspendus
            // qui pourraient bloquer la fermeture de Revit.
            try { ExternalEvents.FauxPlafondEventManager.Instance.Dispose(); } catch { }

            return Result.Succeeded;
        }
    }
}
