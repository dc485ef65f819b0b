using System;
using Autodesk.Revit.UI;

namespace DorvaVan.ExternalEvents
{
    /// <summary>
    /// Manages ExternalEvent instances for thread-safe Revit API calls.
    /// </summary>
    public class FauxPlafondEventManager
    {
        /// <summary>
        /// Lazy builds the single instance on first access, thread-safe by default.
        /// </summary>
        private static readonly Lazy<FauxPlafondEventManager> _instance =
            new(() => new FauxPlafondEventManager());

        public static FauxPlafondEventManager Instance => _instance.Value;

        /// <summary>
        /// Handler for getting project data (levels, rooms, types).
        /// </summary>
        public GetProjectDataHandler? GetDataHandler { get; private set; }

        /// <summary>
        /// Handler for creating ceilings.
        /// </summary>
        public CreateCeilingsHandler? CreateHandler { get; private set; }

        /// <summary>
        /// Handler for picking rooms.
        /// </summary>
        public PickRoomsHandler? PickRoomsHandler { get; private set; }

        /// <summary>
        /// ExternalEvent for getting project data.
        /// </summary>
        public ExternalEvent? EvtGetData { get; private set; }

        /// <summary>
        /// ExternalEvent for creating ceilings.
        /// </summary>
        public ExternalEvent? EvtCreate { get; private set; }

        /// <summary>
        /// ExternalEvent for picking rooms.
        /// </summary>
        public ExternalEvent? EvtPickRooms { get; private set; }

        /// <summary>
        /// Private so Instance is the only way to obtain the manager.
        /// </summary>
        private FauxPlafondEventManager()
        {
        }

        /// <summary>
        /// Initialize all ExternalEvents. Call this from the Revit command context.
        /// </summary>
        public void Initialize()
        {
            // Handlers are kept so the window can set Config before raising an event and read
            // results afterwards.
            GetDataHandler = new GetProjectDataHandler();
            CreateHandler = new CreateCeilingsHandler();
            PickRoomsHandler = new PickRoomsHandler();

            // ExternalEvent.Create must run in a Revit API context, hence the command calls
            // Initialize.
            EvtGetData = ExternalEvent.Create(GetDataHandler);
            EvtCreate = ExternalEvent.Create(CreateHandler);
            EvtPickRooms = ExternalEvent.Create(PickRoomsHandler);
        }

        /// <summary>
        /// Dispose all ExternalEvents.
        /// </summary>
        public void Dispose()
        {
            // Only the events are released; handler objects and their last results remain.
            EvtGetData?.Dispose();
            EvtCreate?.Dispose();
            EvtPickRooms?.Dispose();
        }
    }
}
