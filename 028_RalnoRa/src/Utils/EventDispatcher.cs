/*
 * Holds a process-wide IDataEvents handler that starts as a MyDataLayerEvents, which answers every
 * message with Ok and does nothing on progress calls; setDataLayerEvents swaps the handler for all
 * later callers.
 */
namespace RalnoRa.Utils
{
    public class MyDataLayerEvents : IDataEvents
    {
        public MyDataLayerEvents() : base()
        {
        }

        public MessageResponse SendMessage(string title, string description,  MessageType type)
        {
            return MessageResponse.Ok;
        }

        public void ProgressStart()
        {
        }

        public void ProgressFinish()
        {
        }
    }

    public static class EventDispatcher
    {

        private static IDataEvents _DataLayerEvents = new MyDataLayerEvents();

        public static IDataEvents getDataLayerEvents()
        {
            return EventDispatcher._DataLayerEvents;
        }

        /// <summary>
        /// Accepts only MyDataLayerEvents or its subclasses, not any IDataEvents.
        /// </summary>
        public static void setDataLayerEvents(MyDataLayerEvents dataLayerEvents)
        {
            EventDispatcher._DataLayerEvents = dataLayerEvents;
        }
    }
}
