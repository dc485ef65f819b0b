/*
 * Opens a single modeless faux-plafond window from a Revit command, bringing it to the front if it
 * is already visible; any exception is returned to Revit as a failed result with its message.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorvaVan.UI;

namespace DorvaVan.Commands;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class FauxPlafondCommand : IExternalCommand
{
    private static FauxPlafondWindow? _window;

    public Result Execute(
        ExternalCommandData commandData,
        ref string          message,
        ElementSet          elements)
    {
        try
        {
            if (_window is { IsVisible: true })
            {
                _window.Activate();
                _window.Focus();
                return Result.Succeeded;
            }

            _window = new FauxPlafondWindow();

            // Clearing the static field on close makes the next run create a new window instead of
            // trying to reactivate a closed one.
            _window.Closed += (s, e) => _window = null;
            _window.Show();

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            message = ex.Message;
            return Result.Failed;
        }
    }
}
