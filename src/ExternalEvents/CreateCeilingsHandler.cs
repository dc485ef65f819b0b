/*
 * Runs ceiling creation on Revit's API thread when its external event is raised. Execute clears
 * the previous results, then checks for an active document, a Config, at least one selected room
 * and the required ceiling types. It then calls CeilingCreationService.CreateCeilings inside one
 * transaction. Validation failures and exceptions report a count of 0 through OnCompleted, so
 * Config and OnCompleted must be assigned before the event is raised.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorvaVan.Models;
using DorvaVan.Services;

namespace DorvaVan.ExternalEvents
{
    /// <summary>
    /// ExternalEvent handler for Create Ceilings command.
    /// </summary>
    public class CreateCeilingsHandler : IExternalEventHandler
    {
        /// <summary>
        /// Read only inside Execute, so changes made after the event is raised still take effect if
        /// they land before Revit runs the handler.
        /// </summary>
        public CeilingConfig? Config { get; set; }
        public bool Success { get; private set; }
        public int CreatedCount { get; private set; }
        public List<string> Errors { get; private set; } = new();
        public string ErrorMessage { get; private set; } = string.Empty;
        public Action<int, List<string>>? OnCompleted { get; set; }

        public void Execute(UIApplication app)
        {
            // Resetting here keeps a reused handler from reporting counts or errors left over from
            // a previous run.
            Success = false;
            CreatedCount = 0;
            Errors = new List<string>();

            try
            {
                var doc = app.ActiveUIDocument?.Document;
                if (doc == null)
                {
                    ErrorMessage = "Aucun document Revit actif.";
                    // A new single-item list is passed, so the Errors property stays empty for
                    // validation failures.
                    OnCompleted?.Invoke(0, new List<string> { ErrorMessage });
                    return;
                }

                if (Config == null)
                {
                    ErrorMessage = "Configuration non définie.";
                    OnCompleted?.Invoke(0, new List<string> { ErrorMessage });
                    return;
                }

                if (Config.SelectedRoomIds.Count == 0)
                {
                    ErrorMessage = "Aucune pièce sélectionnée.";
                    OnCompleted?.Invoke(0, new List<string> { ErrorMessage });
                    return;
                }

                // Check main ceiling type is selected
                if (Config.MainCeilingTypeId == null || Config.MainCeilingTypeId == ElementId.InvalidElementId)
                {
                    ErrorMessage = "Veuillez sélectionner un type de plafond principal.";
                    OnCompleted?.Invoke(0, new List<string> { ErrorMessage });
                    return;
                }

                // Check peripheral ceiling type if needed
                if (Config.Mode == CeilingMode.WithCaissons && Config.HasPeripheralCaissons)
                {
                    // The caisson type is required only when caisson mode and peripheral caissons
                    // are both on.
                    if (Config.PeripheralCeilingTypeId == null || Config.PeripheralCeilingTypeId == ElementId.InvalidElementId)
                    {
                        ErrorMessage = "Veuillez sélectionner un type de plafond pour les caissons.";
                        OnCompleted?.Invoke(0, new List<string> { ErrorMessage });
                        return;
                    }
                }

                // Execute in transaction
                using (var trans = new Transaction(doc, "GARLATOR — Créer Faux Plafonds"))
                {
                    trans.Start();

                    // Errors returned by the service do not stop the commit, so a partial result
                    // is kept and reported alongside its errors.
                    var (created, errors) = CeilingCreationService.CreateCeilings(doc, Config);
                    CreatedCount = created;
                    Errors = errors;

                    trans.Commit();
                    // Set only after Commit, so the catch block can tell a failure inside the
                    // transaction from one thrown later by the callback.
                    Success = true;
                }

                OnCompleted?.Invoke(CreatedCount, Errors);
            }
            catch (Exception ex)
            {
                // A callback that throws after the commit has already been called: it is not
                // called again.
                if (Success) throw;
                // A throw before or in Commit leaves the transaction uncommitted, so disposal rolls
                // it back and 0 is reported.
                CreatedCount = 0;
                ErrorMessage = ex.Message;
                Errors.Add(ex.Message);
                OnCompleted?.Invoke(0, Errors);
            }
        }

        /// <summary>
        /// Revit uses this name to identify the handler.
        /// </summary>
        public string GetName() => "GARLATOR_CreateCeilings";
    }
}
