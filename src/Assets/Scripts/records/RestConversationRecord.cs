/*
 * Data record carrying an index, an FSM event name and a save flag name, with no behaviour of its
 * own.
 */
namespace BC
{
    public class RestConversationRecord : BaseRecord<RestConversationRecord>
    {
        public int index;
        public string fsmEvent;
        public string requiredSaveFlag;
    }
}
